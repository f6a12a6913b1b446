/*
 * Builds one forwarding assigner function per entry in a table of active net-IO parameters, each
 * entry pairing a line parameter with a mic parameter. Every function id comes from the caller's
 * functionIdOf mapping. Each function also carries the mic-input-mode function id and an LED
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    using IO;
    using GIPC = InputSourceControlParameterId;

    internal sealed class ToolboxTableActivityService
    {
        private static readonly Dictionary<GIPC, GIPC[]> activeNetIoParameterSources = new Dictionary<GIPC, GIPC[]>
        {
            {GIPC.ActiveNetIoGain,                  new[]{GIPC.NetIoLineGain,                   GIPC.NetIoMicGain}},
            {GIPC.ActiveNetIoGainCompensationPoint, new[]{GIPC.NetIoLineGainCompensationPoint,  GIPC.NetIoMicGainCompensationPoint}},
            {GIPC.ActiveNetIoGainCompensatingTrim,  new[]{GIPC.NetIoLineGainCompensatingTrim,   GIPC.NetIoMicGainCompensatingTrim}},
            {GIPC.ActiveResetNetIoGainCompensation, new[]{GIPC.ResetNetIoLineGainCompensation,  GIPC.ResetNetIoMicGainCompensation}},
        };

        /// <summary>
        /// The result is lazy, so functionIdOf runs only when enumerated and runs again on each
        /// re-enumeration. Each pass yields four new functions, one per table entry.
        /// </summary>
        public static IEnumerable<AssignerFunction> ClonePane(Func<GIPC, FunctionId> functionIdOf)
        {
            var functionId1 = functionIdOf(GIPC.NetIoAnalogueMicInputMode);
            // LED status On maps to 1 and every other status maps to 0.
            FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex filter =
                v => v.LedStatus == LedStatus.On ? 1 : 0;
            foreach (var keyValuePair in activeNetIoParameterSources)
            {
                var fId = functionIdOf(keyValuePair.Key);
                var displayAs = ActionQueueActivityService.CloseStub(keyValuePair.Key);
                // The array keeps the table order, so index 0 is the line id and index 1 is the
                // mic id.
                var array = keyValuePair.Value.Select(functionIdOf).ToArray();
                yield return new FunctionForwardingAssignerFunction<LedValueEventArgs>(fId, displayAs, functionId1, AssignerFunctionLocation.Destination, filter, AssignerFunctionLocation.Destination, array);
            }
        }
    }
}
