using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace J3Main.BaseClasses
{
  /// <summary>
  /// The print preview's document: its pages in order, one of them current. AddLine, AddText and
  /// AddBorder put the object on the current page; PrintPreviewWindow draws a page's objects.
  /// </summary>
  public class Document
  {
    private List<Page> _pages = new List<Page>();

    public int CurrentPageIndex { get; set; }

    public int PageCount
    {
      get { return _pages.Count; }
    }

    public Page CurrentPage
    {
      get { return _pages[CurrentPageIndex]; }
    }

    /// <summary>
    /// Adds an empty page at the given index and makes it current.
    /// </summary>
    public void AddPage(int index)
    {
      _pages.Insert(index, new Page());
      CurrentPageIndex = index;
    }

    public void AddLine(Line line)
    {
      CurrentPage._CanvasLineList.Add(new CanvasObjectLine(line));
    }

    public void AddText(TextBlock text)
    {
      CurrentPage._CanvasTextList.Add(new CanvasObjectText(text));
    }

    public void AddBorder(Border border)
    {
      CurrentPage._CanvasBorderList.Add(new CanvasObjectBorder(border));
    }
  }

  /// <summary>
  /// One page of the print preview: the lines, texts and borders drawn on it.
  /// </summary>
  public class Page
  {
    public List<CanvasObjectLine> _CanvasLineList = new List<CanvasObjectLine>();
    public List<CanvasObjectText> _CanvasTextList = new List<CanvasObjectText>();
    public List<CanvasObjectBorder> _CanvasBorderList = new List<CanvasObjectBorder>();
  }
}
