/*
 * Creates forwarding assigner functions for the four "active" NetIo gain parameters. Each active
 * function takes its value from either the line or the mic variant of the same parameter. The
 * choice follows the LED state of the analogue mic input mode function. All ids are resolved
 * through the caller's lookup, and the sequence is produced lazily.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using LiveAudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// The class holds no instance state, and AddCommand is its only entry point.
    /// </summary>
    internal sealed class ServerProviderDriveConverter
    {
        /// <summary>
        /// A mapping from a numeric function to the sequence of numeric functions that determine its value,
        /// obtained by switching between various driver parameters based on the active mic input mode.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
            activeParameterSources =
                new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>()
                {
                    { InputSourceControlParameterId.ActiveNetIoGain,
                            new []{InputSourceControlParameterId.NetIoLineGain, InputSourceControlParameterId.NetIoMicGain } },
                    { InputSourceControlParameterId.ActiveNetIoGainCompensationPoint,
                            new []{InputSourceControlParameterId.NetIoLineGainCompensationPoint, InputSourceControlParameterId.NetIoMicGainCompensationPoint} },
                    { InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim,
                            new []{InputSourceControlParameterId.NetIoLineGainCompensatingTrim, InputSourceControlParameterId.NetIoMicGainCompensatingTrim} },
                    { InputSourceControlParameterId.ActiveResetNetIoGainCompensation,
                            new []{InputSourceControlParameterId.ResetNetIoLineGainCompensation, InputSourceControlParameterId.ResetNetIoMicGainCompensation} }
                };

        /// <summary>
        /// Creates assigner functions that forward to the parameter matching the active mic input mode.
        /// </summary>
        public static IEnumerable<AssignerFunction> AddCommand(Func<InputSourceControlParameterId, FunctionId>
                                                                      functionIdLookup)
        {
            // The mic input mode function is the single selector shared by all four forwarding
            // functions.
            var micInputModeId = functionIdLookup(InputSourceControlParameterId.NetIoAnalogueMicInputMode);
            // LED On maps to 1 and any other status to 0, which indexes the source array; with the
            // order {line, mic}, On selects the mic variant and Off selects line.
            var toIndex =
                    new FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex(
                            args => (args.LedStatus == LedStatus.On) ? 1 : 0);

            // There are four entries, so a full enumeration yields four functions, in dictionary
            // enumeration order.
            foreach (var entry in activeParameterSources)
            {
                var activeId = functionIdLookup(entry.Key);
                // Source ids are resolved in array order, so the line variant must stay first and
                // the mic variant second for the index mapping to hold.
                var sourceIds = entry.Value.Select(functionIdLookup).ToArray();
                var function = new FunctionForwardingAssignerFunction<LedValueEventArgs>(
                        activeId, micInputModeId, AssignerFunctionLocation.AudioServer, toIndex,
                        AssignerFunctionLocation.AudioServer, sourceIds);
                // Because this is an iterator, no lookup runs until enumeration starts, and each
                // new enumeration creates fresh function objects.
                yield return function;
            }
        }
    }
}
