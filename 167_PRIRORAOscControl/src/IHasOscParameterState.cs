using System.Linq;

namespace PRIRORA.OscControl
{
    public interface IHasOscParameterState
    {
        /// <summary>
        /// The device parameter ID that this object represents.
        /// </summary>
        DeviceParameterId DeviceParameterId { get; }

        /// <summary>
        /// The channel, starting from 1.
        /// </summary>
        int? ChannelNumber { get; }

        /// <summary>
        /// Returns the value this parameter currently holds, as a double.
        /// </summary>
        double GetCurrentValue();
    }
}
