/*
 * Defines a real-valued generic function that a knob assigner controls and the showfile stores.
 * Its default value is 0, and any change triggers the shared controller's BuildTreeNode. The base
 * constructor also receives the fixed numbers listed there. The knob shows values in decibels on a
 * linear scale, under the "AFL" legends.
 */
#region Using Directives

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;
using PRIRORA.Diagnostics;
using PRIRORA.AudioServer.AudioUtilsLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using GenericFunction = PRIRORA.GenericFunctionLib.GenericFunction;
using InputLegNumber = PRIRORA.AudioServer.Common.ProcessingBlockLib.InputLegNumber;
using LiveMonitoringInterface = PRIRORA.AudioServer.Common.ProcessingBlockLib.LiveMonitoringInterface;
using MeterableProcessingBlock = PRIRORA.AudioServer.Common.ProcessingBlockLib.MeterableProcessingBlock;
using ProcessingBlock = PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Level control whose changes are handled by the controller's BuildTreeNode.
    /// </summary>
    internal class FileContext : RealGenericFunction
    {
        #region Base Class Overrides

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public FileContext(
            string id,
            AssignerRegularity regularity,
            int firstIndex, int secondIndex,
            VectorType controller) : base(
            defaultValue,
            -10000.0,
            10.0,
            -85.0,
            double.NaN,
            false)
        {
            // Kept for UpdateHardware, which only calls BuildTreeNode on it and passes no value.
            this.controller = controller;

            // Unlike the switch functions, this uses KnobGenericAssignerFunction, with
            // DisplayAs.Real, ScaleType.Linear and DisplayUnits.Decibels. The NaN and flag
            // arguments are passed through as given. The storage uses
            // GenericStorageProjectItemType.Real, which matches the real value this function
            // holds.
            SetFunctions(
                new KnobGenericAssignerFunction(
                    id,
                    regularity,
                    firstIndex,
                    secondIndex,
                    DisplayAs.Real,
                    legends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1,
                    DisplayUnits.Decibels,
                    KnobGenericAssignerFunction.LinkBehaviour.Normal,
                    false,
                    false,
                    1),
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
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0F);

        /// <summary>
        /// Assigner variable names for this generic function.
        /// </summary>
        private static readonly string[] legends = { "AFL", "AFL Input" };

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
            // Receives no value. How the controller uses the new level is up to the controller.
            controller.BuildTreeNode();
        }


        #endregion

        #region GenericFunction Virtual Implementation

        #endregion
    }
}
