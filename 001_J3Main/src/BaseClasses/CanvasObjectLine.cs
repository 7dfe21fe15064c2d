/*
 * Holds a Line given to the constructor and exposes it via a read-only property.
 */
using System.Windows.Shapes;

namespace J3Main.BaseClasses
{
  public class CanvasObjectLine
  {
    private Line _lineObj;
    public CanvasObjectLine(Line lineObj)
    {
      _lineObj = lineObj;
    }

    public Line lineObj
    {
      get { return _lineObj; }
    }
  }
}
