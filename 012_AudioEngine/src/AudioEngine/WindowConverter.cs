using System;
using Parameter;
using PRIRORA.Assigner;
using PRIRORA.PriroraAdministration;
using PRIRORA.PriroraCommunication;

namespace AudioEngine
{
    /// <summary>
    /// The WindowConverter provides a Parametric Eq with 16 biquads.  Multiple biquads are 
    /// usually for implementing high order filters.  The port number, the bypass setting, second 
    /// order constants, input route and combined biquad gain are some of the controls.
    /// </summary>
    public sealed class WindowConverter : ConnectionQueue
    {
        /// <summary>
        /// Create an Audio Engine WindowConverter module.
        /// </summary>
        /// <param name="reader">An PriroraCommunication object for this object.</param>
        /// <param name="devNum">Number of the device on which this EQ resides.</param>
        public WindowConverter(XmlFileFactory reader, Int32 devNum)
            : base(reader, devNum, 16, 10592, 4300, 4303, 4305, 4304, 4307, 4306, 4309, 4308, "Draw EQs")
        {
            // Sets the initial state locally only; nothing is sent to the device until
            // IncreaseSelection is called.
            QuoteServer();
        }
    }
}
