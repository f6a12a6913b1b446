using Options;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace USBTiles
{
    /// <summary>
    /// Abstract base class for all meter tiles.
    /// </summary>
    public abstract class PackageInvokerServerLayout : AssignerControl
    {
        // The output validity from the latest prepare event. Can be used to determine if we are waiting for data.
        protected OutputValidity filterPosition;

        // Information about meter data for this tile.
        protected MeterFormatConverter.SingleMeterBarInfo cancelCache;

        // The display on which this tile shows its value.
        protected readonly EditorInvokerServerLayout managerCount;

        // The tile settings.
        protected readonly ConditionServerLayout reasonCollection;

        // Implemented by each type of tile. Called on data source events.
        public abstract void ListActivator();

        /// <summary>
        /// Initializes the tile. Base constructor for all tile types.
        /// </summary>
        /// <param name="id">The ID of the tile.</param>
        /// <param name="regularity">The assigner regularity of the tile.</param>
        /// <param name="x">The X position of the tile.</param>
        /// <param name="y">The Y position of the tile.</param>
        /// <param name="settings">The tile settings.</param>
        /// <param name="display">The display on which this tile shows its value.</param>
        protected PackageInvokerServerLayout(string id, AssignerRegularity regularity, int x, int y, ConditionServerLayout settings, EditorInvokerServerLayout display)
            : base(id, regularity, x, y)
        {
            // Subscribe to data.
            ConditionStackServerLayout.Instance.ChangeSelection(this);
            // Start in the waiting state.
            this.filterPosition = OutputValidity.WaitingData;
            // The subscription above happens before these fields are set.
            this.reasonCollection = settings;
            this.managerCount = display;
        }

        /// <summary>
        /// Handles a prepare event: caches the meter data and sets the LED colour.
        /// </summary>
        /// <param name="e">The arguments provided when preparing this screen tile.</param>
        public override void Prepare(PrepareEventArgs e)
        {
            // Remember the output validity since it is used to determine which type of display to show.
            filterPosition = e.OutputValid;

            // Cache meter data.
            MeterPrepareEventArgs meterArgs = e as MeterPrepareEventArgs;
            // With no meter sources the cache is null, and ListActivator in the derived tiles then
            // shows no data.
            if (meterArgs != null && meterArgs.NumMeterSources != 0)
            {
                // Only the first bar's information is kept.
                cancelCache = MeterFormatConverter.ProcessPrepareData(1, meterArgs)[0];
            }
            else
            {
                cancelCache = null;
            }

            // The LED is lit only when displayed as a switch.
            if (e.DisplayAs == DisplayAs.DisplaySwitch)
            {
                managerCount.ExitActivator(e.BaseColour);
            }
            else
            {
                managerCount.ExitActivator(LedColourType.Off);
            }
        }

        /// <summary>
        /// Displays the value represented by the tile.
        /// The base class only shows the value for IntValueEventArgs.
        /// </summary>
        /// <param name="e">The value event arguments.</param>
        public override void Display(ValueEventArgs e)
        {
            IntValueEventArgs intArgs = e as IntValueEventArgs;
            // Other argument types leave the display unchanged.
            if (intArgs == null)
            {
                return;
            }
            // Show the integer value.
            managerCount.DisableWindow(intArgs.IntValue);
        }
    }
}
