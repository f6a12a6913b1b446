namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// BrineLin ConMon device parameter.
    /// </summary>
    public class BrineLinConMonDeviceParameter
    {
        /// <summary>
        /// Has no state or behaviour.
        /// </summary>
        public BrineLinConMonDeviceParameter()
        {
        }
    }
}
