/*
 * Defines a bool switch function built from a switch assigner, showfile storage and no grouping,
 * which starts off and, when its state changes, hands the reaction to a shared controller. The
 * controller does the actual work, so this class only decides which controller method runs and
 * under which legends the switch appears.
 */
#region Using Directives

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;
using PRIRORA.Options;
using PRIRORA.Diagnostics;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.AudioEngineLib;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Switch whose UpdateHardware forwards each change to the controller's ReplaceStore.
    /// </summary>
    internal class ConfigScope : BoolGenericFunction
    {
        #region Base Class Overrides
        #endregion

        #region Internal Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public ConfigScope(
            string id,
            AssignerRegularity regularity,
            int firstIndex, int secondIndex,
            VectorType controller) :
            base(
            defaultValue,
            false)
        {
            // Held so that UpdateHardware can reach the controller later; the class does no other
            // work of its own.
            this.controller = controller;

            // The assigner shows the "AltI" legends, and the value is saved with the showfile, so
            // it comes back when a showfile loads. No grouping is applied.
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
        private static readonly string[] legends = new[] { "AltI", "Alt Inp", "Alt Input" };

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
            // No value is passed along; the controller is only told that a change happened.
            controller.ReplaceStore();
        }


        #endregion
    }
}
