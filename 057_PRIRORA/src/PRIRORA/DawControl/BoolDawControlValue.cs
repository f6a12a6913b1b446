namespace PRIRORA.DawControl
{
    /// <summary>
    /// Boolean value from or to a controller, such as a fader touch or a meter overload
    /// </summary>
    public class BoolDawControlValue : DawControlValue
    {
        readonly bool boolValue;

        public BoolDawControlValue(bool value)
        {
            boolValue = value;
        }

        /// <summary>
        /// True value
        /// </summary>
        public static readonly BoolDawControlValue True = new BoolDawControlValue(true);
        /// <summary>
        /// False value
        /// </summary>
        public static readonly BoolDawControlValue False = new BoolDawControlValue(false);

        public bool Value { get { return boolValue; } }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
