using Xunit;

namespace Cores.Tests;

public class EapConfigTests
{
    [Fact]
    public void EapConfig_ReadsConfigAndProjectName_AndSavesAndLoadsThePreviousVid()
    {
        var dir = AppContext.BaseDirectory;
        File.WriteAllText(Path.Combine(dir, "Config.json"),
            "{\"flowLineReadFunc\":3,\"flowLineWriteFunc\":16,\"flowLineResetCorner\":true,\"flowLineReservePreviousVid\":true}");
        File.WriteAllText(Path.Combine(dir, "Project.txt"), "valritra");
        try
        {
            Assert.Equal(3, EapConfig.FlowLineReadFunc);
            Assert.Equal(16, EapConfig.FlowLineWriteFunc);
            Assert.True(EapConfig.FlowLineResetCorner);
            Assert.False(EapConfig.FlowLineResetFlip);
            Assert.Equal("valritra", EapConfig.ProjectName);
            Assert.True(EapConfig.AllowBarcodeNG);
            // Saved by an editor, with a byte-order mark and a line break.
            File.WriteAllText(Path.Combine(dir, "Project.txt"), "valritra\r\n", System.Text.Encoding.UTF8);
            Assert.Equal("valritra", EapConfig.ProjectName);
            Assert.True(EapConfig.AllowBarcodeNG);

            EapConfig.SavePreviousVid("B-0001", 42);
            Assert.True(EapConfig.LoadPreviousVid(out var barcode, out var vid));
            Assert.Equal(("B-0001", 42), (barcode, vid));
        }
        finally
        {
            File.Delete(Path.Combine(dir, "Project.txt"));
            File.Delete(Path.Combine(dir, "PreviousVid.json"));
        }
    }
}
