/*
 * Classifies Model values into the live, broadcast and Oracle families and into the DSP hardware
 * each broadcast model targets, all by fixed switch or equality checks. IsInCurrentSystemFamily
 * combines the family tests with the global Options flags. IsObsoleteModel uses the Targets*
 * checks to map per-surface broadcast models onto the combined Broadcast* model for the same
 * hardware. GetSupportedAudioProcessingPacks uses the same checks to pick which processing packs a
 * model offers. The remaining predicates cover surface groups, XLight ports, licensing, plus-pack
 * buttons and redundant DSP.
 */
using System.Runtime.CompilerServices;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    public static class ModelExtensions
    {
        /// <summary>
        /// Returns true when model is part of the live family.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsInLiveFamily(this Model model)
        {
            // Any model not listed, including Unknown and every broadcast or Oracle model, falls
            // through to false.
            switch (model)
            {
                case Model.L100:
                case Model.L100Plus:
                case Model.L200:
                case Model.L200Plus:
                case Model.L300:
                case Model.L350:
                case Model.L350Plus:
                case Model.L350PlusE:
                case Model.L450:
                case Model.L500:
                case Model.L500Plus:
                case Model.L550:
                case Model.L550Plus:
                case Model.L650:
                    return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsInBroadcastFamily(this Model model)
        {
            // Includes both the combined Broadcast* models and the per-surface T500, T300 and TCR
            // variants. IsObsoleteModel relies on this to find the models to upgrade.
            switch (model)
            {
                case Model.BroadcastT80:
                case Model.BroadcastT25:
                case Model.BroadcastTE1:
                case Model.BroadcastTE2:
                case Model.BroadcastVTE1:
                case Model.BroadcastVTE2:
                case Model.T500:
                case Model.T500_T25:
                case Model.T500_TE1:
                case Model.T500_TE2:
                case Model.T300_T25:
                case Model.T300_T80:
                case Model.T300_TE1:
                case Model.T300_TE2:
                case Model.TCR_T25:
                case Model.TCR_T80:
                case Model.TCR_TE1:
                case Model.TCR_TE2:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Model.Oracle is the only member here, whereas the PhysicalModel test accepts three
        /// physical models.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsInOracleFamily(this Model model) => model == Model.Oracle;

        /// <summary>
        /// System is one of three mutually exclusive "families".
        /// Returns true when the model belongs to the family of the current system.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsInCurrentSystemFamily(this Model model)
        {
            // The Options flags are checked in the order live, broadcast, Oracle; if none is set,
            // the result is false for every model.
            if (Options.Options.IsLiveFamily)
                return model.IsInLiveFamily();
            if (Options.Options.IsBroadcastFamily)
                return model.IsInBroadcastFamily();
            return Options.Options.IsOracleFamily && model.IsInOracleFamily();
        }

        /// <summary>
        /// A live or Oracle model is never changed; because the out value starts as the input,
        /// every path that skips the branch reports no upgrade.
        /// </summary>
        public static bool IsObsoleteModel(this Model model, out Model upgradedModel)
        {
            upgradedModel = model;

            // Only per-surface broadcast models are upgraded. Combined Broadcast* models and
            // non-broadcast models keep upgradedModel equal to model and so return false.
            if (!model.IsCombinedBroadcastModel() && model.IsInBroadcastFamily())
            {
                // Example: T300_TE1 is not combined, is broadcast, and matches TargetsTE1, so
                // upgradedModel becomes BroadcastTE1 and the method returns true.
                if (model.TargetsT80())
                    upgradedModel = Model.BroadcastT80;
                else if (model.TargetsT25())
                    upgradedModel = Model.BroadcastT25;
                else if (model.TargetsTE1())
                    upgradedModel = Model.BroadcastTE1;
                else if (model.TargetsTE2())
                    upgradedModel = Model.BroadcastTE2;
                else
                {
                    // Reached by a broadcast model that is neither combined nor matched by any
                    // Targets* check. upgradedModel is set to Unknown, which differs from the
                    // input, so the method still returns true.
                    PriroraAssert.Fail($"UpgradeObsoleteModel: Don't know how to upgrade model {model}");
                    upgradedModel = Model.Unknown;
                }
            }

            // True exactly when an upgrade target was chosen; on a false result the out value
            // equals the input.
            return upgradedModel != model;
        }

        /// <summary>
        /// Listing VTE1 and VTE2 here keeps them out of the upgrade branch in IsObsoleteModel,
        /// where no Targets* check would match them.
        /// </summary>
        private static bool IsCombinedBroadcastModel(this Model model)
        {
            switch (model)
            {
                case Model.BroadcastT80:
                case Model.BroadcastT25:
                case Model.BroadcastTE1:
                case Model.BroadcastTE2:
                case Model.BroadcastVTE1:
                case Model.BroadcastVTE2:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Many broadcast consoles/models are nominally DSP-specific.
        /// </summary>
        /// <returns><see langword="true" /> if the console targets T80 hardware</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TargetsT80(this Model model)
        {
            // T500 with no suffix counts as T80 hardware, alongside the models with the _T80
            // suffix.
            switch (model)
            {
                case Model.BroadcastT80:
                case Model.T500:
                case Model.T300_T80:
                case Model.TCR_T80:
                    return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TargetsT25(this Model model)
        {
            // Each of the four Targets* switches lists one Broadcast* model plus one T500, one
            // T300 and one TCR model, so the four sets do not overlap.
            switch (model)
            {
                case Model.BroadcastT25:
                case Model.T500_T25:
                case Model.T300_T25:
                case Model.TCR_T25:
                    return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TargetsTE1(this Model model)
        {
            switch (model)
            {
                case Model.BroadcastTE1:
                case Model.T500_TE1:
                case Model.T300_TE1:
                case Model.TCR_TE1:
                    return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TargetsTE2(this Model model)
        {
            switch (model)
            {
                case Model.BroadcastTE2:
                case Model.T500_TE2:
                case Model.T300_TE2:
                case Model.TCR_TE2:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The S500 surface models (S500/T80, S500/T25, S500/TE1, S500/TE2).
        /// </summary>
        public static bool IsS500(this Model model) =>
            model == Model.T500 || model == Model.T500_T25 || model == Model.T500_TE1 || model == Model.T500_TE2;

        /// <summary>
        /// The S300 surface models (S300/T25, S300/T80, S300/TE1, S300/TE2).
        /// </summary>
        public static bool IsS300(this Model model) =>
            model == Model.T300_T25 || model == Model.T300_T80 || model == Model.T300_TE1 || model == Model.T300_TE2;

        /// <summary>
        /// The TCR models (TCR/T25, TCR/T80, TCR/TE1, TCR/TE2).
        /// </summary>
        public static bool IsTcr(this Model model) =>
            model == Model.TCR_T25 || model == Model.TCR_T80 || model == Model.TCR_TE1 || model == Model.TCR_TE2;

        /// <summary>
        /// The virtual targets match only the combined Broadcast* model; no per-surface model
        /// targets VTE1 or VTE2.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TargetsVTE1(this Model model) => model == Model.BroadcastVTE1;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TargetsVTE2(this Model model) => model == Model.BroadcastVTE2;

        /// <summary>
        /// Determine XLight support for a given model.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsXLightSupported(this Model model) => model != Model.L300
                                                                && model != Model.L500
                                                                && model != Model.L500Plus;

        /// <summary>
        /// Find out if the given XLight port is fitted. Port #1 is not fitted on L450, L550 and L650.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsXLightPortFitted(this Model model, int portNumber) => model != Model.L450 &&
                                                                                   model != Model.L550 &&
                                                                                   model != Model.L650 ||
                                                                                   portNumber != 1;

        /// <summary>
        /// Only BroadcastVTE1 and BroadcastVTE2 return true; SupportsRedundantDsp below uses this
        /// check.
        /// </summary>
        public static bool TargetsVirtualTEngine(this Model model) => model.TargetsVTE1() || model.TargetsVTE2();

        /// <summary>
        /// Requires the global Options flag as well as a non-virtual target, so a model without a
        /// virtual target still returns false when the flag is off.
        /// </summary>
        public static bool SupportsRedundantDsp(this Model model) => Options.Options.SupportsRedundantDsp && model.TargetsVirtualTEngine() == false;

        /// <summary>
        /// Returns a new array on each call, always starting with None. Live, T25 and T80 models,
        /// and any model that no check matches, get only None.
        /// </summary>
        public static AudioProcessingPack[] GetSupportedAudioProcessingPacks(this Model model)
        {
            // All systems in the "live" family can't be further upgraded
            if(model.IsInLiveFamily())
                return new[] { AudioProcessingPack.None };

            // This covers the per-surface T25 and T80 models as well as the combined ones, because
            // the Targets* checks include both.
            if (model.TargetsT25() || model.TargetsT80())
                return new[] { AudioProcessingPack.None };
            
            // Example: T500_TE1 matches TargetsTE1 and gets None, Pack1 and Pack2.
            if (model.TargetsTE1() || model.TargetsVTE1())
                return new[]
                {
                    AudioProcessingPack.None,
                    AudioProcessingPack.Pack1,
                    AudioProcessingPack.Pack2
                };

            // TE2 and VTE2 models get None and Pack1 through Pack5, which is the longest list.
            if (model.TargetsTE2() || model.TargetsVTE2())
                return new[]
                {
                    AudioProcessingPack.None,
                    AudioProcessingPack.Pack1,
                    AudioProcessingPack.Pack2,
                    AudioProcessingPack.Pack3,
                    AudioProcessingPack.Pack4,
                    AudioProcessingPack.Pack5
                };

            // Reached by Oracle, Unknown and any other model outside the checks above.
            return new[] { AudioProcessingPack.None };
        }
        
        /// <summary>
        /// True for the live "Plus" models, which require a licence.
        /// </summary>
        public static bool RequiresLicence(this Model model) =>
            model == Model.L100Plus || 
            model == Model.L200Plus || 
            model == Model.L350Plus || 
            model == Model.L350PlusE ||
            model == Model.L550Plus;

        /// <summary>
        /// Whether to show a gray + pack button on this console.
        /// </summary>
        public static bool ShouldDisplayGrayPlusPack(this Model model) =>
            model == Model.L100 || 
            model == Model.L200 || 
            model == Model.L350 || 
            model == Model.L550;

        /// <summary>
        /// Whether to show a green + pack button on this console.
        /// </summary>
        public static bool ShouldDisplayGreenPlusPack(this Model model) =>
            model == Model.L100Plus || 
            model == Model.L200Plus || 
            model == Model.L350Plus || 
            model == Model.L350PlusE || 
            model == Model.L550Plus;
    }
}
