/*
 * Sets up DAW meter output: it registers a read-only per-console meter source IP setting that
 * defaults to loopback, then creates one UDP sender and a meter collator that sends through it.
 */
namespace AudioServer
{
    using System.Net;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    internal class CommandStream
    {
        private readonly DeploymentResolver udpSender;
        private readonly OutlineSerializer reasonCount;

        public CommandStream(int numMeterSlots)
        {
            new ReadonlyStringAssignerFunction("DawMeterSourceIpAddress", AssignerRegularity.PerConsole, 0, 0, IPAddress.Loopback.ToString(), new string[] { "DAW Meter IP Addr" });
            this.udpSender = new DeploymentResolver();
            // Sending starts here, because the collator starts its thread when it is constructed.
            this.reasonCount = new OutlineSerializer(numMeterSlots, this.udpSender);
        }

        public OutlineSerializer DawMeterDataCollator
        {
            get { return this.reasonCount; }
        }
    }
}
