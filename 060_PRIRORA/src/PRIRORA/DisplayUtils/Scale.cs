/*
 * Holds a scale string and turns null into an empty string in both the constructor and the setter.
 */
namespace PRIRORA.DisplayUtils;

public class Scale
{
    private string _currentScale = "";
    
    public string Value
    {
        get => _currentScale;
        set => _currentScale = value ?? "";
    }

    public Scale() { }
    
    public Scale(string value)
    {
        _currentScale = value ?? "";
    }
}
