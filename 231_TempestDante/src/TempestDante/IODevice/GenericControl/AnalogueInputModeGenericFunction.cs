using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;

namespace TempestDante.IODevice.GenericControl
{
    /// <summary>
    /// This is a host switch, controlling whether the host will publish its SNMPdata.
    /// </summary>
    internal class IsDevicePublishingSnmpFunction :
        BoolGenericFunction
    {
        /// <summary>
        /// These are the menu lookup strings which will always be the same.
        /// </summary>
        static readonly string[] menuPath =
        {
            "SNMP", "I/O SNMP", "Enable Device"
        };

        /// <summary>
        /// The default value, which is off.
        /// </summary>
        static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        /// <summary>
        /// This sets the assigner for this function.
        /// </summary>
        static readonly AssignerRegularity assignerRegularity = AssignerRegularity.PerRemoteIODevice;

        /// <summary>
        /// Constructor.
        /// </summary>
        public IsDevicePublishingSnmpFunction
            (int id) :
            base(defaultValue, false)
        {
            // The assigner, storage and grouping are all created in the constructor, so the switch
            // is registered under the given id as soon as it is constructed.
            base.SetFunctions
            (
                // The assigner manages access to the GF's stateEvent.
                new SwitchGenericAssignerFunction
                (
                    "IsDevicePublishingSnmp", assignerRegularity, id, 0, menuPath, this
                ),
                // We will not transmit our state to a hardware device, as there is no relevant hardware, yet.
                new ConsoleStorageGenericStorage(this),
                // The controller does not group us, as we're a single switch.
                new NoGenericGrouping(this)
            );
        }

        /// <summary>
        /// Sets the GFN's value.
        /// </summary>
        public void SetIsDevicePublishingSnmpValue(bool value)
        {
            // Sets our value only, does not update hardware but should update any registered listeners such as
            // the DeviceController.
            base.SetValue(value ? BoolValueEventArgs.True : BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
        }

        /// <summary>
        /// We override the hardware updater so that it does nothing, as we are not changing the status of physical hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }

    /// <summary>
    /// This wraps the setter that is passed in as an interpreter command, so this class holds no
    /// device state of its own.
    /// </summary>
    internal class SetAllDevicesPublishingSnmpCommand
    {
        const string CommandName = "SetAllDevicesAsPublishingSnmp";
        readonly System.Action<bool> setAll;
        readonly Cmd cmd;

        public SetAllDevicesPublishingSnmpCommand(System.Action<bool> setAll)
        {
            this.setAll = setAll;
            cmd = new Cmd(CommandName, "Command to set the value of all 'IsDevicePublishingSnmp' led switches for Dante devices.",
                Execute, new MandatoryArgument("IsDevicePublishingSnmp", "Bool True/False (t/f) to indicate whether all currently hosted Dante devices should publish SNMP info."));
        }

        public Cmd Cmd => cmd;

        void Execute(UserArgumentValues args)
        {
            // If the argument does not parse as a bool, nothing is changed and nothing is printed.
            if (args.GetBoolValueForArgument("IsDevicePublishingSnmp", out bool value))
            {
                setAll(value);
                // The message is printed only after every switch has been set.
                System.Console.WriteLine(string.Format("{0} command called with argument {1}", CommandName, value));
            }
        }
    }
}
