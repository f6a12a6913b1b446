namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A controller of a parameter of values of type T, as the parts hand it out (the router card's
    /// attention LED clearers); ParameterController&lt;T&gt; is one.
    /// </summary>
    public interface IControlsParameter<T>
    {
        /// <summary>
        /// The parameter attached, or null.
        /// </summary>
        Parameter Parameter { get; }
    }
}
