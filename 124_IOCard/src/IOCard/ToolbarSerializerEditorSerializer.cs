/*
 * Holds one card DAC channel's gain word in host memory and links it to a requested-gain parameter
 * and an achieved-gain parameter. The gain parameter writes through SetGainInMemory; words read
 * back from memory arrive in ProcessNewWordFromMemory, which updates the achieved gain, lets the
 * gain parameter accept the word and, if it refuses, writes the held word back. The held word is
 * guarded by a lock also handed to the gain parameters through IHostsGainParameters.LockObject.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard.Dac;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Memory word holding the gain of a card DAC channel; the low 14 bits carry the gain value.
    /// </summary>
    internal sealed class ToolbarSerializerEditorSerializer : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
    {
        const ushort MASK_VALUE = 0x3FFF;
        readonly CardDriver dac;

        readonly ushort index;
        readonly bool canWrite;
        readonly object lockObject = new object();
        readonly GainDeviceParameter gainParameter;
        readonly AchievedGainDeviceParameter achievedGainParameter;
        /// <summary>
        /// Last word written, or accepted from memory; when taken from memory it may still carry
        /// bits above the 14-bit gain field.
        /// </summary>
        ushort currentWord;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ToolbarSerializerEditorSerializer(CardDriver dac, ushort index)
            : base(dac.CardHost, GetAddress(dac, index))
        {
            // dac is set first, because OperatingLevel dereferences it and the parameters created
            // below are given this object as their host.
            this.dac = dac;
            this.index = index;

            gainParameter = new GroupContextEditorSerializer(this);
            achievedGainParameter = new AchievedGainDeviceParameter(this,
                ParameterId.AchievedGain.ToString());
            this.canWrite = true;

            ushort wordValue;
            gainParameter.ConvertFormattedValueToNativeValue(gainParameter.FormattedValue, out wordValue);
            // The starting word is the native form of the gain parameter's initial formatted
            // value, set before InitialiseMemory so Value is ready.
            currentWord = wordValue;
            InitialiseMemory();
        }

        static uint GetAddress(CardDriver dac, ushort index)
        {
            // e.g. index 2 gives the driver's address plus 20.
            return dac.AddressInHostMemory + 18U + index;
        }

        /// <summary>
        /// Builds a new dictionary on each call.
        /// </summary>
        public Dictionary<ParameterId, DeviceParameter> Parameters => new Dictionary<ParameterId, DeviceParameter> 
        { 
            { ParameterId.Gain, gainParameter },
            { ParameterId.AchievedGain, achievedGainParameter }
        };

        /// <summary>
        /// Only the requested gain is listed here; the achieved gain is reached through Parameters
        /// or AchievedGainParameter.
        /// </summary>
        public override DeviceParameter[] DeviceParameters => new DeviceParameter[] { gainParameter };

        public override ushort Value { get { lock (lockObject) return currentWord; } }

        object IHostsGainParameters.LockObject => lockObject;

        /// <summary>
        /// Ushort value of the register created by the result of this parameter.
        /// </summary>
        public ushort NativeValue { get { return Value; } }

        public PRIRORA.IODevice.IProvidesOperatingLevel OperatingLevel { get { return dac.CardHost.OperatingLevel; } }

        /// <summary>
        /// Input gain parameter.
        /// </summary>
        public GainDeviceParameter InputGainParameter { get { return gainParameter; } }

        /// <summary>
        /// Achieved gain parameter, reflecting the word read back from memory.
        /// </summary>
        public AchievedGainDeviceParameter AchievedGainParameter { get { return achievedGainParameter; } }

        bool IHostsGainParameters.SetGainInMemory(ushort word)
        {
            // canWrite is always true from the constructor, so the next check decides; a failed
            // check, a missing writer or a failed write each return false.
            if (!canWrite) return true;
            if (!this.CanBeWrittenTo) return false;

            // currentWord is replaced before the write, so it holds the requested word even when
            // the write fails.
            currentWord = word;
            IWritesMemory writer = this.MemoryWriter;
            if (writer == null || !writer.WriteMemory(this.LocalAddress, currentWord)) return false;

            return true;
        }

        bool IHostsGainParameters.ReadGainFromMemory(out ushort word)
        {
            // Returns the raw word, not masked to the gain field.
            return ReadValueFromMemory(out word);
        }

        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            // e.g. 0x4666 becomes 0x0666; the achieved gain always receives the masked word, and
            // does so outside the lock.
            ushort maskedNewWord = (ushort)(newWord & MASK_VALUE);

            achievedGainParameter.ProcessNativeValue(maskedNewWord);

            lock (lockObject)
            {
                // The comparison uses the unmasked word, so a change only in the upper bits is
                // also processed.
                if (currentWord != newWord)
                {
                    // If the gain parameter refuses the value, the held word is written back so
                    // memory returns to it.
                    if (gainParameter.ProcessNativeValue(maskedNewWord)) currentWord = newWord;
                    else if (CanBeWrittenTo)
                    {
                        IWritesMemory writer = MemoryWriter;
                        if (writer != null) writer.WriteMemory(LocalAddress, currentWord);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Both parameters are disposed here; base.Dispose runs in finally even if one
                    // throws.
                    gainParameter.Dispose();
                    achievedGainParameter.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            return $@"{dac}.Dac[{index}]GainWord[@{LocalAddress}][v:{currentWord}]";
        }

        Families IHostsDeviceParameters.Family => Families.Card;
    }
}
