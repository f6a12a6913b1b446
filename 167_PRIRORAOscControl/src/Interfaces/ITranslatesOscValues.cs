namespace PRIRORA.OscControl.Interfaces
{
    /// <summary>
    /// Implementations of this interface are used to translate between different types used in OSC messages. For example,
    /// two different OSC functions on a device may use very different scales for the same parameter.
    /// </summary>
    /// <typeparam name="TLocal">The type that is used natively in this device.</typeparam>
    /// <typeparam name="TExternal">The type that is used properly in <see cref="OscParameterSettings"/>.</typeparam>
    public interface ITranslatesOscValues<TLocal, TExternal>
    {
        /// <summary>
        /// Translates to an OSC-compatible type.
        /// </summary>
        object Translate(TLocal input, TExternal min, TExternal max);
        
        /// <summary>
        /// Translate back to a type usable by this device.
        /// </summary>
        double ReverseTranslate(object input, TExternal min, TExternal max);
    }
}
