namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// A button that draws its own face (025's bus selector draws its bitmaps on it); 118's LED
    /// switch connector lights it through Checked and enables it through IsEnabled.
    /// </summary>
    public class BitmapButton : PriroraButton
    {
    }
}
