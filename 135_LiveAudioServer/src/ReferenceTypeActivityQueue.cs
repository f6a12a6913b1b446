/*
 * Holds static lookup data for redirecting active input-source parameters. Each active parameter
 * ID maps to an array of two target entries, and each entry pairs a target parameter ID with a
 * name prefix. Each listed Families value maps to an index. BuildAssistant turns a family-change
 * event into that index, using the family value carried in the event arguments.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using LiveAudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// Assigner function mappings for <see cref="InputSourceControl"/>.
    /// </summary>
    internal sealed partial class ReferenceTypeActivityQueue
    {
        /// <summary>
        /// Immutable pair of a target parameter ID and a prefix string; the single-argument
        /// constructor leaves the prefix empty.
        /// </summary>
        private class ClientDictionaryActivityQueue
        {
            private readonly InputSourceControlParameterId parameterId;
            private readonly string prefix;

            internal ClientDictionaryActivityQueue(InputSourceControlParameterId parameterId) : this(parameterId, string.Empty)
            {
            }

            internal ClientDictionaryActivityQueue(InputSourceControlParameterId parameterId, string prefix)
            {
                this.parameterId = parameterId;
                this.prefix = prefix;
            }

            internal InputSourceControlParameterId ParameterId => parameterId;
            internal string Prefix => prefix;
        }

        /// <summary>
        /// D maps to 0 and A maps to 1, which covers the same positions as each two-element array
        /// in redirections.
        /// </summary>
        private static readonly Dictionary<Families, int> familyIndices = new Dictionary<Families, int>()
        {
            {Families.D, 0},
            {Families.A, 1},
        };

        /// <summary>
        /// Keyed by the active parameter. For example, ActivePad lists Pad first and NetIoPad
        /// second. ActiveLivePressHoldHighGainSensitivity reuses HighSensitivity with the
        /// "PressHold." prefix in its first entry only.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, ClientDictionaryActivityQueue[]> redirections = new Dictionary<InputSourceControlParameterId, ClientDictionaryActivityQueue[]>()
        {
            {InputSourceControlParameterId.ActiveGain, new[] {new ClientDictionaryActivityQueue(InputSourceControlParameterId.Gain), new ClientDictionaryActivityQueue(InputSourceControlParameterId.ActiveNetIoGain)}},
            {InputSourceControlParameterId.ActivePad, new[] {new ClientDictionaryActivityQueue(InputSourceControlParameterId.Pad), new ClientDictionaryActivityQueue(InputSourceControlParameterId.NetIoPad)}},
            {InputSourceControlParameterId.ActiveHighGainSensitivity, new[] {new ClientDictionaryActivityQueue(InputSourceControlParameterId.HighSensitivity), new ClientDictionaryActivityQueue(InputSourceControlParameterId.NetIoAnalogueMicInputMode)}},
            {InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking, new[] {new ClientDictionaryActivityQueue(InputSourceControlParameterId.HpfIn), new ClientDictionaryActivityQueue(InputSourceControlParameterId.LimiterIn)}},
            {InputSourceControlParameterId.ActiveLivePressHoldHighGainSensitivity, new[] {new ClientDictionaryActivityQueue(InputSourceControlParameterId.HighSensitivity, "PressHold."), new ClientDictionaryActivityQueue(InputSourceControlParameterId.NetIoAnalogueMicInputMode)}},
        };

        /// <summary>
        /// Looks up the index registered for the family in the event arguments; only D and A have
        /// entries in the map.
        /// </summary>
        private static int BuildAssistant(EnumValueEventArgs<Families> args)
        {
            return DictionaryHelperFunctions.TryGetValueOrDefault(familyIndices, args.EnumValue);
        }
    }
}
