/*
 * Yields one forwarding assigner function per Active* NetIo parameter, each forwarding to a line
 * target and a mic target. All four share the NetIoAnalogueMicInputMode function as their
 * selector, and ledToIndex turns that function's LED value into an index. SaveStream is an
 * iterator, so the resolver runs only as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using LiveAudioServer.IO;

namespace LiveAudioServer
{
    internal sealed class StubOptionsSymbolSite
    {
        #region Static Fields and Constants

        /// <summary>
        /// Each target pair lists the line parameter first and the mic parameter second.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> forwardedParameterIds = new Dictionary<InputSourceControlParameterId,InputSourceControlParameterId[]>()
        {
            {
                InputSourceControlParameterId.ActiveNetIoGain,
                new[] 
                { 
                    InputSourceControlParameterId.NetIoLineGain,
                    InputSourceControlParameterId.NetIoMicGain
                }
            },

            {
                InputSourceControlParameterId.ActiveNetIoGainCompensationPoint,
                new[] 
                { 
                    InputSourceControlParameterId.NetIoLineGainCompensationPoint,
                    InputSourceControlParameterId.NetIoMicGainCompensationPoint
                }
            },

            {
                InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim,
                new[] 
                { 
                    InputSourceControlParameterId.NetIoLineGainCompensatingTrim,
                    InputSourceControlParameterId.NetIoMicGainCompensatingTrim
                } 
            },

            {
                InputSourceControlParameterId.ActiveResetNetIoGainCompensation,
                new[] 
                { 
                    InputSourceControlParameterId.ResetNetIoLineGainCompensation,
                    InputSourceControlParameterId.ResetNetIoMicGainCompensation 
                }
            }
        };

        #endregion


        #region Sequences

        public static IEnumerable<AssignerFunction> SaveStream(Func<InputSourceControlParameterId, FunctionId> activeSession)
        {
            // Resolved on the first MoveNext, not when SaveStream is called, and reused for every
            // function yielded.
            var micInputModeId = activeSession(InputSourceControlParameterId.NetIoAnalogueMicInputMode);

            // An LED that is On gives 1 and any other status gives 0. With the target order above,
            // index 1 is the mic parameter's position.
            FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex ledToIndex = ledValue => ledValue.LedStatus == LedStatus.On ? 1 : 0;

            foreach (var id in StubOptionsSymbolSite.forwardedParameterIds)
            {
                var functionId = activeSession(id.Key);

                // A deferred query, forced by ToArray when the function is built, so both target
                // ids are resolved in order for that entry.
                var assignerFunctionIds = from assignerId in id.Value
                                          select activeSession(assignerId);

                // For example, ActiveNetIoGain yields a function on that id, selected by mic input
                // mode, that forwards to NetIoLineGain and NetIoMicGain.
                yield return new FunctionForwardingAssignerFunction<LedValueEventArgs>(functionId,
                                                                                       micInputModeId,
                                                                                       AssignerFunctionLocation.DeviceRequest,
                                                                                       ledToIndex,
                                                                                       AssignerFunctionLocation.DeviceRequest,
                                                                                       assignerFunctionIds.ToArray());
            }
        }

        #endregion
    }
}
