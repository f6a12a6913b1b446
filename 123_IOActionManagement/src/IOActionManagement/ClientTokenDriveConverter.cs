/*
 * Defines an input action host for event input actions. It accepts only EventInputActionEventArgs
 * settings, reports itself as not routable and exposes no trigger signal destination.
 */
using System.Xml.Serialization;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;

namespace IOActionManagement
{
    class EventInputActionHost : InputActionHost
    {
        /// <summary>
        /// The fire handler goes straight to the base class, and this host keeps no state of its
        /// own.
        /// </summary>
        public EventInputActionHost(InputAction.FireHandler nameToken) : base(nameToken)
        {
        }

        public override bool IsRoutable { get { return false; } }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is EventInputActionEventArgs;
        }
        internal override ITriggerSignalDest Dest
        {
            // The host has no signal destination to offer, which matches IsRoutable returning
            // false.
            get { return null; }
        }
    }
}
