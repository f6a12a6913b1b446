/*
 * Three settings functions that turn console values into DSP clock selections for one clock level.
 * PaneHelper and StoreList are numeric boxes whose allowed range follows the numbered sync sources
 * published by NumberedSyncSourceRegistry. Each waits for the registry's InstanceReady event, then
 * subscribes to availability changes and recomputes its range and validity on every change. On a
 * value change, UpdateHardware turns the 1-based number into a 0-based index and passes it to
 * SetClockSelect in a parameter chosen by the sync source. DatabaseType passes a video format's
 * integer value as the house selection.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.AssignerLib;

    /// <summary>
    /// Numeric setting for a primary numbered sync source input, whose range is the lowest to
    /// highest available number.
    /// </summary>
    internal class PaneHelper : TemplateStream
    {
        public const int MinimumNumber = 1;
        private readonly SyncSource syncSource;
        private readonly ClockLevel clockLevel;
        /// <summary>
        /// Stays null until the registry is ready, and UpdateRange treats null as the single number
        /// 1.
        /// </summary>
        private PRIRORA.BulkIO.IProvidesResourceAvailability<int> numbersAvailability;

        public PaneHelper(
            string name,
            string[] legends,
            SyncSource syncSource,
            int initialNumber,
            ClockLevel clockLevel,
            PRIRORA.CmdInterp.CmdLevel cmdLevel = null)
            : base(
                name,
                legends,
                new RealValueEventArgs(initialNumber),
                1,
                1,
                DisplayAs.NumericBox,
                cmdLevel)
        {
            this.syncSource = syncSource;
            this.clockLevel = clockLevel;

            // InstanceReady is a static event, so the handler removes itself when it runs; the
            // UpdateRange call below sets a 1..1 range while availability is still unknown.
            PRIRORA.ConsoleIO.NumberedSyncSourceRegistry.InstanceReady += this.HandleRegistryReady;
            this.UpdateRange();
            this.RefreshHardware();
        }

        public PRIRORA.BulkIO.IProvidesResourceAvailability<int> NumbersAvailability
        {
            get
            {
                return this.numbersAvailability;
            }

            set
            {
                this.numbersAvailability = value;
            }
        }

        private void HandleRegistryReady(object sender, EventArgs e)
        {
            // Unsubscribing first means a repeated InstanceReady cannot attach a second
            // availability handler.
            PRIRORA.ConsoleIO.NumberedSyncSourceRegistry.InstanceReady -= this.HandleRegistryReady;
            this.SubscribeToAvailability();
        }

        private void HandleAvailabilityChanged(object sender, EventArgs e)
        {
            this.UpdateRange();
        }

        private void SubscribeToAvailability()
        {
            this.NumbersAvailability = PRIRORA.ConsoleIO.NumberedSyncSourceRegistry.Instance
                                               .GetNumberedSyncSourceAvailabilityPublisher(this.syncSource);
            this.NumbersAvailability.ResourceAvailabilityChanged += this.HandleAvailabilityChanged;
            this.UpdateRange();
        }

        private void UpdateRange()
        {
            // Only the lowest and highest numbers are used, so gaps stay selectable: available {3,
            // 5, 9} gives a range of 3..9.
            int[] numberedSyncSources = this.NumbersAvailability?.AvailableResources.ToArray() ?? Enumerable.Range(1, 1).ToArray();

            int rangeMinimum, rangeMaximum;

            // With no sources available, the range collapses to 1..1 and the function is marked
            // invalid rather than left empty.
            if (numberedSyncSources.Length == 0)
            {
                rangeMinimum = rangeMaximum = 1;
                this.GenericAssignerFunction.SetValidity(false);
            }
            else
            {
                rangeMinimum = numberedSyncSources.Min();
                rangeMaximum = numberedSyncSources.Max();
                this.GenericAssignerFunction.SetValidity(true);
            }

            this.SetGroupedMinMax(rangeMinimum, rangeMaximum);
        }

        protected override void UpdateHardware()
        {
            // The displayed number is 1-based and the DSP index is 0-based, so a display of 3
            // sends 2.
            var newValue = this.CurrentIntValue - 1;

            ConnectionInfo.keywords.TraceEvent(
                TraceEventType.Verbose,
                0,
                string.Format(
                    "Setting \"{0}\" changed to {1}",
                    this.GenericAssignerFunction.Name,
                    this.CurrentIntValue));

            switch (this.syncSource)
            {
                // Each Ember+ source writes the same index into a different SetClockSelect
                // argument, and all other arguments are left at their defaults.
                case SyncSource.EmberPlus1:
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ClockControl.SetClockSelect(
                        this.clockLevel,
                        wordclockSource: newValue);
                    break;
                case SyncSource.EmberPlus2:
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ClockControl.SetClockSelect(
                        this.clockLevel,
                        s2110Source: newValue);
                    break;
                // Here the index is the third positional argument, after two explicit nulls.
                case SyncSource.EmberPlus3:
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ClockControl.SetClockSelect(
                        this.clockLevel,
                        null,
                        null,
                        newValue);
                    break;
                // Unknown sources only log an error, and base.UpdateHardware still runs
                // afterwards.
                default:
                    ConnectionInfo.keywords.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "SyncInputNumberSettingsFunction: Asked to update for source {0} but don't know how to.",
                        this.syncSource);
                    break;
            }

            base.UpdateHardware();
        }
    }

    /// <summary>
    /// Function to select the number of a secondary sync source input.
    /// </summary>
    internal class StoreList : TemplateStream
    {
        public const int MinimumNumber = 1;
        private readonly SyncSource syncSource;
        private readonly ClockLevel clockLevel;
        /// <summary>
        /// Selects the entry of AvailableSecondaryResources that this function follows, so it must
        /// be a valid index into that collection once availability is subscribed.
        /// </summary>
        private readonly int secondaryIndex;
        private PRIRORA.BulkIO.IProvidesResourceAvailability<int> numbersAvailability;
        

        public StoreList(
            string name,
            string[] legends,
            SyncSource syncSource,
            int secondaryIndex,
            int initialNumber,
            ClockLevel clockLevel,
            PRIRORA.CmdInterp.CmdLevel cmdLevel = null)
            : base(
                name,
                legends,
                new RealValueEventArgs(initialNumber),
                1,
                1,
                DisplayAs.NumericBox,
                cmdLevel)
        {
            this.syncSource = syncSource;
            this.clockLevel = clockLevel;
            this.secondaryIndex = secondaryIndex;

            // There is no UpdateRange call here, so the range stays as the base constructor set it
            // until the registry becomes ready.
            PRIRORA.ConsoleIO.NumberedSyncSourceRegistry.InstanceReady += this.HandleRegistryReady;
            this.RefreshHardware();
        }

        private void HandleRegistryReady(object sender, EventArgs e)
        {
            PRIRORA.ConsoleIO.NumberedSyncSourceRegistry.InstanceReady -= this.HandleRegistryReady;
            this.SubscribeToAvailability();
        }

        private void HandleAvailabilityChanged(object sender, EventArgs e)
        {
            this.UpdateRange();
        }

        private void SubscribeToAvailability()
        {
            this.numbersAvailability = PRIRORA.ConsoleIO.NumberedSyncSourceRegistry.Instance
                                               .GetNumberedSyncSourceAvailabilityPublisher(this.syncSource);
            this.numbersAvailability.ResourceAvailabilityChanged += this.HandleAvailabilityChanged;
            this.UpdateRange();
        }

        private void UpdateRange()
        {
            // A null availability gives the single number 1, the same default that PaneHelper
            // uses.
            int[] numberedSyncSources =
                (this.numbersAvailability?.AvailableSecondaryResources[this.secondaryIndex].AvailableResources
                 ?? Enumerable.Range(1, 1)).ToArray();

            int rangeMinimum, rangeMaximum;

            if (numberedSyncSources.Length == 0)
            {
                rangeMinimum = rangeMaximum = 1;
                this.GenericAssignerFunction.SetValidity(false);
            }
            else
            {
                // GetLowerBound(0) on a C# array is always 0, so the minimum is always 1 whatever
                // the contents: {3, 5} gives 1..5.
                rangeMinimum = numberedSyncSources.GetLowerBound(0) + 1;
                rangeMaximum = numberedSyncSources.Max();
                this.GenericAssignerFunction.SetValidity(true);
            }

            this.SetGroupedMinMax(rangeMinimum, rangeMaximum);
            // Besides the min/max, the exact valid values are set from the folded numbers: {2, 10,
            // 12} becomes {2, 2, 4}.
            this.SetValidValues(numberedSyncSources.Select(number => FoldNumber(number)));
        }

        /// <summary>
        /// Subtracts 8 only once, so 9 to 16 map to 1 to 8, numbers up to 8 stay as they are, and
        /// 20 would become 12.
        /// </summary>
        private int FoldNumber(int number)
        {
            if (number > 8)
            {
                return number - 8;
            }

            return number;
        }

        protected override void UpdateHardware()
        {
            var newValue = this.CurrentIntValue - 1;

            ConnectionInfo.keywords.TraceEvent(
                TraceEventType.Verbose,
                0,
                string.Format(
                    "Setting \"{0}\" changed to {1}",
                    this.GenericAssignerFunction.Name,
                    this.CurrentIntValue));

            // Only EmberPlus3 is handled, and its index goes into the fifth positional argument of
            // SetClockSelect.
            if (this.syncSource == SyncSource.EmberPlus3)
            {
                PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ClockControl.SetClockSelect(
                    this.clockLevel,
                    null,
                    null,
                    null,
                    null,
                    newValue);
            }
            else
            {
                ConnectionInfo.keywords.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "SyncInputNumberSettingsFunction: Asked to update for source {0} but don't know how to.",
                    this.syncSource);
            }

            base.UpdateHardware();
        }
    }

    /// <summary>
    /// Video format setting kept in System storage, whose change reaches the DSP as the house clock
    /// selection.
    /// </summary>
    internal class DatabaseType : MenuItemAttribute<VideoFormat>
    {
        private readonly ClockLevel clockLevel;

        public DatabaseType(
            string name,
            string[] legends,
            EnumValueEventArgs<VideoFormat> initialFormat,
            ClockLevel clockLevel,
            PRIRORA.CmdInterp.CmdLevel cmdLevel,
            IEnumerable<VideoFormat> validFormats = null)
            : base(name, legends, initialFormat, cmdLevel, GenericFunctionStorageClass.System, validFormats)
        {
            this.clockLevel = clockLevel;
        }

        protected override void UpdateHardware()
        {
            // The enum's integer value is sent as is, with no 1-based adjustment, unlike the
            // numeric functions above.
            PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ClockControl.SetClockSelect(
                this.clockLevel,
                houseSelect: this.CurrentEnumValue.EnumValueAsInt);
            // MenuItemAttribute's UpdateHardware raises EnumValueChanged, which
            // VideoFrameRateFunction handles to recompute the frame rate it shows, so this call
            // must stay after the hardware command.
            base.UpdateHardware();
        }
    }
}
