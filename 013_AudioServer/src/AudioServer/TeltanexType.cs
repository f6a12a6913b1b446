/*
 * A boolean function whose switch assigner uses the ExistingValues names, and whose value is
 * neither stored in the showfile nor grouped. Applying a value calls DisableOutline on the
 * BitmapInfo given at construction. The constructor also builds an InvertSwitch adaptor from the
 * assigner's id, its name with ".Invert" appended, and the AB names.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
/// <summary>
/// Implements the private value for the AB state
/// </summary>
    class TeltanexType : BoolGenericFunction
    {
        #region Member Variables
        /// <summary>
        /// Default false.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private static readonly string[] ExistingValues = new string[] {"A2", "Alt 2", "Alt Mon 2"};
        private static readonly string[] AB = new string[] { "A1", "Alt 1", "Alt Mon 1"};
        /// <summary>
        /// Set once by the constructor and used on every UpdateHardware call.
        /// </summary>
        private readonly BitmapInfo _curCommand;

        #endregion

        #region Constructor

        public TeltanexType(string token, AssignerRegularity assignerRegulary, int assignerOffset, int customOrder,
            BitmapInfo curCommand)
            : base(DefaultValue, false)
        {
            _curCommand = curCommand;

            SetFunctions(
                new SwitchGenericAssignerFunction(token, assignerRegulary, assignerOffset, customOrder,
                    ExistingValues, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));

            new PRIRORA.AssignerLib.Adaptors.InvertSwitch(GenericAssignerFunction.Id, $"{GenericAssignerFunction.Name}.Invert", AB, false);
        }

        #endregion

        #region Overrides

        protected override void UpdateHardware()
        {
            _curCommand.DisableOutline();
        }

        #endregion
    }
}
