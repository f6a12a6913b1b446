/*
 * Pairs a gpio value with a pin-set value in an immutable object that compares by value. Both
 * fields are set once in the constructor, and Equals, GetHashCode and ToString each use both
 * fields through the default comparers, so two instances holding equal values match and hash
 * alike.
 */
namespace PRIRORA.GpiIO
{
  internal sealed class GpioPinState<T0, T1>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 gpioField;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 pinIsSetField;

    [System.Diagnostics.DebuggerHidden]
    public GpioPinState(T0 gpio, T1 pinIsSet)
    {
      this.gpioField = gpio;
      this.pinIsSetField = pinIsSet;
    }

    public T0 gpio
    {
      get
      {
        return this.gpioField;
      }
    }

    public T1 pinIsSet
    {
      get
      {
        return this.pinIsSetField;
      }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object value)
    {
      // A null argument or any other type fails this test and yields false before the cast.
      if (!(value is GpioPinState<T0, T1>))
        return false;
      GpioPinState<T0, T1> other = (GpioPinState<T0, T1>) value;
      return System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.gpioField, other.gpioField) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.pinIsSetField, other.pinIsSetField);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
      // Starts from a fixed seed product, adds the gpio hash, multiplies by the same factor, then
      // adds the pin-set hash; unchecked lets the constant product wrap.
      return (unchecked(-2022298252 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.gpioField)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.pinIsSetField);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
      // Doubled braces print literal braces, so gpio 4 with pin set true formats as "{ gpio = 4,
      // pinIsSet = True }".
      return string.Format((System.IFormatProvider) null, "{{ gpio = {0}, pinIsSet = {1} }}", new object[2]
      {
        (object) this.gpioField,
        (object) this.pinIsSetField
      });
    }
  }
}
