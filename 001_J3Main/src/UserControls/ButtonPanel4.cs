using System.Windows;
using System.Windows.Controls;

namespace J3Main.UserControls
{
    /// <summary>
    /// 화면 하단의 버튼 줄: 안에 둔 버튼을 가로로 늘어놓는다.
    /// </summary>
    public class ButtonPanel4 : ItemsControl
    {
        public ButtonPanel4()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        }
    }
}
