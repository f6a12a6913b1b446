/*
 * Builds the list of effect-parameter network function ids that an assigner group exposes for a
 * given rack type. GetEffectsTypes maps the rack type to a fixed, ordered sequence of effect
 * kinds, and AddAllFxs walks that sequence and registers the matching ids one by one through
 * AddFx, inherited from GroupBuilder. AddEqFxs and AddEffectBlockFxs build ids from a name prefix
 * and a band number, while the other cases use the NetworkFunctionId factory methods. Every id is
 * built from the same specifier's Regularity, Regular and Index, so one AddAllFxs call fills the
 * group for a single specifier, in the order of the effect sequence.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.Utils;
using System;
using System.Collections.Generic;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    /// <summary>
    /// Adds function ids to the group state held by GroupBuilder; this class keeps no fields of its
    /// own.
    /// </summary>
    class FxGroups : PRIRORA.AssignerGroups.GroupBuilder
    {
        /// <summary>
        /// Any rack type other than Blacklight and B_Bridge gets an empty sequence, so AddAllFxs
        /// adds nothing for it and does not throw.
        /// </summary>
        private static IEnumerable<EffectsRackType> GetEffectsTypes(RackType rackType)
        {
            switch (rackType)
            {
                case RackType.Blacklight:
                    return GetBlacklightEffectsTypes();

                case RackType.B_Bridge:
                    return GetBridgeEffectsTypes();
            }
            return new EffectsRackType[0];
        }

        /// <summary>
        /// This is an iterator, so each call yields a fresh sequence in this order; the order
        /// decides the order in which AddAllFxs registers ids.
        /// </summary>
        private static IEnumerable<EffectsRackType> GetBlacklightEffectsTypes()
        {
            yield return EffectsRackType.Compressor;
            yield return EffectsRackType.Gate;
            yield return EffectsRackType.Expander;
            yield return EffectsRackType.EQ;
            yield return EffectsRackType.HighPass;
            yield return EffectsRackType.LowPass;
        }

        /// <summary>
        /// Of these five kinds, only the two sidechain compressor kinds lead AddAllFxs to add ids;
        /// NoiseGate, DeEsser and HarshRemover hit empty cases.
        /// </summary>
        private static IEnumerable<EffectsRackType> GetBridgeEffectsTypes()
        {
            yield return EffectsRackType.NoiseGate;
            yield return EffectsRackType.DeEsser;
            yield return EffectsRackType.HarshRemover;
            yield return EffectsRackType.UnManagedSidechainComp;
            yield return EffectsRackType.ManagedSidechainComp;
        }

        /// <summary>
        /// Bands run from 1 to 5, and each band adds Freq, Gain and Q in that order, giving 15 ids.
        /// For example, typeName "EQ" yields SelectEQFreq1, SelectEQGain1, SelectEQQ1, and so on up
        /// to SelectEQQ5.
        /// </summary>
        private void AddEffectBlockFxs(FunctionGroupSpecifier grpSpecifier, string typeName)
        {
            for (int band = 1; band < 6; band++)
            {
                // Each id's name is built from text and must match the function name that the
                // network side expects, so changing the prefix or the band numbering changes which
                // functions are addressed. These string-built ids are always placed at IpControl.
                var funcId = new NetworkFunctionId($"Select{typeName}Freq{band}", grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index, AssignerFunctionLocation.IpControl);
                AddFx(funcId);
                funcId = new NetworkFunctionId($"Select{typeName}Gain{band}", grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index, AssignerFunctionLocation.IpControl);
                AddFx(funcId);
                funcId = new NetworkFunctionId($"Select{typeName}Q{band}", grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index, AssignerFunctionLocation.IpControl);
                AddFx(funcId);
            }
        }

        /// <summary>
        /// The loop runs once, with band 0, so it adds a single SelectXFreq0 id. AddEffectBlockFxs
        /// then adds 15 more ids for bands 1 to 5, for a total of 16. With "EQ" this gives
        /// SelectEQFreq0 followed by SelectEQFreq1 through SelectEQQ5.
        /// </summary>
        private void AddEqFxs(FunctionGroupSpecifier grpSpecifier, string typeName)
        {
            for (int band = 0; band < 1; band++)
            {
                var funcId = new NetworkFunctionId($"Select{typeName}Freq{band}", grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index, AssignerFunctionLocation.IpControl);
                AddFx(funcId);
            }
            AddEffectBlockFxs(grpSpecifier, typeName);
        }

        /// <summary>
        /// For Blacklight the counts are Compressor 13, Gate 9, Expander 2, EQ 19, HighPass 3 and
        /// LowPass 3, which is 49 ids. For B_Bridge the counts are UnManagedSidechainComp 46 and
        /// ManagedSidechainComp 58, which is 104 ids. The sequence is re-enumerated on each call,
        /// so calling this twice for the same group adds every id again.
        /// </summary>
        private void AddAllFxs(FunctionGroupSpecifier grpSpecifier, RackType rackType)
        {
            foreach (var effectsRackType in GetEffectsTypes(rackType))
            {
                switch(effectsRackType)
                {
                    // Registers the thirteen compressor parameters, from Enable through Reduction.
                    case EffectsRackType.Compressor:
                        AddFx(NetworkFunctionId.SelectCompEnable(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompMode(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompKeyListen(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompThreshold(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompRatio(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompMakeUp(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompSoftKnee(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompAttack(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompRelease(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompAutoRelease(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompHoldTime(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompGainTrim(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompReduction(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        break;
                    // Registers the nine gate parameters; unlike the compressor case, it has no
                    // Mode or GainTrim ids.
                    case EffectsRackType.Gate:
                        AddFx(NetworkFunctionId.SelectGateEnable(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectGateListen(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectGateThreshold(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectGateRange(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectGateAttack(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectGateRelease(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectGateAutoRelease(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectGateHoldTime(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectGateReduction(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        break;
                    case EffectsRackType.Expander:
                        AddFx(NetworkFunctionId.SelectExpanderEnable(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectExpanderThreshold(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        break;
                    case EffectsRackType.EQ:
                        // The EQ total is 19: 16 ids from AddEqFxs, one high-pass frequency id,
                        // and the LF and HF type ids from the loop below.
                        AddEqFxs(grpSpecifier, "EQ");
                        AddFx(NetworkFunctionId.SelectEQHPFreq(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        // This loop runs only for band 0 and passes the band to the factory
                        // methods, unlike the other ids in this case.
                        for (int band = 0; band < 1; band++)
                        {
                            AddFx(NetworkFunctionId.SelectEQLFType(band, grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                            AddFx(NetworkFunctionId.SelectEQHFType(band, grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        }
                        break;
                    case EffectsRackType.HighPass:
                        AddFx(NetworkFunctionId.SelectHPFilterEnable(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectHPFilterFreq(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectHPFilterType(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        break;
                    case EffectsRackType.LowPass:
                        AddFx(NetworkFunctionId.SelectLPFilterEnable(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectLPFilterFreq(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        // The break sits on the same line as the last AddFx call, so LowPass adds
                        // exactly three ids and does not fall into the next case.
                        AddFx(NetworkFunctionId.SelectLPFilterType(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index)); break;
                    case EffectsRackType.NoiseGate:
                        break;
                    case EffectsRackType.DeEsser:
                        break;
                    // The three prefixed blocks add 16 + 15 + 15 = 46 ids, the same as the
                    // unmanaged case. The twelve compressor ids that follow are the Compressor
                    // case's list without SoftKnee, for a total of 58.
                    case EffectsRackType.ManagedSidechainComp:
                        AddEqFxs(grpSpecifier, "SCEQ");
                        AddEffectBlockFxs(grpSpecifier, "SCHPF");
                        AddEffectBlockFxs(grpSpecifier, "SCLPF");
                        // These compressor ids use the same factory methods and specifier as the
                        // Compressor case, so they are the same ids that case builds.
                        AddFx(NetworkFunctionId.SelectCompEnable(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompMode(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompKeyListen(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompThreshold(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompRatio(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompMakeUp(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompAttack(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompRelease(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompAutoRelease(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompHoldTime(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompGainTrim(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        AddFx(NetworkFunctionId.SelectCompReduction(grpSpecifier.Regularity, grpSpecifier.Regular, grpSpecifier.Index));
                        break;

                    // Adds only the sidechain filter and EQ blocks, in the order SCEQ, SCHPF,
                    // SCLPF, with no compressor parameters.
                    case EffectsRackType.UnManagedSidechainComp:
                        AddEqFxs(grpSpecifier, "SCEQ");
                        AddEffectBlockFxs(grpSpecifier, "SCHPF");
                        AddEffectBlockFxs(grpSpecifier, "SCLPF");
                        break;
                    case EffectsRackType.HarshRemover:
                        break;
                    // DeHummer appears in neither sequence that GetEffectsTypes returns, so this
                    // case is not reached from AddAllFxs.
                    case EffectsRackType.DeHummer:
                        break;
                }
            }
        }
    }
}
