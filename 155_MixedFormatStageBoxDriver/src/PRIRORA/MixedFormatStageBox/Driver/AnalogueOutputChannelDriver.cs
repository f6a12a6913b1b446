/*
 * Builds and represents the analogue output channel drivers. The static method creates one driver
 * for each index from 1 to count through a factory that holds the slot, and checks the result with
 * assertions. Each driver passes its slot and index to the base output channel with the Output
 * style and does nothing more in its constructor. It has no ownership enforcer, no Dispose
 * override and no ownership domain override. The Name and Label lookups assert that the parameter
 * was found.
 */
using System;
using System.Linq;

using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
                "MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");


        /// <summary>
        ///     Creates all of the AnalogueOutputChannelDrivers.
        /// </summary>
        public static AnalogueOutputChannelDriver[] AnalogueOutputChannelDrivers(Slot slot, ushort count)
        {
            AnalogueOutputChannelDriverFactory f = new AnalogueOutputChannelDriverFactory();
            f.slot = slot;
            // The slot is asserted right after it is assigned, before any driver is built from it.
            PriroraAssert.Assert(f.slot != null, "slot != null");

            // Numbering always starts at 1 here, and count 0 yields an empty array.
            var returnValue =
                Enumerable.Range(1, count)
                          .Select(f.Build)
                          .ToArray();

            // Range yields exactly count indices, so this check holds as long as Build returns one
            // driver for each index.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");

            return returnValue;
        }

        private AnalogueOutputChannelDriver(Slot slot, Int32 index)
        : base(new AudioChannelDomainsBuilder(slot, index, 1, NetworkTypes.RoutingAssignerArgs.IoStyle.Output))
        {
        }


        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter result =
                    this.GetDeviceParameter<StringDeviceParameter>(
                        AnalogueOutputParameterId.Name);
                // Asserts that the Name lookup found a parameter before returning it.
                PriroraAssert.Assert(result != null);
                return result;
            }
        }


        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter result =
                    this.GetDeviceParameter<StringDeviceParameter>(
                        AnalogueOutputParameterId.Label);
                // Asserts that the Label lookup found a parameter before returning it.
                PriroraAssert.Assert(result != null);
                return result;
            }
        }


        #region AudioChannelDriver overloads

        public override SeverityTraceSource Trace => AnalogueOutputChannelDriver.trace;

        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueOutput.";

        #endregion



        #region Nested type: AnalogueOutputChannelDriverFactory

        private sealed class AnalogueOutputChannelDriverFactory
        {
            public Slot slot;

            internal AnalogueOutputChannelDriver Build(Int32 index)
            {
                // Each call makes one driver for the given index on the slot stored in the
                // factory.
                return new AnalogueOutputChannelDriver(this.slot, index);
            }
        }

        #endregion
    }
}
