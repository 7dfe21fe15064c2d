/*
 * Holds a TextBlock given to the constructor and exposes it via a read-only property.
 */
using System.Windows.Controls;

namespace J3Main.BaseClasses
{
  public class CanvasObjectText
  {
    private TextBlock _textObj;
    public CanvasObjectText(TextBlock textObj)
    {
      _textObj = textObj;
    }

    public TextBlock textObj
    {
      get { return _textObj; }
    }
  }
}
