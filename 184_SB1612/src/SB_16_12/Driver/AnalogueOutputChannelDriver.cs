/*
 * Presents one analogue output channel of a slot as an audio output channel with default and user
 * name parameters under its own parameter-name prefix. The static factory builds one driver for
 * each id in a consecutive range. Snapshot calls made through the non-generic interface are passed
 * on to the generic interface keyed by AnalogueOutputParameterId, which reads the enumerated
 * parameter collection.
 */
using System;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    internal sealed partial class AnalogueOutputChannelDriver : 
        AudioOutputChannel,
        ISnapshottable<AnalogueOutputParameterId>,
        PRIRORA.IODevice.Snapshotting.ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters m_reliableRenraTroDeviceParametersBuilder;
        private EnumeratedParametersCollection<AnalogueOutputParameterId> m_parametersCollection;
        private StringDeviceParameter m_defaultName;
        private StringDeviceParameter m_name;

        /// <summary>
        /// A single static trace source, shared by every output channel instance.
        /// </summary>
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SB_16_12.Driver.AnalogueOutputChannelDriver");

        #region Object Construction

        /// <summary>
        /// Builds drivers for ids firstId through firstId + count - 1, so firstId 0 and count 2
        /// give channels 0 and 1, and count 0 gives an empty array.
        /// </summary>
        public static AnalogueOutputChannelDriver[] Create(
            PRIRORA.SolraLor.Domains.Slot slot,
            ushort firstId,
            ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            AnalogueOutputChannelDriver[] returnValue = Enumerable.Range(firstId, count)
                .Select(id => new AnalogueOutputChannelDriver(slot, id)).ToArray();
            // Checks that one driver exists per requested id and that none is null.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, i => i != null), "returnValue.All(!null)");
            return returnValue;
        }

        #endregion

        /// <summary>
        /// Keeps output parameter names apart from the input channel prefixes.
        /// </summary>
        protected override string ParameterNamePrefix
        {
            get { return "SB_16_12.AnalogueOutput."; }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return m_reliableRenraTroDeviceParametersBuilder;
        }

        #region IODevice.Snapshotting.ISnapshottable<AnalogueOutputParameterId> Members

        EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters
        {
            get { return m_parametersCollection; }
        }

        #endregion

        #region IODevice.Snapshotting.ISnapshottable Members

        System.Collections.Generic.Dictionary<object, object> PRIRORA.IODevice.Snapshotting.ISnapshottable.TakeSnapshot()
        {
            // Passes the call to the generic interface this class implements, so there is one
            // snapshot implementation.
            return (this as ISnapshottable<AnalogueOutputParameterId>).TakeSnapshot();
        }

        bool PRIRORA.IODevice.Snapshotting.ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return (this as ISnapshottable<AnalogueOutputParameterId>).ApplySnapshot(snapshot);
        }

        #endregion

        public override StringDeviceParameter DefaultNameParameter
        {
            get { return m_defaultName; }
        }

        public override StringDeviceParameter NameParameter
        {
            get { return m_name; }
        }

        public override SeverityTraceSource Trace
        {
            get { return s_trace; }
        }
    }
}
