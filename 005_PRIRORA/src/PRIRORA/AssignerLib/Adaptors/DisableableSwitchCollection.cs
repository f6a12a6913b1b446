using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Enables only the first N wrapped switches in the order given; the rest are disabled.
    /// </summary>
    public class DisableableSwitchCollection
    {
        #region Private Fields

        readonly DisableableSwitch[] m_disableableSwitch;

        #endregion

        /// <summary>
        /// Constructs a <see cref="DisableableSwitchCollection"/>
        /// </summary>
        /// <param name="switchFunctionIds">The <see cref="FunctionId"/>s of the LED switch functions that are to be treated as being part of a collection</param>
        /// <param name="numEnabledCtrl">An optional control being provided to change the state of the collection (by supplying an integer number of LED switch functions to enable in the collection).  If null, an automatic control is created (see <see cref="AutoEventAssignerControl"/>)</param>
        /// <param name="numEnabledFnId">An optional function providing a state to the collection object. If specified as null, the control won't be assigned to an external function</param>
        /// <param name="wrappedSwitchFnNameSuffix">The Suffix for the LED switch functions that are to be wrapped to be part of a collection</param>
        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        public DisableableSwitchCollection(IEnumerable<FunctionId> switchFunctionIds, EventAssignerControl numEnabledCtrl = null, FunctionId numEnabledFnId = null, String wrappedSwitchFnNameSuffix = ".Disableable")
        {
            // Create disableable switched functions
            m_disableableSwitch = CreateDisableableSwitches(switchFunctionIds, wrappedSwitchFnNameSuffix);

            // Every switch starts disabled until a count arrives.
            SetNumberEnabled(0);

            if (numEnabledCtrl == null)
            {
                // With no control or function supplied, the count comes from an automatic control.
                numEnabledCtrl = new AutoEventAssignerControl("Automatic",
                    AssignerRegularity.PerConsole, 0, 0);
            }
            numEnabledCtrl.DisplayChanged += OnNumberEnabledChanged;
            // Without a function id, the control only changes the count if something else drives
            // it.
            if ( numEnabledFnId != null )
                Assigner.TheAssigner.AssignById(numEnabledCtrl, numEnabledFnId);
        }

        private DisableableSwitch[] CreateDisableableSwitches(IEnumerable<FunctionId> switchFunctionIds, String wrappedSwitchFnNameSuffix)
        {
            return switchFunctionIds.Select(id => new DisableableSwitch(id, id.Name + wrappedSwitchFnNameSuffix)).ToArray();
        }

        void OnNumberEnabledChanged(Object sender, ValueEventArgs e)
        {
            // Non-integer values are ignored and leave the current count unchanged.
            var id = e as IntValueEventArgs;
            if (id != null)
            {
                SetNumberEnabled(id.IntValue);
            }
        }

        /// <summary>
        /// A length of zero or less disables everything, and a length at or above the switch count
        /// enables everything; for example, with 5 switches a length of 3 enables indices 0 to 2.
        /// </summary>
        void SetNumberEnabled(Int32 length)
        {
            for (Int32 i = 0; i < m_disableableSwitch.Length; ++i)
            {
                m_disableableSwitch[i].SetAdaptorFunctionDisable(i >= length);
            }
        }
    }
}
