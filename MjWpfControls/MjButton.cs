using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MjWpfControls
{
    /// <summary>A button with an image before its text. A Validatable button does not click while an input of its
    /// window shows a validation error.</summary>
    public class MjButton : Button
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(MjButton));
        public static readonly DependencyProperty ValidatableProperty = DependencyProperty.Register("Validatable", typeof(bool), typeof(MjButton), new PropertyMetadata(true));

        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public bool Validatable { get => (bool)GetValue(ValidatableProperty); set => SetValue(ValidatableProperty, value); }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            if (ImageSource == null || Content is Panel) return;
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new Image { Source = ImageSource, Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) });
            panel.Children.Add(new TextBlock { Text = Content?.ToString(), VerticalAlignment = VerticalAlignment.Center });
            Content = panel;
        }

        protected override void OnClick()
        {
            if (Validatable && HasError(Window.GetWindow(this))) return;
            base.OnClick();
        }

        static bool HasError(DependencyObject d) => d != null && (Validation.GetHasError(d) || LogicalTreeHelper.GetChildren(d).OfType<DependencyObject>().Any(HasError));
    }

    /// <summary>The maker's plain button; callers raise its ClickEvent (ButtonBase.ClickEvent) on any button to click it.</summary>
    public class MjVbButton : Button { }

    /// <summary>Settings names of the maker's forms.</summary>
    public static class MjWpfForm
    {
        /// <summary>The kind of settings store a form's search-term settings are kept in: 1, the per-user settings table.</summary>
        public static class ConfigTableSearchPeriodInit
        {
            public const int TWO_MONTH_1STDATE = 1;
        }
    }
}
