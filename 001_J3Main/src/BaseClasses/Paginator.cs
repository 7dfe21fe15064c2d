using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace J3Main.BaseClasses
{
  /// <summary>
  /// Hands the print dialog the preview's pages in the chosen range (PageRange is 1-based). Each
  /// page is drawn on the preview's canvas as it is asked for; the page is the group that holds
  /// the canvas and the seal images laid beside it, as the preview and the PDF show them.
  /// </summary>
  public class Paginator : DocumentPaginator
  {
    private readonly PrintPreviewWindow _wnd;
    private readonly int _firstIndex;
    private readonly int _count;

    public Paginator(PrintPreviewWindow wnd, PageRange range)
    {
      _wnd = wnd;
      _firstIndex = range.PageFrom - 1;
      _count = range.PageTo - range.PageFrom + 1;
      PageSize = new Size(wnd.PageCanvas.Width, wnd.PageCanvas.Height);
    }

    public override DocumentPage GetPage(int pageNumber)
    {
      _wnd.DrawPagein(_firstIndex + pageNumber);
      Grid page = _wnd.gdPrintGroup;
      page.Measure(PageSize);
      page.Arrange(new Rect(PageSize));
      return new DocumentPage(page, PageSize, new Rect(PageSize), new Rect(PageSize));
    }

    public override bool IsPageCountValid
    {
      get { return true; }
    }

    public override int PageCount
    {
      get { return _count; }
    }

    public override Size PageSize { get; set; }

    public override IDocumentPaginatorSource Source
    {
      get { return null; }
    }
  }
}
