namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The button a colour popup opens from (118's ColourPopupButtonView places it and handles its
    /// Click); it uses no member of its own.
    /// </summary>
    public class ColorPopupButton : PriroraButton
    {
    }
}
