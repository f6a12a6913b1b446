/*
 * Event data carrying one tempo-delay number, set once in the constructor and read-only
 * afterwards; ConfigQueue raises it through rootCaption from SplitGroup while its enable switch is
 * on.
 */
namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    using System;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Enums;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.AssignerLib;
    using TraceEventType = System.Diagnostics.TraceEventType;

    public class TempoDelayEventArgs : System.EventArgs
    {
        private double tempoDelay;

        public TempoDelayEventArgs(double tempoDelay)
        {
            this.TempoDelay = tempoDelay;
        }

        public double TempoDelay
        {
            get
            {
                return tempoDelay;
            }

            private set
            {
                tempoDelay = value;
            }
        }
    }
}
