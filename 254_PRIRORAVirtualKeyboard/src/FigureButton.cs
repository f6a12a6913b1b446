using System.Windows;

namespace PRIRORA.VirtualKeyboard
{
    /// <summary>
    /// Represents a figure button.
    /// </summary>
    public class FigureButton : CommonButton
    {
        // Static constructors

        static FigureButton()
        {
            // Without this override the control would keep the base class style instead of a theme
            // style keyed to FigureButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FigureButton), new FrameworkPropertyMetadata(typeof(FigureButton)));
        }
    }
}
