/*
 * Tracks the format chosen through an assigner control and reports over OSC whether that format
 * has exactly two components. Construction derives the parameter id and subscribes to the
 * control's DisplayChanged event. ClonePlugin then assigns the control by name, and each later
 * format change replaces the stored format and raises userDataSet. ReSendCurrentValue turns the
 * two-component test into a value through ActivityFactory.AttachWindow and hands it to the
 * sendValue callback. SendValue forwards outgoing values to the serializer.
 */
namespace AudioServer
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.OSC;
    using PRIRORA.OscControl;
    using PRIRORA.PriroraRugOsc.Core;
    using PRIRORA.UtilsLib;

    internal class DatabaseEditor
        : ISendsAndReceivesOscMessages
    {
        FormatId formatId;
        readonly EventAssignerControl childControl;
        readonly PackageSerializer id;
        readonly Action<DeviceParameterId, object> sendValue;

        public DatabaseEditor(PackageSerializer id, Action<DeviceParameterId, object> sendValue)
        {
            this.id = id;
            this.sendValue = sendValue;
            
            DeviceParameterId = MenuList.EditTextFile(MenuList.SaveAssembly(OscDeviceType.SecondaryOscCheckpoint, id.Regularity));
            
            childControl = new EventAssignerControl("LisaPathFormat", id.Regularity, id.Regular, 0);
            // Subscribed before ClonePlugin performs the assignment, so format values reported
            // after assignment are captured.
            childControl.DisplayChanged += CopyAssembly;
        }

        public event EventHandler userDataSet;

        public DeviceParameterId DeviceParameterId { get; set; }

        public void ClonePlugin()
        {
            PublishDisk();
        }

        void PublishDisk()
        {
            Assigner.TheAssigner.AssignByName(childControl, "Format", id.Regularity, id.Regular, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.NonUpdatingLocation);
        }

        void CopyAssembly(object sender, PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            var formatValueEventArgs = e as PRIRORA.NetworkTypes.FormatIdValueEventArgs;
            // Arguments of any other type are ignored and leave both the stored format and the
            // event untouched.
            if (formatValueEventArgs != null)
            {
                formatId = formatValueEventArgs.FormatIdValue;
                (userDataSet)?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SendValue(DeviceParameterId parameterId, object argument)
        {
            id.ExtractAspect(parameterId, argument);
        }

        public void ReSendCurrentValue()
        {
            sendValue(DeviceParameterId, ActivityFactory.AttachWindow(ProcessRegistry()));
        }

        public void HandleOscMessage(OscMessage arguments)
        {
        }

        bool ProcessRegistry()
        {
            // The field is copied to a local before the null test. With no format received yet the
            // result is false; a NumComponents of 2 gives true, and 1 or 6 gives false.
            var format = formatId;
            if (format == null) return false;

            return format.NumComponents.Equals(2);
        }
    }
}
