/*
 * Builds one multi-set assigner function per entry in a fixed table, where each entry pairs an
 * Active* input-source control parameter with the two parameters it drives. RebuildPath takes a
 * callback that turns a parameter id and a name prefix into a FunctionId. It resolves each key
 * with an empty prefix and each target with the prefix stored in its ClientSetInfo. Every function
 * gets GetFamilyIndex as its selector, which maps a Families value through familyIndices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal sealed class MenuItemDictionarySymbolSite
    {
        #region Static Fields and Constants

        /// <summary>
        /// Serial maps to 0 and Network to 1; no other family has an entry.
        /// </summary>
        private static readonly Dictionary<Families, int> familyIndices = new Dictionary<Families,int>()
        {
            { Families.Serial, 0 },
            { Families.Network, 1 }
        };

        /// <summary>
        /// Each key is the controlling parameter and its array lists the targets in order. The last
        /// entry reuses HighSensitivity with the prefix "PressHold.", so that target resolves under
        /// a different name from the plain HighSensitivity target of ActiveHighGainSensitivity.
        /// </summary>
        private static readonly Dictionary<LiveAudioServer.IO.InputSourceControlParameterId, ClientSetInfo[]> clientSets = new Dictionary<LiveAudioServer.IO.InputSourceControlParameterId, ClientSetInfo[]>()
        {
            {
                LiveAudioServer.IO.InputSourceControlParameterId.ActiveGain,
                new[]
                {
                    new ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId.Gain),
                    new ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId.ActiveNetIoGain)
                }
            },
            {
                LiveAudioServer.IO.InputSourceControlParameterId.ActivePad,
                new[]
                {
                    new ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId.Pad),
                    new ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId.NetIoPad)
                }
            },
            {
                LiveAudioServer.IO.InputSourceControlParameterId.ActiveHighGainSensitivity,
                new[]
                {
                    new ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId.HighSensitivity),
                    new ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId.NetIoAnalogueMicInputMode)
                }
            },
            {
                LiveAudioServer.IO.InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking,
                new[]
                {
                    new ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId.HpfIn),
                    new ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId.LimiterIn)
                }
            },
            {
                LiveAudioServer.IO.InputSourceControlParameterId.ActiveLivePressHoldHighGainSensitivity,
                new[]
                {
                    new ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId.HighSensitivity, "PressHold."),
                    new ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId.NetIoAnalogueMicInputMode)
                }
            }
        };

        #endregion

        #region Private Methods

        /// <summary>
        /// A family missing from familyIndices falls back to what TryGetValueOrDefault gives for a
        /// missing key, instead of throwing. For example, Families.Network gives 1.
        /// </summary>
        private static int GetFamilyIndex(EnumValueEventArgs<Families> familyValue)
        {
            return DictionaryHelperFunctions.TryGetValueOrDefault(MenuItemDictionarySymbolSite.familyIndices, familyValue.EnumValue);
        }

        #endregion


        #region Sequences

        /// <summary>
        /// The result is a deferred query, so the callback runs once per key and once per target
        /// each time the sequence is enumerated. It has to be enumerated while the callback's owner
        /// is usable, as BuildParameterControllers does by calling ToArray inside its using block.
        /// </summary>
        public static IEnumerable<AssignerFunction> RebuildPath(Func<LiveAudioServer.IO.InputSourceControlParameterId, string, FunctionId> activeSession)
        {
            // For ActiveGain this calls the callback with (ActiveGain, empty), then (Gain, empty)
            // and (ActiveNetIoGain, empty). It builds the function from the first id and a
            // two-element array of the others.
            return from parameterId in clientSets
                   let functionId = activeSession(parameterId.Key, String.Empty)
                   let assignerFunctionIds = (from clientSetInfo in parameterId.Value
                                              select activeSession(clientSetInfo.ParameterId, clientSetInfo.Prefix)).ToArray()
                   select new MultiSetControlAssignerFunction(functionId, GetFamilyIndex, 1, assignerFunctionIds);
        }

        #endregion

        #region Client Set Info (Nested Types)

        /// <summary>
        /// An immutable pair: the target parameter id and the prefix passed to the FunctionId
        /// callback with it.
        /// </summary>
        private class ClientSetInfo
        {
            #region Instance Fields

            private readonly LiveAudioServer.IO.InputSourceControlParameterId parameterId;
            private readonly string prefix;

            #endregion

            #region Constructors

            /// <summary>
            /// A target with no prefix stores String.Empty rather than null.
            /// </summary>
            internal ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId parameterId)
                : this(parameterId, String.Empty)
            {
            }

            internal ClientSetInfo(LiveAudioServer.IO.InputSourceControlParameterId parameterId, string prefix)
            {
                this.parameterId = parameterId;
                this.prefix = prefix;
            }

            #endregion

            #region Instance Properties

            internal LiveAudioServer.IO.InputSourceControlParameterId ParameterId
            {
                get
                {
                    return parameterId;
                }
            }

            internal string Prefix
            {
                get
                {
                    return prefix;
                }
            }

            #endregion
        }

        #endregion
    }
}
