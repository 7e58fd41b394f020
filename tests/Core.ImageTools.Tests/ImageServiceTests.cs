/*
 * Tests ImageService's stitching into a single file. The three-image overload lays the images out
 * left to right and adds an offset of rows below them for a remark. The list overload lays out any
 * number of images, refuses an empty list and adds no remark rows. A null remark throws, and a
 * folder that does not exist makes both overloads return false without writing anything.
 */
using Core.ImageTools;
using OpenCvSharp;
using Xunit;

namespace Core.ImageTools.Tests;

public class ImageServiceTests
{
    /// <summary>
    /// A unique file name in the temp folder keeps tests from reading each other's output.
    /// </summary>
    private static string TempPng() => Path.Combine(Path.GetTempPath(), $"stitch-{Guid.NewGuid():N}.png");

    [Fact]
    public void WriteImagesToOne_PutsThreeImagesSideBySideWithRemarkRowsBelow()
    {
        var path = TempPng();
        var service = new ImageService();
        // Mat sizes are rows × columns: 40×30, 50×20 and 30×25, with 50 rows reserved for the
        // remark.
        var ok = service.WriteImagesToOne(
            new Mat(40, 30, MatType.CV_8UC1, new Scalar(60)),
            new Mat(50, 20, MatType.CV_8UC1, new Scalar(120)),
            new Mat(30, 25, MatType.CV_8UC1, new Scalar(200)),
            "OK", path, offset: 50);

        Assert.True(ok);
        using var written = Cv2.ImRead(path, ImreadModes.Color);
        // Width is 30 + 20 + 25 = 75, and height is the tallest image (50) plus the 50-row offset.
        Assert.Equal(30 + 20 + 25, written.Cols);
        Assert.Equal(50 + 50, written.Rows);
        // Read as colour, a grey pixel has equal channels. Column 5 is in image one (columns
        // 0–29), column 35 in image two (30–49) and column 70 in image three (50–74). Row 45 at
        // column 70 lies below image three's 30 rows, so it stays 0.
        Assert.Equal(60, written.At<Vec3b>(10, 5).Item0);
        Assert.Equal(120, written.At<Vec3b>(45, 35).Item1);
        Assert.Equal(200, written.At<Vec3b>(20, 70).Item2);
        Assert.Equal(0, written.At<Vec3b>(45, 70).Item0);
        File.Delete(path);
    }

    [Fact]
    public void WriteImagesToOne_List_StitchesEveryImageAndRefusesAnEmptyList()
    {
        var path = TempPng();
        var service = new ImageService();
        var mats = new List<Mat>
        {
            new Mat(300, 100, MatType.CV_8UC1, new Scalar(40)),
            new Mat(200, 150, MatType.CV_8UC1, new Scalar(220)),
        };

        Assert.True(service.WriteImagesToOne(mats, "remark", path));
        using var written = Cv2.ImRead(path, ImreadModes.Grayscale);
        // 100 + 150 columns side by side; the height is the taller image's 300 rows, with no
        // remark rows.
        Assert.Equal(250, written.Cols);
        Assert.Equal(300, written.Rows);
        Assert.Equal(40, written.At<byte>(5, 5));
        Assert.Equal(220, written.At<byte>(5, 240));
        File.Delete(path);

        // An empty list returns false and creates no file.
        Assert.False(service.WriteImagesToOne(new List<Mat>(), "remark", path));
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void WriteImagesToOne_NoRemark_ReportsAStitchingErrorAndWritesNothing()
    {
        var service = new ImageService();
        var path = TempPng();
        // A null remark surfaces as a plain Exception whose message carries the stitching-error
        // prefix, and no file is left behind.
        var ex = Assert.Throws<Exception>(() => service.WriteImagesToOne(
            new Mat(10, 10, MatType.CV_8UC1),
            new Mat(10, 10, MatType.CV_8UC1),
            new Mat(10, 10, MatType.CV_8UC1),
            null!, path));
        Assert.StartsWith("拼图出错:", ex.Message);
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void WriteImagesToOne_IntoAMissingFolder_ReportsFalse()
    {
        var service = new ImageService();
        var path = Path.Combine(Path.GetTempPath(), $"missing-{Guid.NewGuid():N}", "out.png");
        // A missing folder is not created: both overloads return false instead of throwing.
        Assert.False(service.WriteImagesToOne(
            new Mat(10, 10, MatType.CV_8UC1),
            new Mat(10, 10, MatType.CV_8UC1),
            new Mat(10, 10, MatType.CV_8UC1),
            "OK", path));
        Assert.False(service.WriteImagesToOne(new List<Mat> { new Mat(200, 100, MatType.CV_8UC1) }, "remark", path));
        Assert.False(File.Exists(path));
    }
}
