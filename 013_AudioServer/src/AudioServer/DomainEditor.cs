/*
 * Defines a bool switch that starts off, is saved with the showfile and calls the shared
 * controller's BatchBuildControl whenever its state changes. Like the other switches that take a
 * VectorType, it holds no behaviour of its own beyond building its assigner, storage and grouping
 * parts and forwarding the update.
 */
#region Using Directives

using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.AudioUtilsLib.RoutingChangeReasons;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using System.Diagnostics.Contracts;
using PRIRORA.UtilsLib;
using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.DiagnosticMonitors;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using GenericFunction = PRIRORA.GenericFunctionLib.GenericFunction;
using PathLib = PRIRORA.AudioServer.PathLib.Path;
using MeterableProcessingBlock = PRIRORA.AudioServer.Common.ProcessingBlockLib.MeterableProcessingBlock;
#endregion

namespace AudioServer
{
    /// <summary>
    /// Switch whose changes are handled by the controller's BatchBuildControl.
    /// </summary>
    internal class DomainEditor : BoolGenericFunction
    {
        #region Base Class Overrides

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public DomainEditor(
            string id,
            AssignerRegularity regularity,
            int firstIndex, int secondIndex,
            VectorType controller) : base(
            defaultValue,
            false)
        {
            // Stored only so that UpdateHardware can call back into the shared controller.
            this.controller = controller;

            // The assigner uses the "IsoM" legends. Showfile storage lets the state persist across
            // showfile loads, unlike the switches here that use NoGenericStorage.
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    id,
                    regularity,
                    firstIndex,
                    secondIndex,
                    legends,
                    this),
                new ShowfileStorageGenericStorage(
                    this,
                    GenericStorageProjectItemType.Real),
                new NoGenericGrouping(this));
        }

        #endregion

        #region Constants & Related Configuration

        /// <summary>
        /// Default value of this generic function.
        /// </summary>
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        /// <summary>
        /// Assigner variable names for this generic function.
        /// </summary>
        private static readonly string[] legends = { "IsoM", "Iso M-M", "Alt Iso M-M" };

        #endregion

        #region Private Members        

        /// <summary>
        ///  Controller notified when the hardware is updated.
        /// </summary>
        private readonly VectorType controller;
        #endregion

        #region Private Instance Methods

        /// <summary>
        /// Update the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // No value is passed; the controller is only notified that the state changed.
            controller.BatchBuildControl();
        }
        #endregion
    }
}
