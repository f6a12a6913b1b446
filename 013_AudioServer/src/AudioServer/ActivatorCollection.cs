#region Using Directives

using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using MeterableProcessingBlock = PRIRORA.AudioServer.Common.ProcessingBlockLib.MeterableProcessingBlock;
using PRIRORA.GenericFunctionLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.Diagnostics;
using PRIRORA.AudioServer.Physical.TrackingGroups.ProcessingBlockLib;
using System.Linq;
using PRIRORA.UtilsLib;

#endregion

namespace AudioServer
{
    /// <summary>
    ///  That class manages the higher layer 'selector' function that sits
    ///  between assigners and meters. It's job is to select the
    ///  actual meter to use according to the meter source selector function.
    /// </summary>
    internal class ActivatorCollection :
        IntercancellingBoolGenericFunction
    {
        #region Public Methods

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="id">
        ///  Function ID
        /// </param>
        /// <param name="legends">
        ///  Legend.
        /// </param>
        /// <param name="store">
        ///  The meter source selector function store.
        /// </param>
        /// <param name="meterSource">
        ///  The meter source selected by this function.
        /// </param>
        /// <param name="isDefault">
        ///  Indicates whether this function is initially selected in its store.
        /// </param>
        public ActivatorCollection(
            string id,
            string[] legends,
            ResourceFactory store,
            TextFileCollection meterSource,
            bool isDefault = false)
            : base(
                store.ChangeVector,
                Join(isDefault))
        {
            // Both fields are assigned before SetFunctions and the default selection, because
            // ViewXmlFile reads them.
            selectorSource = meterSource;
            selectorStore = store;

            // Create the assigner function.
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    id,
                    AssignerRegularity.DirectBooleanEventArg,
                    0,
                    0,
                    legends,
                    this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Bool),
                new NoGenericGrouping(this));

            // Apply the default selection to the store
            if (isDefault)
            {
                // Pushes the default into the store right away instead of waiting for
                // UpdateHardware, so the store holds the default source as soon as construction
                // finishes.
                ViewXmlFile();
            }
        }

        #endregion

        #region Constants & Related Configuration

        private static readonly BoolValueEventArgs offValue = BoolValueEventArgs.False;
        private static readonly BoolValueEventArgs onValue = BoolValueEventArgs.True;

        #endregion

        #region Private Fields

        /// <summary>
        ///  Meter source selected by this function.
        /// </summary>
        private TextFileCollection selectorSource;

        /// <summary>
        ///  Reference to the meter source store that has the meter source function
        ///  that is to be linked to the renderer. 
        /// </summary>
        private ResourceFactory selectorStore;

        #endregion

        #region Private Methods

        /// <summary>
        ///  Updates the hardware when the status of generic function is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Only a switch that turns on pushes its source; turning off leaves the store
            // unchanged, since another member of the set becomes the selection.
            if (CurrentBoolValue.BoolValue)
            {
                ViewXmlFile();
            }
        }

        /// <summary>
        /// Updates the target meters with the selected metersource
        /// </summary>
        protected void ViewXmlFile()
        {
            // Sets the store's selected source and raises its change event to relink the target
            // meters.
            selectorStore.IncreasePlugin(selectorSource);
        }

        /// <summary>
        ///  Converts BoolValueEventArgs from bool value.
        /// </summary>
        /// <param name="convert">bool value.</param>
        /// <returns>BoolValueEventArgs value.</returns>
        private static BoolValueEventArgs Join(bool convert)
        {
            // Returns shared static instances, so no allocation happens per call.
            return convert ? onValue : offValue;
        }

        #endregion
    }
}
