/*
 * Models one receiver output channel for the channel framework, and attaches only a default name
 * and a read-only name as its parameters. Instances come only from BuildRange, because the
 * constructor is private, and each one keeps the serial connection host it was given and returns
 * it through SerialConnectionHost. BuildParameters stores the two name parameters before calling
 * RefreshDefaultName and then defers to the base class.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;


namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    public class ULXD_AudioOutputChannelDriver : AudioOutputChannel
    {
        private readonly IHostsSerialConnection serialConnectionHost;

        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;

        /// <summary>
        /// Private, so every output channel is created through BuildRange; the domains builder
        /// marks the channel as an output.
        /// </summary>
        private ULXD_AudioOutputChannelDriver(Slot slot, int number, IHostsSerialConnection serialConnectionHost)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, RoutingAssignerArgs.IoStyle.Output))
        {
            this.serialConnectionHost = serialConnectionHost;
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("RenveliaWirelessStagebox.Driver.ULXD_AudioOutputChannelDriver");

        /// <summary>
        /// Numbers the channels consecutively from firstIONumber, so firstIONumber 1 with count 2
        /// gives channels 1 and 2; a count of 0 yields an empty array.
        /// </summary>
        public static ULXD_AudioOutputChannelDriver[] BuildRange(Slot slot, ushort firstIONumber, ushort count, IHostsSerialConnection serialConnectionHost)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            var returnValue = Enumerable.Range(firstIONumber, count).Select(v => new ULXD_AudioOutputChannelDriver(slot, v, serialConnectionHost)).ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");

            return returnValue;
        }
        
        public IHostsSerialConnection SerialConnectionHost { get { return this.serialConnectionHost; } }

        public override void BuildParameters(LocalOwnershipStateDeviceParameter localOwnershipParameter)
        {
            // Only the parameters added to this list are given a propagation policy and attached.
            var parameters = new List<DeviceParameter>();
            
            var defaultNameParameter = new StringDeviceParameter(this.BuildDeviceParameterContext("DefaultName"));
            parameters.Add(defaultNameParameter);

            var nameParameter = new StringDeviceParameter(this.BuildDeviceParameterContext("Name"));
            parameters.Add(nameParameter);

            var batteryStatusParameter = new IntSerialDeviceParameter(this.BuildDeviceParameterContext("BatteryStatus"),
                string.Format("{0} BATT_CHARGE", this.Number));

            var rfPowerParameter = new StringSerialDeviceParameter(this.BuildDeviceParameterContext("RFPower"),
                string.Format("{0} TX_RF_PWR", this.Number));

            nameParameter.UpdateReadOnly(this, true);

            // The two name properties below return these fields, so they stay null until
            // BuildParameters has run.
            this.defaultNameParameter = defaultNameParameter;
            this.nameParameter = nameParameter;

            parameters.ConfigureStatePropagationPolicy();

            this.AttachParameters(parameters.ToArray());
            this.RefreshDefaultName();
            // The base class runs only after this channel's own parameters are attached.
            base.BuildParameters(localOwnershipParameter);
        }

        /// <summary>
        /// The prefix for this channel's parameter names, distinct from the input channel's prefix.
        /// </summary>
        protected override string ParameterNamePrefix { get { return "RenveliaWirelessStagebox.AudioOutput."; } }

        public override SeverityTraceSource Trace { get { return TraceSource; } }

        public override StringDeviceParameter DefaultNameParameter { get { return this.defaultNameParameter; } }
        public override StringDeviceParameter NameParameter { get { return this.nameParameter; } }
    }
}
