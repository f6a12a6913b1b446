namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;


    /// <summary>
    /// The ambisonics order.
    /// </summary>
    public enum AmbisonicsOrder
    {
        /// <summary>
        /// The first order.
        /// </summary>
        [Description("1st")]
        First = 0,

        /// <summary>
        /// The second order.
        /// </summary>
        [Description("2nd")]
        Second
    }

}
