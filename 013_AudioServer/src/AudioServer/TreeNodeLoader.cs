/*
 * Defines a bool switch that starts off, is not kept in the showfile and calls the shared
 * controller's ReduceStream whenever its state changes. Apart from creating its switch assigner
 * with the "Mono" legends, it has no behaviour of its own. The controller does the actual work.
 */
#region Using Directives

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;
using PRIRORA.Diagnostics;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using GenericFunction = PRIRORA.GenericFunctionLib.GenericFunction;
#endregion

namespace AudioServer
{
    /// <summary>
    /// Switch whose changes are handled by the controller's ReduceStream.
    /// </summary>
    internal class TreeNodeLoader : BoolGenericFunction
    {
        #region Base Class Overrides

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public TreeNodeLoader(
            string id,
            AssignerRegularity regularity,
            int firstIndex, int secondIndex,
            VectorType controller) :
            base(defaultValue,
                false)
        {
            // Kept only so that UpdateHardware can notify the controller.
            this.controller = controller;

            // NoGenericStorage means the switch does not persist. After a showfile load it is back
            // at defaultValue, which is off.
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
        private static readonly string[] legends = { "Mono", "Alt Mono" };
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
            // Passes no state; the controller is only told that something changed.
            controller.ReduceStream();
        }

        #endregion
    }
}
