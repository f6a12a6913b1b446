using System;
using System.Collections.Generic;
using System.Diagnostics;

using Assigner = PRIRORA.AssignerLib.AssignerFunction;

using PRIRORA.AudioServer.EffectsRackLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// An assigner function for effects rack type/format/etc of a single slot.
    /// </summary>
    internal class CommandResolver : Assigner
    {
        #region fields

        /// <summary>
        /// The slot this assigner is for
        /// </summary>
        private readonly EffectsRackSlot messageList;

        #endregion fields

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandResolver(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, EffectsRackSlot activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsEffectsRackSlotContent, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsMilliseconds, LedColourType.NotSet, true)
        {
            // The slot is fixed for the life of this assigner; every input and every display
            // update goes to this one slot.
            messageList = activeNames;
        }

        #region private functions
        
        /// <summary>
        /// Called when we're about to pass assigner values to the displays.
        /// </summary>
        private void DeployAssistant()
        {
        }

        #endregion private functions

        #region overrides

        /// <summary>
        /// Handler called when the assigner receives a new value.
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            // Downcast to type
            SetEffectsRackSlotValueEventArgs d = e as SetEffectsRackSlotValueEventArgs;
            // Only slot-content arguments can set a slot, so any other argument type is traced as
            // an error and dropped without changing the slot.
            if (d == null)
            {
                TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0, "EffectsRackSlotAssignerFunction.Input() called, but ValueEventArgs is wrong type");
                return;
            }

            // A failed set is traced only at verbose level and leaves the slot as it was, so the
            // displays keep showing the slot's current content.
            if (!messageList.DisconnectGroup(d.EffectsRackType, d.NumSlaves, d.NumLegsPerSlave, d.FormatId))
            {
                TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Verbose, 0, "EffectsRackSlotAssignerFunction.Input failed to set slot {0}", messageList);
            }
        }

        /// <summary>
        /// Sends the current content of the slot to the displays.
        /// </summary>
        public void DisposeConfig()
        {
            EffectsRackType effectsRackType;
            int numSlaves;
            int numLegsPerSlave;
            // The type and leg count go to the displays, and the number of slaves scales the DSP
            // usage below.
            messageList.DetachVector(out effectsRackType, out numSlaves, out numLegsPerSlave);

            AssignerRegularity masterAssignerType;
            int masterAssignerIndex;
            AssignerRegularity slaveAssignerType;
            List<int> slaveAssignerIndices;
            messageList.JoinConnection(out masterAssignerType, out masterAssignerIndex, out slaveAssignerType, out slaveAssignerIndices);

            //The format label is requested from the slot, else nothing would be sent to the displays.
            string formatId = messageList.FormatLabel;

            string[] componentFullLabels = messageList.ComponentFullLabels;

            int menuOptionLoaded = messageList.ResolveMenuItem();
            // DSP usage is counted only when the slot's DSP is allocated; otherwise zero is
            // reported. Example: a per-block usage of 2.5 with 3 slaves gives 7.5 before
            // CheckComponent.
            double dspUsage = MemoryToken.CheckComponent(messageList.LoadMenuItem ? MemoryToken.AddCommand(effectsRackType) * numSlaves : 0);
            // Master and slave assigner details are sent with the content so the displays can show
            // which blocks the slot occupies.
            SendToDisplays(new EffectsRackSlotContentValueEventArgs(effectsRackType, numLegsPerSlave, menuOptionLoaded, masterAssignerType, masterAssignerIndex, slaveAssignerType, slaveAssignerIndices, dspUsage, formatId, componentFullLabels));
        }        

        #endregion overrides
    }
}
