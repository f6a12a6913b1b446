/*
 * Provides a system-level assigner function that deletes licences. Input carrying a licence
 * details list is handed to the LicenceManager singleton with the "Individual" tag, and any other
 * input is logged as an error.
 */
namespace AudioServer
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.LicenceManagerArgs;
    using PRIRORA.Severity;

    /// <summary>
    /// Execute a licence deletion
    /// </summary>
    internal class DiskAttribute
        : PRIRORA.AssignerLib.AssignerFunction
    {
        #region public interface

        /// <summary>
        /// Registered with block instance and index 0, a required input and an unconnected output,
        /// so it acts only as a command sink.
        /// </summary>
        public DiskAttribute()
            : base("DeleteLicences", AssignerRegularity.System, 0, 0, DisplayAs.BlankButtonLabel, null, InputValidity.Required,
                   OutputValidity.NotConnected, NumericDisplayStyle.Integer, LedColourType.Normal,
                   true)
        {
        }

        #endregion

        static readonly SeverityTraceSource lastHandler = new SeverityTraceSource("DeleteLicencesFunction");

        protected override void Input(ValueEventArgs e)
        {
            var licenceDetailsListValueEventArgs = e as LicenceDetailsListValueEventArgs;
            if (licenceDetailsListValueEventArgs != null)
            {
                PRIRORA.UtilsLib.Singleton<PRIRORA.AudioServer.LicenceManager.LicenceManager>.Instance
                    .DeleteLicences(licenceDetailsListValueEventArgs, "Individual");
            }
            else
            {
                // Unmatched input types are reported rather than thrown, so the caller carries on.
                lastHandler.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid input received.");
            }
        }
    }
}
