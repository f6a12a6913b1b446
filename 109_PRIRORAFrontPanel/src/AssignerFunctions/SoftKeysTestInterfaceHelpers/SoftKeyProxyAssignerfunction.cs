using System;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerFunctions.SoftKeysTestInterfaceHelpers
{
    /// <summary>
    /// This class exists to test the Soft key Assignment Manager.
    /// It provides an ability to assign a function that can be swapped-in on the fly. 
    /// The intention is to mimick behaviour of the ethernet control surfaces.
    /// </summary>
    class SoftKeyProxyAssignerfunction : DisableableAssignerFunction
    {
        private readonly SoftKeyGroupId m_groupId;
        private readonly int m_index;
        private readonly AutoEventAssignerControl tempAssignerControl;
        private FunctionId m_actualFunction;

        public SoftKeyProxyAssignerfunction(FunctionId functionId, SoftKeyGroupId group)
            : base(functionId, PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid)
        {
            AddLegends(s_legends);
            m_groupId = group;
            // The button configuration index is captured once. It is converted to a soft key index
            // on every input.
            m_index = this.Index;
            // The temp control is named from the group id plus "_tempControl" and sits in the
            // front-panel temp regularity at this function's index.
            tempAssignerControl = new AutoEventAssignerControl(m_groupId + "_tempControl", AssignerRegularity.PerAutomatic, 0, m_index);
        }

        private static readonly string[] s_legends = new string[] { "Psky", "Push Soft Key" };

        /// <summary>
        /// Each input is forwarded to the function mapped to the soft key at the moment of the
        /// press, not the mapping at construction.
        /// </summary>
        protected override void Input(ValueEventArgs value)
        {
            // First convert from ButtonConfiguation index to a SoftKey index.
            Int32 softKeyIndex = SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(m_groupId, m_index);
            // Then get the function mapped to that softkey at this moment in time.
            FunctionId mappedFunctionId = SoftKeyFunctionGroupManager
                .TheInstance.GetFunctionInfo(m_groupId, softKeyIndex).GetFunctionId();
            // The temp control is reassigned only when the mapping has changed, so repeated
            // presses on an unchanged key skip AssignByName.
            if (!mappedFunctionId.Equals(m_actualFunction))
            {
                m_actualFunction = mappedFunctionId;
                AssignTempControlToActualFunction(m_actualFunction);
            }
            //The above call to assign should change the assignment of the tempControl.
            //Then we can just send on via the assigner.

            tempAssignerControl.Send(value);
        }

        private void AssignTempControlToActualFunction(FunctionId theFunctionId)
        {
            string functionName = theFunctionId.Name; 
            AssignerRegularity functionRegularity = theFunctionId.Regularity;
            int iFunctionRegular = theFunctionId.Regular;
            int iFunctionIndex = theFunctionId.Index;

            // Binds the temp control to the target by name, regularity, regular and index, so a
            // later Send reaches that function.
            Assigner.TheAssigner.AssignByName(tempAssignerControl, functionName, functionRegularity, iFunctionRegular, iFunctionIndex, AssignerFunctionLocation.Here);
        }
    }
}
