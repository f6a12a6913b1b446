/*
 * Defines a bool switch that starts off and is not saved with the showfile. Whenever its state
 * changes, it calls the shared controller's EnableProcess. It differs from the other VectorType
 * switches only in its "Cal" legends and the controller method it calls. Any change in behaviour
 * therefore belongs in the controller's EnableProcess, not here.
 */
#region Using Directives

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Path = PRIRORA.AudioServer.PathLib.Path;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.AudioUtilsLib.RoutingChangeReasons;
using PRIRORA.AudioServer.Common;
using IoViews = PRIRORA.GenericFunctionLib.IoViews;
using InputLegNumber = PRIRORA.AudioServer.Common.ProcessingBlockLib.InputLegNumber;
using LiveMonitoringInterface = PRIRORA.AudioServer.Common.ProcessingBlockLib.LiveMonitoringInterface;
using RootMonitoringInterface = PRIRORA.AudioServer.Common.ProcessingBlockLib.RootMonitoringInterface;
using CompressorAndLevelerState = PRIRORA.AudioServer.Common.ProcessingBlockLib.CompressorAndLevelerState;
using CalIsoProcessingBlock = PRIRORA.AudioServer.Common.ProcessingBlockLib.CalIsoProcessingBlock;
using ProcessingBlock = PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock;
using MeterableProcessingBlock = PRIRORA.AudioServer.Common.ProcessingBlockLib.MeterableProcessingBlock;
using PRIRORA.AudioServer.Physical.TrackingGroups.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.AudioEngine.DspData.Routing;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Switch whose changes are handled by the controller's EnableProcess.
    /// </summary>
    internal class WindowHelper : BoolGenericFunction
    {
        #region Base Class Overrides

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public WindowHelper(
            string id,
            AssignerRegularity regularity,
            int firstIndex, int secondIndex,
            VectorType controller) :
            base(
            defaultValue,
                false)
        {
            // Stored for UpdateHardware and not used anywhere else in the class.
            this.controller = controller;

            // NoGenericStorage means the switch is not written to or restored from the showfile,
            // so after a load it starts at defaultValue, which is off. The switch assigner
            // presents it under the "Cal" and "Cal Enable" legends.
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    id,
                    regularity,
                    firstIndex,
                    secondIndex,
                    legends,
                    this),
                new NoGenericStorage(this),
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
        private static readonly string[] legends = { "Cal", "Cal Enable" };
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
            // The call passes no value, so the controller handles both switching on and switching
            // off through this one entry point.
            controller.EnableProcess();
        }
        #endregion
    }

}
