/*
 * Switches the MADI I/O Free Form state from the console sample rate and pushes that state onto
 * the redundancy function of every primary MADI port. JoinAspectAndTestStream is the entry point.
 * It stores the rate, clears the primary ports' devices at 88 or 96 kHz, and then sets
 * FreeFormAndTestStream, whose setter runs DetachOutlineAndTestStream. That call writes the flag
 * into each port's ForcingRedundancyOn. The port controllers are always reached through the family
 * controller's MadiPortRangeControllers and are re-enumerated on each pass. The selector delegates
 * are created on first use and cached in static fields that all instances share.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.BulkIO.GenericControl.Functions;
using System.Collections.Generic;
using System;
using System.Linq;

namespace LiveAudioServer
{
    /// <summary>
    /// Controls Madi I/O enabling as required for Live2Broadcast compatibility.
    /// </summary>
    public class ActivatorInfoRegistryTree
    {
        /// <summary>
        /// The family controller is the only source of MADI port controllers; every later walk over
        /// ports starts from its range controllers.
        /// </summary>
        public ActivatorInfoRegistryTree(BulkIOFamilyController familyController)
        {
            this.familyController = familyController;
        }

        /// <summary>
        /// Free Form is allowed only at 96 kHz, so 88 kHz and 48 kHz both give false even though 88
        /// kHz still clears the primary ports.
        /// </summary>
        public static bool BuildOptionsAndTestStream(SampleRate rate)
        {
            var sampleRate = rate;
            if (sampleRate == SampleRate.F96khz)
            {
                return(true);
            }
            return(false);    
        }

        /// <summary>
        /// Gives access to local BulkIO family controller.
        /// </summary>
        public BulkIOFamilyController CloseControlAndTestStream
        {
            get
            {
                return familyController;
            }
        }

        /// <summary>
        /// Flattens each range controller's primary port controllers into their redundancy
        /// functions, evaluated lazily on each access so it reflects the controllers present at
        /// that moment.
        /// </summary>
        private IEnumerable<RedundancyEnabledStateFunction> RedundancyEnabledStateFunctions
        {
            get
            {
                var madiPortRangeControllers = familyController.MadiPortRangeControllers;
                if (redundancyFunctionsSelector == null)
                {
                    redundancyFunctionsSelector = GetRedundancyEnabledStateFunctions;
                }
                return madiPortRangeControllers.SelectMany(redundancyFunctionsSelector);
            }
        }

        /// <summary>
        /// This property is used to toggle the Madi I/O Free Form mode prior to Live2Broadcast connection
        /// or opening a Live2Broadcast compatible project.
        /// </summary>
        public bool FreeFormAndTestStream
        {
            get
            {
                return freeForm;
            }
            // The backing field is written before the push, so DetachOutlineAndTestStream reads
            // the new value; the push runs on every assignment, even when the value is unchanged.
            private set
            {
                freeForm = value;
                DetachOutlineAndTestStream();
            }
        }

        /// <summary>
        /// The rate is stored before the switch so CloneMenuAndTestStream can re-apply it. For
        /// example, 96 kHz clears the primary ports and sets Free Form to true, 88 kHz clears them
        /// and sets false, and 48 kHz sets false without clearing. Any other rate throws, but the
        /// stored rate has already been replaced, so a later re-apply throws the same way.
        /// </summary>
        public virtual void JoinAspectAndTestStream(SampleRate rate)
        {
            currentSampleRate = rate;
            var sampleRate = rate;
            switch(sampleRate)
            {
                case SampleRate.F96khz:
                case SampleRate.F88khz:
                    // Clearing comes before the flag is set, so the redundancy forcing lands on
                    // ports whose devices have already been cleared.
                    ClearPrimaryMadiPorts();
                    FreeFormAndTestStream = BuildOptionsAndTestStream(currentSampleRate);
                    break;
                case SampleRate.F48khz:
                    FreeFormAndTestStream = BuildOptionsAndTestStream(currentSampleRate);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("sampleRate");
            }
        }

        /// <summary>
        /// Only primary ports are cleared, across every range controller, and the clear is asked
        /// not to send notifications.
        /// </summary>
        private void ClearPrimaryMadiPorts()
        {
            var madiPortRangeControllers = familyController.MadiPortRangeControllers;
            if (primaryPortsSelector == null)
            {
                primaryPortsSelector = GetPrimaryMadiPortControllers;
            }
            var enumerable = madiPortRangeControllers.SelectMany(primaryPortsSelector);
            foreach (var controller in enumerable)
            {
                controller.ClearAllDevices(IODevice.ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree.NoNotification);
            }
        }

        /// <summary>
        /// Call this method after each configuration change to keep FreeForm mode up-to-date
        /// </summary>
        protected void DetachOutlineAndTestStream()
        {
            // Copies the current flag onto every primary port's redundancy function; derived
            // classes call this when port state changes without a new rate.
            foreach (var redundancyEnabledStateFunction in RedundancyEnabledStateFunctions)
            {
                redundancyEnabledStateFunction.ForcingRedundancyOn = FreeFormAndTestStream;
            }
        }

        /// <summary>
        /// Re-applies the last sample rate to refresh the Free Form mode.
        /// </summary>
        public void CloneMenuAndTestStream()
        {
            // Before any rate has been applied this re-applies the SampleRate default value, which
            // goes through the same switch and its exception path.
            JoinAspectAndTestStream(currentSampleRate);
        }

        /// <summary>
        /// Builds the per-range projection used by RedundancyEnabledStateFunctions, caching its
        /// per-port selector in a static field on first call.
        /// </summary>
        private static IEnumerable<RedundancyEnabledStateFunction> GetRedundancyEnabledStateFunctions(MadiPortRangeController rangeController)
        {
            var primaryMadiPortControllers = rangeController.PrimaryMadiPortControllers;
            if (redundancyFunctionSelector == null)
            {
                redundancyFunctionSelector = GetRedundancyEnabledStateFunction;
            }
            return primaryMadiPortControllers.Select(redundancyFunctionSelector);
        }

        private static RedundancyEnabledStateFunction GetRedundancyEnabledStateFunction(MadiPortController portController)
        {
            return portController.RedundancyEnabledStateFunction;
        }

        private static IEnumerable<MadiPortController> GetPrimaryMadiPortControllers(MadiPortRangeController rangeController)
        {
            return rangeController.PrimaryMadiPortControllers;
        }

        private readonly BulkIOFamilyController familyController;

        /// <summary>
        /// Set to true when an unsupported I/O configuration is allowed
        /// </summary>
        private bool freeForm;

        private SampleRate currentSampleRate;

        /// <summary>
        /// The three static selector caches are filled on first use and then reused by every
        /// instance; each points at a static method of this class.
        /// </summary>
        private static Func<MadiPortRangeController, IEnumerable<RedundancyEnabledStateFunction>> redundancyFunctionsSelector;

        private static Func<MadiPortController, RedundancyEnabledStateFunction> redundancyFunctionSelector;

        private static Func<MadiPortRangeController, IEnumerable<MadiPortController>> primaryPortsSelector;
    }
}
