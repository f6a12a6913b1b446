/*
 * Test harness hook that, given a TestHarnessLicenceKeysValueEventArgs, calls ForceExpireLicence
 * on the shared LicenceManager once for each key and traces each key before the call. Any other
 * input, including null, is traced as an error and changes nothing.
 */
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer
{
    internal class TestHarnessForceLicenceExpiryFunction : AssignerFunction
    {
        public TestHarnessForceLicenceExpiryFunction()
            : base("TestHarnessForceLicenceExpiry", AssignerRegularity.DEFAULT, 0, 0, DisplayAs.LICENCE_KEYS, null,
                  InputValidity.OPTIONAL, OutputValidity.MANDATORY, DisplayUnits.NONE, LedColourType.Default, true)
        {
        }

        /// <summary>
        /// The source is created with SourceLevels.Information, which matches the per-key
        /// TraceInformation messages written below.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("TestHarnessForceLicenceExpiryFunction", SourceLevels.Information);

        protected override void Input(ValueEventArgs e)
        {
            if (e is TestHarnessArgs.TestHarnessLicenceKeysValueEventArgs args)
            {
                // Keys are handled in list order, and a duplicate key is passed to the manager
                // again. An empty list simply returns. If one call throws, the remaining keys are
                // not processed.
                foreach (string licenceKey in args.LicenceKeys)
                {
                    Log.TraceInformation("Forcing expiry of licence '" + licenceKey + "'");
                    Singleton<LicenceManager.LicenceManager>.Instance.ForceExpireLicence(licenceKey);
                }

                return;
            }

            Log.TraceEvent(TraceEventType.Error, 0, "Invalid input received.");
        }
    }
}
