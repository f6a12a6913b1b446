/*
 * Builds one forwarding assigner function for each "active" input parameter in
 * activeParameterSources, and each forwarding function is keyed on the input's Family function.
 * GetFamilyIndex turns a Families value into an index (Analogue 0, MadiNetIo 1), and that index
 * lines up with the position of a target in each source's array. BuildForwardingFunctions is a
 * lazy iterator that turns every parameter ID into a FunctionId through the caller's delegate.
 * Callers must enumerate it while that delegate is still usable.
 */
using System;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace LiveAudioServer
{
    /// <summary>
    /// Holds only static data and static methods, and no instance state is ever used.
    /// </summary>
    internal sealed class ActiveParameterForwardingFunctions
    {
        /// <summary>
        /// Positions in each activeParameterSources array depend on these values. Adding a family
        /// means adding an entry here and a matching array element for every source.
        /// </summary>
        private static readonly Dictionary<Families, int> familyIndices = new Dictionary<Families, int>
                                                                          {
                                                                              {Families.Analogue, 0},
                                                                              {Families.MadiNetIo, 1}
                                                                          };
        /// <summary>
        /// Maps each active parameter to its per-family targets, ordered by familyIndices. For
        /// example, ActiveGain pairs Gain with index 0 (Analogue) and ActiveNetIoGain with index 1
        /// (MadiNetIo). Every array has exactly two elements, matching the two families listed.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> activeParameterSources = new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
                                                                                                                      {
                                                                                                                          {InputSourceControlParameterId.ActiveGain, new[] {InputSourceControlParameterId.Gain, InputSourceControlParameterId.ActiveNetIoGain}},
                                                                                                                          {
                                                                                                                              InputSourceControlParameterId.ActivePad,
                                                                                                                              new[] {InputSourceControlParameterId.Pad, InputSourceControlParameterId.NetIoPad}
                                                                                                                          },
                                                                                                                          {
                                                                                                                              InputSourceControlParameterId.ActiveHighGainSensitivity,
                                                                                                                              new[] {InputSourceControlParameterId.HighSensitivity, InputSourceControlParameterId.NetIoAnalogueMicInputMode}
                                                                                                                          },
                                                                                                                          {
                                                                                                                              InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking,
                                                                                                                              new[] {InputSourceControlParameterId.HpfIn, InputSourceControlParameterId.LimiterIn}
                                                                                                                          }
                                                                                                                      };

        /// <summary>
        /// 0 is passed as the default, so any Families value without an entry in familyIndices gets
        /// the same index as Analogue rather than causing an error.
        /// </summary>
        private static int GetFamilyIndex(PRIRORA.NetworkTypes.EnumValueEventArgs<Families> family)
        {
            return PRIRORA.UtilsLib.DictionaryHelperFunctions.TryGetValueOrDefault(ActiveParameterForwardingFunctions.familyIndices, family.EnumValue, 0);
        }
        
        /// <summary>
        /// Yields one function per dictionary entry, so four are built here. Because this is an
        /// iterator, nothing runs until the result is enumerated. Full enumeration calls
        /// buildFunctionId 13 times: once for Family, four times for the sources and eight times
        /// for the targets.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<PRIRORA.AssignerLib.AssignerFunction> BuildForwardingFunctions(System.Func<InputSourceControlParameterId, FunctionId> buildFunctionId)
        {
            // Runs on the first MoveNext, not when the method is called. The one Family ID is
            // shared by every yielded function.
            var familyFunctionId = buildFunctionId(InputSourceControlParameterId.Family);
            foreach(var activeParameter in ActiveParameterForwardingFunctions.activeParameterSources)
            {
                var sourceFunctionId = buildFunctionId(activeParameter.Key);
                // ToArray materialises the targets at once, so the delegate is not invoked again
                // each time the forwarding function reads them.
                var targetFunctionIds = activeParameter.Value.Select(buildFunctionId).ToArray();
                // The family selector and the forwarding both run at the Server location. The
                // index from GetFamilyIndex is paired with the position of a target in
                // targetFunctionIds.
                yield return new FunctionForwardingAssignerFunction<EnumValueEventArgs<Families>>(sourceFunctionId,
                                                                                                  familyFunctionId,
                                                                                                  AssignerFunctionLocation.Server,
                                                                                                  ActiveParameterForwardingFunctions.GetFamilyIndex,
                                                                                                  AssignerFunctionLocation.Server,
                                                                                                  targetFunctionIds);
            }
        }
    }
}
