/*
 * A real-valued function with a knob assigner displayed as gain, saved to showfile monitoring
 * storage and left out of grouping. Applying a value only calls CloneStore on the BitmapInfo given
 * at construction, so that object does all the hardware work.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using static System.Double;

namespace AudioServer
{
    class ProcessTree : RealGenericFunction
    {
        #region Fields 

        /// <summary>
        /// Default value 0.
        /// </summary>
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        private static readonly string[] ExistingValues = new string[] { "AFL", "AFL Input" };
        /// <summary>
        /// Set once in the constructor and used on every UpdateHardware call; the constructor does
        /// not check it for null.
        /// </summary>
        private readonly BitmapInfo _curLineSet;

        #endregion

        #region Construtors

        public ProcessTree(string token, AssignerRegularity assignerRegularity, int assignerOffset, int customOrder,
            BitmapInfo curLineSet)
            : base(DefaultValue, -10000, 10, -85, NaN, false)
        {
            _curLineSet = curLineSet;

            SetFunctions(
                new KnobGenericAssignerFunction(token, assignerRegularity, assignerOffset, customOrder, DisplayAs.DisplayAsGain,
                    ExistingValues, this, inverted: false, ScaleType.Linear, NaN, NaN, 1, DisplayUnits.DisplayUnitsUnknown),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                new NoGenericGrouping(this)
            );
        }

        #endregion

        #region Private Methods
        private void DeployAssistant() {}
        #endregion

        #region Overrides

        protected override void UpdateHardware()
        {
            _curLineSet.CloneStore();
        }


        #endregion
    }
}
