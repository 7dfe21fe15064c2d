/*
 * Holds a Border passed to the constructor and exposes it through a read-only property.
 */
using System.Windows.Controls;

namespace J3Main.BaseClasses
{
  public class CanvasObjectBorder
  {
    private Border _BorderObj;
    public CanvasObjectBorder(Border BorderObj)
    {
      _BorderObj = BorderObj;
    }

    public Border BorderObj
    {
      get { return _BorderObj; }
    }
  }
}
