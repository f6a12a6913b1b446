/*
 * Holds the PathLive source settings, currently the input route inhibit switch, and ties them to
 * one AddinStream. Functions created before that block exists wait in pendingFunctions. DeleteStub
 * hands them to the block, drops the list and subscribes to the block's live-changed event. From
 * then on ChangeVector reports the block's liveness, which PackageSet.ClearControl combines with
 * its own value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class DockingPaneOptions
    {
        public DockingPaneOptions(AssignerRegularity assignerGroup, int xPosition, AutoSection autoSection = AutoSection.Section1)
        {
            // Set before the function is created, because the PackageSet constructor reads
            // AutoSection for its snapshot storage.
            AutoSection = autoSection;

            pendingFunctions.Add(InputRoutingInhibitFunction = new PackageSet("PathLiveSourceInputRouteInhibit", assignerGroup, xPosition, 0, inputRouteInhibitNames, BoolValueEventArgs.False, this));
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PathLiveSettings");
        private static readonly string[] inputRouteInhibitNames =
        {
            "Rte-",
            "InhibitRoute",
            "Inhibit Input Route"
        };

        private AddinStream pathLiveBlock;
        private PackageSet inputRoutingInhibitFunction;
        private AutoSection autoSection;
        private List<GenericFunction> pendingFunctions = new List<GenericFunction>();

        public PackageSet InputRoutingInhibitFunction
        {
            get { return inputRoutingInhibitFunction; }
            private set { inputRoutingInhibitFunction = value; }
        }

        public AutoSection AutoSection
        {
            get { return autoSection; }
            private set { autoSection = value; }
        }

        public bool ChangeVector
        {
            get
            {
                // False until a block is registered, so the inhibit function reads as off before
                // then.
                return pathLiveBlock != null && pathLiveBlock.ExitVector;
            }
        }

        #region Public Functions

        public void DeleteStub(AddinStream block)
        {
            if (pathLiveBlock == null)
            {
                foreach (GenericFunction function in pendingFunctions)
                {
                    block.StoreFunction(function);
                }

                // The list is only read on the first registration; any later call takes the error
                // branch instead.
                pendingFunctions = null;

                pathLiveBlock = block;
                pathLiveBlock.nodeID += OnLiveChanged;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Attempt to register PathLiveBlock object but one is already registered.");
            }
        }

        #endregion

        #region Private Functions

        private void OnLiveChanged(object sender, EventArgs e)
        {
            // Let user groups know that they might need to change
            if (pathLiveBlock != null)
            {
                // PackageSet and CommandEventArgs implement StreamStack by refreshing their
                // hardware, so their live-gated values are resent whenever liveness changes.
                foreach (StreamStack function in pathLiveBlock.AllGenericFunctions.OfType<StreamStack>())
                {
                    function.PublishGroup();
                }
            }
        }

        #endregion
    }
}
