/*
 * Defines a bool switch that starts off, is not saved in the showfile and reports each change to a
 * shared controller through FormatDirectory. Its constructor also creates an InvertSwitch tied to
 * this function's assigner, using the "A1" legends where this switch uses "A2". The controller
 * does the actual work.
 */
#region Using Directives

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.TempestDante;
using TempestDante.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.Diagnostics;
using Project.ModelView;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using GenericFunction = PRIRORA.GenericFunctionLib.GenericFunction;
#endregion

namespace AudioServer
{
    /// <summary>
    /// Switch with a paired inverted switch; each change triggers the controller's FormatDirectory.
    /// </summary>
    internal class ContextScope : BoolGenericFunction
    {
        #region Base Class Overrides

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public ContextScope(
            string id,
            AssignerRegularity regularity,
            int firstIndex, int secondIndex,
            VectorType controller) : base(
            defaultValue,
            false)
        {
            // Kept for UpdateHardware; nothing else in the class reads it.
            this.controller = controller;

            // NoGenericStorage means the state is not restored from a showfile and starts each
            // time at defaultValue, which is false.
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

            // Reads GenericAssignerFunction's Id and Name, so it is placed after SetFunctions has
            // been given the assigner. The new switch's name is this assigner's name with
            // ".Invert" appended. The created object is not kept in a field here.
            new InvertSwitch(
                GenericAssignerFunction.Id,
                GenericAssignerFunction.Name + ".Invert",
                invertLegends,
                false);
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
        private static readonly string[] legends = { "A2", "Alt 2", "Alt Mon 2" };
        
        /// <summary>
        /// Assigner variable names for the inverted switch.
        /// </summary>
        private static readonly string[] invertLegends = { "A1", "Alt 1", "Alt Mon 1" };

        #endregion

        #region Private Members

        /// <summary>
        ///  Controller notified when the hardware is updated.
        /// </summary>
        private readonly VectorType controller;

        #endregion

        #region GenericFunction Virtual Implementation

        /// <summary>
        /// Update the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Only the notification is passed on; the controller handles what the switch state
            // means.
            controller.FormatDirectory();
        }

        #endregion
    }
}
