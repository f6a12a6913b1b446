/*
 * Hosts event output actions, which are not routable and expose no trigger source. The host
 * accepts only EventOutputActionEventArgs. Applying an action raises the action's
 * ExternalActionFire callback with the action's Uid and drives no hardware output.
 */
using System;
using System.Xml.Serialization;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.OutputActionLib;
using System.Windows;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
    class EventOutputActionHost : OutputActionHost
    {
        public EventOutputActionHost()
        {
        }

        public override bool IsRoutable { get { return false; } }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return actionSettings is EventOutputActionEventArgs;
        }

        internal override ITriggerSelriFen Source
        {
            get { return null; }
        }

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            // Action is cast to ActionBase to read its Uid. When no callback is attached, the call
            // does nothing.
            Action.ExternalActionFire?.Invoke(((ActionBase)Action).Uid);
        }
    }
}
