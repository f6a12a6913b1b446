/*
 * Builds forwarding assigner functions for the NetIo gain parameters, each keyed on the NetIo
 * analogue mic input mode function. The mode arrives as an LED value: On gives index 1 and
 * anything else gives index 0, matching the Mic and Line positions of each target array.
 * BuildForwardingFunctions is a lazy iterator, and the caller's delegate turns every parameter ID
 * into a FunctionId only during enumeration. The delegate must therefore stay usable until the
 * result has been fully enumerated.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using LiveAudioServer.IO;

namespace LiveAudioServer
{
    /// <summary>
    /// Has only static members, and no instance is ever needed.
    /// </summary>
    internal sealed class NetIoGainForwardingFunctions
    {
        /// <summary>
        /// Each active NetIo parameter maps to a Line target at position 0 and a Mic target at
        /// position 1. For example, ActiveNetIoGain pairs NetIoLineGain at index 0 with
        /// NetIoMicGain at index 1. A new entry must keep that order for the index mapping below to
        /// line up.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> netIoGainParameterSources = new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
                                                                                                                      {
                                                                                                                          {
                                                                                                                              InputSourceControlParameterId.ActiveNetIoGain,
                                                                                                                              new[] {InputSourceControlParameterId.NetIoLineGain, InputSourceControlParameterId.NetIoMicGain}
                                                                                                                          },
                                                                                                                          {
                                                                                                                              InputSourceControlParameterId.ActiveNetIoGainCompensationPoint,
                                                                                                                              new[] {InputSourceControlParameterId.NetIoLineGainCompensationPoint, InputSourceControlParameterId.NetIoMicGainCompensationPoint}
                                                                                                                          },
                                                                                                                          {
                                                                                                                              InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim,
                                                                                                                              new[] {InputSourceControlParameterId.NetIoLineGainCompensatingTrim, InputSourceControlParameterId.NetIoMicGainCompensatingTrim}
                                                                                                                          },
                                                                                                                          {
                                                                                                                              InputSourceControlParameterId.ActiveResetNetIoGainCompensation,
                                                                                                                              new[] {InputSourceControlParameterId.ResetNetIoLineGainCompensation, InputSourceControlParameterId.ResetNetIoMicGainCompensation}
                                                                                                                          }
                                                                                                                      };

        /// <summary>
        /// Yields four functions, one per dictionary entry. Full enumeration calls buildFunctionId
        /// 13 times: once for the mode, four times for the sources and eight times for the targets.
        /// </summary>
        public static IEnumerable<AssignerFunction> BuildForwardingFunctions(Func<InputSourceControlParameterId, FunctionId> buildFunctionId)
        {
            // Built once on the first MoveNext and shared by every yielded function as the index
            // source.
            var micInputModeFunctionId = buildFunctionId(InputSourceControlParameterId.NetIoAnalogueMicInputMode);
            // Only LedStatus.On gives index 1, so any other status, including an unrecognised one,
            // gives index 0. An On LED pairs with NetIoMicGain and an Off LED with NetIoLineGain.
            FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex micInputModeToIndex = x => x.LedStatus == LedStatus.On ? 1 : 0;
            foreach(var activeParameter in NetIoGainForwardingFunctions.netIoGainParameterSources)
            {
                var sourceFunctionId = buildFunctionId(activeParameter.Key);
                // ToArray resolves the targets once, so the delegate is not invoked again each
                // time the forwarding function reads them.
                var targetFunctionIds = activeParameter.Value.Select(buildFunctionId).ToArray();
                // The mode selector and the forwarding both run at the Server location, the same
                // as the family-based forwards built in ActiveParameterForwardingFunctions.
                yield return new FunctionForwardingAssignerFunction<LedValueEventArgs>(sourceFunctionId,
                                                                                       micInputModeFunctionId,
                                                                                       AssignerFunctionLocation.Server,
                                                                                       micInputModeToIndex,
                                                                                       AssignerFunctionLocation.Server,
                                                                                       targetFunctionIds);
            }
        }
    }
}
