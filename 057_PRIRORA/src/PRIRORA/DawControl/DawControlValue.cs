using System;
using System.Linq;
using System.Globalization;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// Base class for controller values
    /// </summary>
    public abstract class DawControlValue
    {
    }

    /// <summary>
    /// Integer value form a controller 
    /// </summary>
    public class IntDawControlValue : DawControlValue
    {
        /// <summary>
        /// Stored once and never changed, so one instance can be shared between threads and reused.
        /// </summary>
        readonly int intValue;

        public IntDawControlValue(int value)
        {
            intValue = value;
        }

        public int Value { get { return intValue; } }

        public override string ToString()
        {
            // Always written as hex with a 0x prefix and no padding, e.g. 255 gives "0xFF". A
            // negative value shows its two's complement form, e.g. -1 gives "0xFFFFFFFF".
            return string.Format("0x{0:X}", Value);
        }
    }

    /// <summary>
    /// Real (double) value from a controller 
    /// </summary>
    public class DoubleDawControlValue : DawControlValue
    {
        readonly double doubleValue;

        public DoubleDawControlValue(double value)
        {
            doubleValue = value;
        }

        public double Value { get { return doubleValue; } }

        public override string ToString()
        {
            // Always four decimals in the current culture, so the decimal separator depends on the
            // machine, e.g. 0.5 gives "0.5000" or "0,5000". Do not parse this text back as data.
            return Value.ToString("F4", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// String value from a controller 
    /// </summary>
    public class StringDawControlValue : DawControlValue
    {
        readonly string stringValue;

        public StringDawControlValue(string value)
        {
            stringValue = value;
        }

        public string Value { get { return stringValue; } }

        public override string ToString()
        {
            // Returns null when the instance was built with null, unlike the other value types,
            // which always return text.
            return Value;
        }
    }

    /// <summary>
    /// Switch Press or Release Value from a controller 
    /// </summary>
    public class SwitchDawControlValue : DawControlValue
    {
        readonly SwitchAction switchValue;

        /// <summary>
        /// Press is 0 and Release is 1 by declaration order; reordering these members changes their
        /// numeric values.
        /// </summary>
        public enum SwitchAction
        {
            Press,
            Release
        };

        public SwitchDawControlValue(SwitchAction value)
        {
            switchValue = value;
        }

        /// <summary>
        /// Press / down 
        /// </summary>
        public static readonly SwitchDawControlValue Press = new SwitchDawControlValue(SwitchAction.Press);
        /// <summary>
        /// Release / up
        /// </summary>
        public static readonly SwitchDawControlValue Release = new SwitchDawControlValue(SwitchAction.Release);

        public SwitchAction Value { get { return switchValue; } }

        public override string ToString()
        {
            // Gives the enum member name, such as "Press" or "Release".
            return Value.ToString();
        }
    }

    /// <summary>
    /// LED Value from a controller 
    /// </summary>
    public class LedDawControlValue : DawControlValue
    {
        readonly LedState ledState;

        /// <summary>
        /// Off, On and Flash are 0, 1 and 2 by declaration order.
        /// </summary>
        public enum LedState
        {
            LedOff,
            LedOn,
            LedFlash
        }

        public LedDawControlValue(LedState value)
        {
            ledState = value;
        }

        /// <summary>
        /// Led On value
        /// </summary>
        public static readonly LedDawControlValue LedOn = new LedDawControlValue(LedState.LedOn);
        /// <summary>
        /// Led Off value
        /// </summary>
        public static readonly LedDawControlValue LedOff = new LedDawControlValue(LedState.LedOff);
        /// <summary>
        /// Led Flash value
        /// </summary>
        public static readonly LedDawControlValue LedFlash = new LedDawControlValue(LedState.LedFlash);

        /// <summary>
        /// Led state
        /// </summary>
        public LedState Value { get { return ledState; } }

        /// <summary>
        /// Key string returned for the value
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The member name, such as "LedFlash", serves as the key string, so renaming an enum
            // member changes the key.
            return Value.ToString();
        }
    }
}
