/*
 * Links an owner's OSC label path to an assigner label control in both directions. Name changes
 * from the control are cached in currentName and pushed to the owning DockingPaneDesigner. A
 * single string argument arriving over OSC goes back to the control as a user-edited long name.
 * The constructor creates the control for the owner's regularity and regular, hooks its change
 * event and assigns it by name to PathLabel. Nothing reaches the owner until DeviceParameterId is
 * set. After that, a re-send request repeats the cached name.
 */
namespace AudioServer
{
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.OscControl;
    using PRIRORA.Severity;
    using PRIRORA.PriroraRugOsc.Core;
    using PRIRORA.UtilsLib;

    internal class RegistrySerializer : ISendsAndReceivesOscMessages
    {
        public DeviceParameterId DeviceParameterId
        {
            get => deviceParameterId;
            set => deviceParameterId = value;
        }

        public RegistrySerializer(DockingPaneDesigner owner)
        {
            pathLabel = owner;
            labelControl = new DisplayIfValidEventAssignerControl("OscLabel", owner.Regularity, owner.Regular, 0);
            labelControl.DisplayIfValidChanged += OnDisplayIfValidChanged;

            Assigner.TheAssigner.AssignByName(labelControl, "PathLabel", pathLabel.Regularity, pathLabel.Regular, 0);
        }

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("OscLabelManager");

        private void OnDisplayIfValidChanged(object sender, ValueEventArgs e)
        {
            // Event args of any other type clear the cached name rather than keep the previous
            // one.
            currentName = e is NameDisplayValueEventArgs args ? args.LongName : string.Empty;
            SendCurrentName();
        }

        /// <summary>
        /// Only a message with exactly one argument that is a string is acted on. Zero or several
        /// arguments are traced and ignored, and a single non-string argument is dropped without a
        /// trace.
        /// </summary>
        void ISendsAndReceivesOscMessages.HandleOscMessage(OscMessage message)
        {
            int argumentCount = message.Count;

            if (argumentCount == 0)
            {
                tracer.TraceEvent(TraceEventType.Information, 0, "Received no arguments.");
                return;
            }

            if (argumentCount > 1)
            {
                tracer.TraceEvent(TraceEventType.Information, 0, "Received multiple arguments - cannot determine what to do with them.");
                return;
            }

            if (message[0] is string name)
            {
                labelControl.Send(new LongNameSetValueEventArgs(name, NameEditStatus.User));
            }
        }

        public void SendValue(DeviceParameterId parameterId, object argument)
        {
        }

        void ISendsAndReceivesOscMessages.ReSendCurrentValue()
        {
            SendCurrentName();
        }

        /// <summary>
        /// Until DeviceParameterId is assigned, names are only cached. The next change or re-send
        /// request delivers them.
        /// </summary>
        private void SendCurrentName()
        {
            if (DeviceParameterId == null)
            {
                return;
            }

            pathLabel.UpdateAssembly(DeviceParameterId, currentName);
        }

        private readonly DisplayIfValidEventAssignerControl labelControl;
        private readonly DockingPaneDesigner pathLabel;
        private string currentName;
        private DeviceParameterId deviceParameterId;
    }
}
