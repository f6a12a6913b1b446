/*
 * Drives one analogue output channel that exposes only a name parameter. The factory numbers
 * channels from 1. Each constructor appends the default name to an id-keyed collection, then takes
 * the parameter builder from that collection and decorates the name. Snapshots read and restore
 * through the same collection. Unlike the input drivers here, it holds no ownership enforcer or
 * state flags and does not override Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Provides a channel driver for an analogue output channel
    /// </summary>
    /// <remarks>
    /// Should not be constructed anywhere else except within the device driver family creation path(s)
    /// i.e. from within the arity creation within this same driver family
    /// </remarks>
    internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel, ISnapshottable<
                                                            AnalogueOutputParameterId>
    {
        #region data

        /// <summary>
        /// Taken from the collection after the name is appended and returned unchanged by
        /// GetRenraTroDeviceParametersBuilder.
        /// </summary>
        private readonly IBuildsRenraTroDeviceParameters parameterBuilder;
        /// <summary>
        /// The only parameter held is the default name, keyed by AnalogueOutputParameterId.
        /// </summary>
        private readonly EnumeratedParametersCollection<AnalogueOutputParameterId> parameters;

        private readonly StringDeviceParameter defaultNameParameter;
        private readonly StringDeviceParameter nameParameter;

        /// <summary>
        /// Static, so every output driver shares one trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");

        #endregion  // data

        #region construct

        private AnalogueOutputChannelDriver(Slot slot, int number) : base(
            new AudioChannelDomainsBuilder(slot, number, 1,
                                           PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.TrueOutput))
        {
            // Name accepts 1 to 35 characters; DSP id 0 and channel 1 give "QA_IODev 1
            // Dev_Analogue Output 1".
            defaultNameParameter = new StringDeviceParameter
                (RenraTroParameterNameAllocator.CreateCurrentParameterNameFor
                     (slot, TempestDanteIoDevice.TempestDanteIoDeviceParameterName.Name, number,
                      TrueTextDirection), 1, 35,
                 string.Format("QA_IODev {0} Dev_Analogue Output {1}", slot.Dsp.Id + 1,
                               number));

            // A new collection per driver, given this type, the slot and the channel number.
            parameters = new EnumeratedParametersCollection<AnalogueOutputParameterId>(GetType(), slot, number);
            parameters.CreateThenAppendFromIoEnum(AnalogueOutputParameterId.NETWORKNAME, defaultNameParameter);
            #region parameter setup

            // Taken after the single append, so the builder holds the name parameter.
            parameterBuilder = parameters.TakeBuilderFromParameters();

            // Produced once from the default name parameter and exposed through NameParameter.
            nameParameter = defaultNameParameter.DecorateWith();

            #endregion  // parameter setup
        }

        #endregion  // construct

        #region operationpublic

        /// <summary>
        /// Always numbers channels from 1, with no start argument. Count 3 gives channels 1, 2 and
        /// 3, and count 0 gives an empty array.
        /// </summary>
        public static AnalogueOutputChannelDriver[] OpenAnalogueOutp
            (Slot slot, ushort count)
        {
            // Checks the slot before any driver is built from it.
            PriroraAssert.Assert(slot != null, "slot != null");
            AnalogueOutputChannelDriver[] result =
                Enumerable.Range(1, count).Select(i => new AnalogueOutputChannelDriver(slot, i)).ToArray();

            // After building, the asserts check that the array holds exactly count drivers and
            // that none of them is null.
            PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(result, c => c != null),
                                               "PriroraAssert.ForAll(returnValue, c => c != null)");
            return result;
        }

        #endregion  // operationpublic

        #region queryprotected

        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueOutput.";

        #endregion  // queryprotected

        #region queryinterface

        #region from IDevSubobject

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return parameterBuilder;
        }

        #endregion  // from IDevSubobject

        #region from ISnapshottable

        EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<
            AnalogueOutputParameterId>.SnapshotParameters => parameters;

        /// <summary>
        /// Casts to the generic interface so the shared extension reads the parameters through
        /// SnapshotParameters.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot(
                (ISnapshottable<AnalogueOutputParameterId>) this);
        }

        /// <summary>
        /// Restores through the same collection that TakeSnapshot reads and returns the extension's
        /// result.
        /// </summary>
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot(
                (ISnapshottable<AnalogueOutputParameterId>) this, snapshot);
        }

        #endregion  // from ISnapshottable

        public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;

        public override StringDeviceParameter NameParameter => nameParameter;

        #endregion  // queryinterface

        #region queryprivate

        /// <summary>
        /// Exposes the shared static trace source for this driver type.
        /// </summary>
        public override SeverityTraceSource Trace => trace;

        #endregion  // queryprivate
    }
}
