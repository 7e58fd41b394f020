using System.Runtime.CompilerServices;
using System.Windows.Input;
using Application.Mes.ViewModels;
using Xunit;

namespace Application.Views.Tests;

public class RecordPageTests
{
    /// <summary>
    /// The barcode record page's paging. Its constructor and every command end in RefreshRecords, which fills the grid
    /// through the WPF dispatcher and so cannot be compiled here: the page is made without its constructor, and each
    /// command runs up to that call (a missing WindowsBase) with the page index it has set.
    /// </summary>
    [Fact]
    public void RecordPage_PagesBetweenTheFirstAndTheLastPage()
    {
        var page = (MesBarcodeRecordViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MesBarcodeRecordViewModel));
        int After(int index, int total, ICommand command)
        {
            (page.PageIndex, page.TotalPages) = (index, total);
            var e = Assert.IsType<FileNotFoundException>(Record.Exception(() => command.Execute(null)));
            Assert.StartsWith("WindowsBase", e.FileName);
            return page.PageIndex;
        }

        Assert.Equal(3, After(2, 3, page.PageNexCommand));
        Assert.Equal(3, After(3, 3, page.PageNexCommand));
        Assert.Equal(1, After(1, 0, page.PageNexCommand));
        Assert.Equal(2, After(3, 3, page.PagePreCommand));
        Assert.Equal(1, After(1, 3, page.PagePreCommand));
    }
}
