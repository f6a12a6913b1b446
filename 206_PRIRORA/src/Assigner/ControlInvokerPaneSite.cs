/*
 * Exposes one shared trace source named "EnumToSwitch", created once when the class is first used.
 */
namespace PRIRORA.Assigner
{
    using PRIRORA.Severity;
    
    internal static class ControlInvokerPaneSite
    {
        #region Public Static Fields

        public static SeverityTraceSource childHandler = new SeverityTraceSource("EnumToSwitch", true);

        #endregion
    }
}
