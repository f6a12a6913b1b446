namespace PRIRORA.OscControl
{
    /// <summary>
    /// Converts values between the control panel's form and the OSC form, using the parameter's Min
    /// and Max.
    /// </summary>
    public interface ITranslatesOscValues
    {
        // To change from control panel to a osc value
        float Translate(double input, float min, float max);

        // To change from osc value back to control panel
        double ReverseTranslate(object input, float min, float max);
    }
}
