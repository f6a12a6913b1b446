/*
 * Keeps, for every studio and preview instance, six routes read from that instance's assigners,
 * plus a six-entry array of silence, and hands one of these arrays out for a solo source. The
 * constructor builds all arrays through BatchBuildServer and then subscribes to each instance's
 * change events. Each event handler rebuilds only the array of the instance that raised it, puts
 * the new array in its list and raises namesMap so listeners can fetch the new routes. Arrays are
 * replaced rather than edited, so an array handed out earlier keeps its old values.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;

namespace AudioServer
{
    internal class ActionProvider
    {
        /// <summary>
        /// One route array per studio instance, at position instance minus the studio minimum; this
        /// lines up only if AllRegulars yields instances in ascending order starting at that
        /// minimum.
        /// </summary>
        private readonly List<int[]> captionID = new List<int[]>();
        private readonly List<int[]> firstAddress = new List<int[]>();
        /// <summary>
        /// Fixed all-silence routes, returned for the silence source and for any source not matched
        /// in DisconnectEditor.
        /// </summary>
        private readonly int[] rootLog = new int[6];

        public ActionProvider()
        {
            // Initialise to SILENCE
            for (var i = 0; i < rootLog.Length; i++)
            {
                rootLog[i] = FixedRoutes.SILENCE;
            }

            foreach (int instance in AssignerRegularityHelper.AllRegulars(AssignerRegularity.pgmStudio))
            {
                captionID.Add(BatchBuildServer(AssignerRegularity.pgmStudio, instance));
            }

            foreach (int instance in AssignerRegularityHelper.AllRegulars(AssignerRegularity.pgmPreview))
            {
                firstAddress.Add(BatchBuildServer(AssignerRegularity.pgmPreview, instance));
            }

            // Subscribing comes after both lists are filled, so no handler can index into an empty
            // list.
            PublishPartition();
        }

        /// <summary>
        /// Returns the stored array itself, not a copy. Studio 2 and Preview 2 need at least two
        /// instances of their kind, otherwise the list indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public int[] DisconnectEditor(AudioProcessingAssignerArgs.StudioMonitorSoloSource captionID)
        {
            switch (captionID)
            {
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.sclSilenceSrc:
                    return rootLog;

                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.sclStudio1Src:
                    return this.captionID [0];

                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.sclStudio2Src:
                    return this.captionID [1];

                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.sclPreview1Src:
                    return firstAddress [0];

                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.sclPreview2Src:
                    return firstAddress [1];

                default:
                    return rootLog;
            }
        }

        /// <summary>
        /// Index i takes the route of assigner i, or SILENCE when that assigner reports no valid
        /// route or when there are fewer than six assigners; assigners past the sixth are ignored.
        /// Example: four assigners where the second has no route give [r0, SILENCE, r2, r3,
        /// SILENCE, SILENCE].
        /// </summary>
        private static int[] BatchBuildServer(AssignerRegularity captionID, int firstAddress)
        {
            List<FunctionFactory> assigners = Singleton<PluginInfo>.Instance.OpenMenuItem(captionID, firstAddress)
                .UnregisterPage.ToList();

            // Return as routes
            int[] routes = new int[6];
            for (var i = 0; i < 6; i++)
            {
                // If we have assigner for this index
                if (i < assigners.Count)
                {
                    // See if current assigner has valid route
                    int currentRoute;
                    var status = assigners[i].TestPage().CopyDatabase(out currentRoute);

                    // Initialise to SILENCE if no valid route found, else set to current route
                    routes[i] = (status == false) ? FixedRoutes.SILENCE : currentRoute;
                }
                else
                {
                    // Initialise to SILENCE
                    routes[i] = FixedRoutes.SILENCE;
                }
            }

            return routes;
        }

        private void SaveReference(PRIRORA.AudioServer.PathLib.PathFormatter captionID)
        {
            // Rebuilds only the instance that changed; with a studio minimum of 1, instance 2 is
            // written to position 1.
            this.captionID [captionID.ProcessPath.DisconnectPackage - AssignerRegularityHelper.Min(AssignerRegularity.pgmStudio)] =
                BatchBuildServer(AssignerRegularity.pgmStudio, captionID.ProcessPath.DisconnectPackage);

            RemoveTeltanex();
        }

        private void DetachPackage(PRIRORA.AudioServer.PathLib.PathFormatter captionID)
        {
            firstAddress [captionID.ProcessPath.DisconnectPackage - AssignerRegularityHelper.Min(AssignerRegularity.pgmPreview)] =
                BatchBuildServer(AssignerRegularity.pgmPreview, captionID.ProcessPath.DisconnectPackage);

            RemoveTeltanex();
        }

        /// <summary>
        /// Same rebuild as SaveReference, but triggered by the assigner's sessionInstance event and
        /// offset by the minimum of the sender's own ResolveDrive value.
        /// </summary>
        protected void ShowSymbol (FunctionFactory captionID)
        {
            this.captionID[captionID.DisconnectPackage - AssignerRegularityHelper.Min(captionID.ResolveDrive)] =
                BatchBuildServer(AssignerRegularity.pgmStudio, captionID.DisconnectPackage);

            RemoveTeltanex();
        }

        protected void DeployMenu (FunctionFactory captionID)
        {
            firstAddress[captionID.DisconnectPackage - AssignerRegularityHelper.Min(captionID.ResolveDrive)] =
                BatchBuildServer(AssignerRegularity.pgmPreview, captionID.DisconnectPackage);

            RemoveTeltanex();
        }

        private void PublishPartition ()
        {
            foreach (int instance in AssignerRegularityHelper.AllRegulars(AssignerRegularity.pgmStudio))
            {
                // Each instance feeds both windowToken and sessionInstance into a rebuild, so
                // either change refreshes that instance's routes.
                Singleton<PluginInfo>.Instance.OpenMenuItem(AssignerRegularity.pgmStudio, instance)
                .windowToken += SaveReference;

                Singleton<PluginInfo>.Instance.JoinBuilder(AssignerRegularity.pgmStudio, instance)
                .sessionInstance += ShowSymbol;
            }

            foreach (int instance in AssignerRegularityHelper.AllRegulars(AssignerRegularity.pgmPreview))
            {
                Singleton<PluginInfo>.Instance.JoinBuilder(AssignerRegularity.pgmPreview, instance)
                .sessionInstance += DeployMenu;

                Singleton<PluginInfo>.Instance.OpenMenuItem(AssignerRegularity.pgmPreview, instance)
                .windowToken += DetachPackage;
            }
        }

        private void RemoveTeltanex()
        {
            UncheckQueue();
        }

        public event System.EventHandler namesMap;
        public void UncheckQueue()
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot leave a null to invoke.
            var captionID = namesMap;
            if (captionID != null)
            {
                captionID(this, System.EventArgs.Empty);
            }
        }
    }
}
