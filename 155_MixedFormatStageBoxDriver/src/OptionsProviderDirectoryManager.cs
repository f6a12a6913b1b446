/*
 * Defines an analogue output channel driver whose channels are numbered one after another on a
 * slot, each built from an AudioChannelDomainsBuilder with IoStyle.Output. It has no ownership
 * enforcer, no name refresh and no Dispose override. The static factory checks the slot, makes one
 * driver per number from 1 to count, and asserts the result before returning it. The name and
 * label getters assert that their parameter was found.
 */
using System;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Monitoring.Tracing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using static System.Linq.Enumerable;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    ///     A concrete implementation of <see cref="AudioOutputChannel{TParameter}" />.
    /// </summary>
    internal sealed class OptionsProviderDirectoryManager : AudioOutputChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// One static source shared by every analogue output channel.
        /// </summary>
        [NotNull] private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// All setup happens in the base constructor from the domains builder, so the body is
        /// empty.
        /// </summary>
        private OptionsProviderDirectoryManager(Slot slot, int number)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Output))
        {
        }

        /// <summary>
        ///     Creates the channel drivers for the given slot.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="count">The number of channels.</param>
        [NotNull]
        [PublicAPI]
        public static OptionsProviderDirectoryManager[] SortToolboxAndReplaceDomain(Slot slot, ushort count)
        {
            // Checked before any driver is built with this slot.
            PriroraAssert.Assert(slot != null, "slot != null");
            // Numbers always start at 1: count 4 gives drivers 1 to 4. Count 0 gives an empty
            // array, which still passes both checks below.
            var returnValue = Range(1, count).Select(n => new OptionsProviderDirectoryManager(slot, n)).ToArray();
            // Range always yields count items, so this holds whenever every constructor call
            // succeeds.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            // The constructor either returns an object or throws, so no element can be null.
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null),
                "PriroraAssert.ForAll(returnValue, c => c != null)");
            return returnValue;
        }

        /// <summary>Gets the name parameter.</summary>
        /// <value>The name parameter.</value>
        [PublicAPI]
        [NotNull]
        public override StringDeviceParameter NameParameter
        {
            // The lookup runs on every read.
            get
            {
                var naming = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
                // Fails at the getter if the Name parameter is absent.
                PriroraAssert.Assert(naming != null);
                return naming;
            }
        }

        /// <summary>Gets the label parameter.</summary>
        /// <value>The label parameter.</value>
        [PublicAPI]
        [NotNull]
        public override StringDeviceParameter LabelParameter
        {
            // Same pattern as the name getter, for the Label parameter.
            get
            {
                var tag = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                // Fails at the getter if the Label parameter is absent.
                PriroraAssert.Assert(tag != null);
                return tag;
            }
        }

        /// <summary>
        /// Returns the shared static trace source.
        /// </summary>
        [NotNull]
        public override SeverityTraceSource Trace => trace;
    }
}
