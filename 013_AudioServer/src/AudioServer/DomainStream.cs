/*
 * Exposes a one-based input number as a settings function and sends it, minus one, to the clock
 * control as the MADI port for one clock level. The allowed range starts as just 1; once the
 * numbered sync source registry signals it is ready, the instance subscribes to the availability
 * publisher for its sync source and rebuilds the range and valid values from the resources at its
 * secondary index each time they change. Non-MADI sources are only traced as errors.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.ClockControl;
using PRIRORA.AudioEngineLib.Misc;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.BulkIO;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;


namespace AudioServer
{
    /// <summary>
    /// Encapsulates the assigner control selecting the numbered input used as sync source
    /// </summary>
    class DomainStream : AssistantEditor
    {
        public const Int32 parentKeywords = 1;

        private readonly SyncSource syncSource;
        private readonly ClockLevel clockLevel;
        private readonly Int32 secondaryIndex;
        /// <summary>
        /// Stays null until the registry is ready, and PublishAction then falls back to a single
        /// allowed value of 1.
        /// </summary>
        private IProvidesResourceAvailability<Int32> availabilityPublisher;

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public DomainStream(
            String name,
            String[] legends,
            SyncSource syncSource,
            Int32 secondaryIndex,
            int initialValue,
            ClockLevel clockLevel,
            CmdLevel commands = null)
            : base(name, legends, new RealValueEventArgs((Double)initialValue), 1, 1,
                   commands: commands,
                   storageClass: GenericFunctionStorageClass.Console)
        {
            this.syncSource = syncSource;
            this.clockLevel = clockLevel;
            this.secondaryIndex = secondaryIndex;

            // Availability is looked up only from the ready event, so the constructor never reads
            // NumberedSyncSourceRegistry.Instance.
            NumberedSyncSourceRegistry.InstanceReady += OnRegistryReady;

            RefreshHardware();
        }

        private void OnRegistryReady(Object sender, EventArgs e)
        {
            // Unsubscribing first makes the handler run once per instance even if the event fires
            // again.
            NumberedSyncSourceRegistry.InstanceReady -= OnRegistryReady;

            SubscribeAvailability();
        }

        private void OnAvailabilityChanged(Object sender, EventArgs e)
        {
            PublishAction();
        }

        private void SubscribeAvailability()
        {
            availabilityPublisher = NumberedSyncSourceRegistry.Instance.GetNumberedSyncSourceAvailabilityPublisher(syncSource);
            availabilityPublisher.ResourceAvailabilityChanged += OnAvailabilityChanged;

            PublishAction();
        }

        private void PublishAction()
        {
            // With no publisher the list is [1]; otherwise it is the available resources at
            // secondaryIndex, which must be a valid index into AvailableSecondaryResources.
            var isAvailable = (availabilityPublisher == null)
                              ? Enumerable.Range(1, 1).ToArray()
                              : availabilityPublisher.AvailableSecondaryResources[secondaryIndex].AvailableResources.ToArray();

            Int32 min, max;
            if(isAvailable.Length > 0)
            {
                // GetLowerBound(0) of an array built by ToArray is 0, so min is 1; max is the
                // largest available port before folding.
                min = isAvailable.GetLowerBound(0) + 1;
                max = isAvailable.Max();
                GenericAssignerFunction.SetValidity(true);
            }
            else
            {
                // An empty list marks the control invalid and pins the range to 1..1.
                min = max = 1;
                GenericAssignerFunction.SetValidity(false);
            }

            SetGroupedMinMax(min, max, null, null);
            // Valid values are folded, so available ports 3 and 11 both become 3.
            SetValidValues(isAvailable.Select(port => FoldPortNumber(port)));
        }

        private static Int32 FoldPortNumber(Int32 port)
        {
            if(port > 8)
            {
                return port - 8;
            }
            return port;
        }

        protected override void UpdateHardware()
        {
            // The setting is one-based and the clock control takes a zero-based port, so a value
            // of 1 sends port 0; StreamSerializer adds the 1 back for display.
            Int32 adjustedValue = CurrentIntValue - 1;
            ConditionQueue.previousOutput.TraceEvent(TraceEventType.Verbose, 0, String.Format("Setting \"{0}\" changed to {1}",
                            GenericAssignerFunction.Name, CurrentIntValue));

            if(syncSource == SyncSource.Madi)
            {
                DspEngine.AddCommand.ClockControl.
                    SetClockSelect(
                        clockLevel,
                        actualMadiPort: adjustedValue);
            }
            else
            {
                // Only MADI sync sources are handled
                ConditionQueue.previousOutput.TraceEvent(TraceEventType.Error, 0, "SyncInputNumberSettingsFunction: Asked to update for source {0} but don't know how to.", syncSource);
            }
            base.UpdateHardware();
        }
    }
}
