/*
 * Models one wireless receiver output channel that has only a name and a default name parameter.
 * BuildRange creates a run of consecutively numbered channels that share one serial connection
 * host. It is the only way to create them, because the constructor is private. BuildParameters
 * creates the two name parameters and stores them for the name overrides. It then attaches them,
 * refreshes the default name and defers to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice.Control;



namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    /// <summary>
    /// IO Driver class representing one audio output channel.
    /// </summary>
    public class AxientAudioOutputChannelDriver : AudioOutputChannel
    {
        static private readonly SeverityTraceSource        trace              = new SeverityTraceSource("RenveliaWirelessStagebox.Driver.AxientAudioOutputChannelDriver");

        private readonly IHostsSerialConnection            serialConnectionHost;
        private StringDeviceParameter                      deviceName;
        private StringDeviceParameter                      name;

        /// <summary>
        /// Private, so channels are created only through BuildRange.
        /// </summary>
        private AxientAudioOutputChannelDriver(Slot slot, int number, IHostsSerialConnection serialConnectionHost)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Output))
        {
            this.serialConnectionHost = serialConnectionHost;
        }

        /// <summary>
        /// Channel numbers run from firstIONumber upward, so first 1 and count 2 give channels 1
        /// and 2; count 0 gives an empty array. The asserts check that the array has count entries
        /// and that none of them is null.
        /// </summary>
        public static AxientAudioOutputChannelDriver[] BuildRange(Slot slot, ushort firstIONumber, ushort count, IHostsSerialConnection serialConnectionHost)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            var returnValue = Enumerable.Range(firstIONumber, count).Select(c => new AxientAudioOutputChannelDriver(slot, c, serialConnectionHost)).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");

            return returnValue;
        }

        public IHostsSerialConnection SerialConnectionHost => serialConnectionHost;

        public override void BuildParameters(LocalOwnershipStateDeviceParameter localOwnershipParameter)
        {
            var parameters = new List<DeviceParameter>();

            var defaultName = new StringDeviceParameter(this.BuildDeviceParameterContext("DefaultName"));
            parameters.Add(defaultName);

            var name = new StringDeviceParameter(this.BuildDeviceParameterContext("Name"));
            parameters.Add(name);
            // Name is read-only here, while DefaultName stays writable so the default name can be
            // refreshed from code.
            name.UpdateReadOnly(this, true);

            deviceName = defaultName;
            // Stored before RefreshDefaultName and the base call run, so the DefaultNameParameter
            // and NameParameter overrides return these parameters from then on.
            this.name = name;

            parameters.ConfigureStatePropagationPolicy();

            // The parameters are attached before RefreshDefaultName, and the base BuildParameters
            // call comes last.
            AttachParameters(parameters.ToArray());

            RefreshDefaultName();

            base.BuildParameters(localOwnershipParameter);
        }

        protected override string ParameterNamePrefix => "RenveliaWirelessStagebox.AudioOutput.";


        public override SeverityTraceSource Trace => trace;

        public override StringDeviceParameter DefaultNameParameter => deviceName;

        public override StringDeviceParameter NameParameter => name;
    }
}
