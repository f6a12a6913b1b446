/*
 * Lets a test harness force licences to expire through a per-console assigner function named
 * TestHarnessForceLicenceExpiry. When input carries TestHarnessLicenceKeysValueEventArgs, each key
 * is logged and passed, in list order, to the shared LicenceManager's ForceExpireLicence. Any
 * other input type is logged as an error and has no other effect.
 */
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TestHarnessArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.LicenceManager;


namespace AudioServer
{
    internal class IconHelper : AssignerFunction
    {
        /// <summary>
        /// Trace listeners and filters must refer to this source name, which differs from the class
        /// name; information-level events and above are traced.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("TestHarnessForceLicenceExpiryFunction", SourceLevels.Information);


        public IconHelper()
            : base(
                "TestHarnessForceLicenceExpiry", 
                AssignerRegularity.PerConsole,
                0, 
                0, 
                DisplayAs.DisplayAsSwitch,
                null, 
                InputValidity.InputValid, 
                OutputValidity.OutputInvalid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            var args = e as TestHarnessLicenceKeysValueEventArgs;
            if (args != null)
            {
                // An empty key list expires nothing and writes no log entry.
                foreach (var licenceKey in args.LicenceKeys)
                {
                    Log.TraceInformation("Forcing expiry of licence '{0}'", licenceKey);
                    Singleton<LicenceManager>.Instance.ForceExpireLicence(licenceKey);
                }
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Invalid input received.");
            }
        }
    }
}
