/*
 * Builds the assigner function group for a parametric EQ effects rack. It uses a six-band layout
 * when the rack type is Parametric6EQ and a ten-band layout for every other type. Each layout
 * fills a main group, keyed by the rack type's name, with In entries, one graph entry per band and
 * per-band blocks of thumb selection, frequency, gain and Q functions. The outermost bands get
 * only frequency and high-pass or low-pass type entries. Page groups repeat the inner-band blocks
 * and add the per-band filter-type choices, and the method returns only the main group.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Builds the whole group in one pass of chained AddFunction calls, each of which returns a
        /// group that the next call extends. The enum value passed in does two jobs: it chooses the
        /// branch and it names the main group.
        /// </summary>
        private static FunctionGroup BuildParametricEqFunctionGroup(FunctionGroupSpecifier nameToken, EffectsRackType reasonCount)
        {
            // Concatenating the enum value inserts its name, so for Parametric6EQ the id suffix
            // becomes "FxParametric6EQFunctions". Each rack type therefore gets a distinct main
            // group id.
            var parametricConfiguration = new EffectFunctionGroup(nameToken.ToFunctionGroupId("Fx" + reasonCount + "Functions"), reasonCount);

            // Only this exact rack type takes the six-band layout; any other value falls through
            // to the ten-band layout in the else branch.
            if (reasonCount == EffectsRackType.Parametric6EQ)
            {
                #region GroupsAndFunctions

                // The count of 6 matches the six bands addressed below. The instance is not kept,
                // so the later AddFunction calls that use "SelectSSFxParametric6EQThumb" reach it
                // only through this exact name string.
                new SelectionGroup("SelectSSFxParametric6EQThumb", 6, nameToken.Regularity, nameToken.Regular);

                // The In entries use index 0 because they are not tied to one band. Graph entries
                // for the two outer bands, 1 and 6, are added before the inner ones.
                parametricConfiguration
                    .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQGraph", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQGraph", AssignerRegularity.PerRackObject, 0, 6, AssignerFunctionLocation.AudioServer);

                // Completes the graph entries for the inner bands 2 to 5, so every band from 1 to
                // 6 has a graph entry.
                for (int j = 2; j <= 5; j++)
                {
                    parametricConfiguration.AddFunction("Parametric6EQGraph", AssignerRegularity.PerRackObject, 0, j, AssignerFunctionLocation.AudioServer);
                }

                // Inner bands 2 to 5 each get a thumb selection at their own index, then Freq,
                // Gain and Q twice each, then an In entry at index 0. Example: when i is 3, every
                // band-specific entry in that block uses index 3.
                for (int i = 2; i <= 5; i++)
                {
                    parametricConfiguration.AddFunction("SelectSSFxParametric6EQThumb", index: i)
                        .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
                }

                // Bands 1 and 6 get no gain or Q entries: only a thumb selection, frequency and
                // In. Band 1 then takes the high-pass types and band 6 the low-pass types, at 6 dB
                // and 12 dB each.
                parametricConfiguration.AddFunction("SelectSSFxParametric6EQThumb", index: 1)
                    .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

                    .AddFunction("SelectSSFxParametric6EQThumb", index: 6)
                    .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, 0, 6, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, 0, 6, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeHighPass6dB", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeHighPass12dB", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeLowPass6dB", AssignerRegularity.PerRackObject, 0, 6, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeLowPass12dB", AssignerRegularity.PerRackObject, 0, 6, AssignerFunctionLocation.AudioServer);

                // The page id is built from a fixed string here, not from the rack type. With
                // Parametric6EQ the two spellings give the same prefix.
                var page1 = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxParametric6EQFunctions.Page1"), reasonCount);
                // The page is attached to the main group before it is filled. The calls below
                // populate the same page object, which is now held by the main group.
                parametricConfiguration.AddFunctionGroup(page1);

                // Bare thumb selections for bands 2 to 5 come first, ahead of the full per-band
                // blocks that repeat them.
                for (int i = 2; i <= 5; i++)
                {
                    page1.AddFunction("SelectSSFxParametric6EQThumb", index: i);
                }

                // Same per-band block as the main group's inner-band loop, now scoped to the page.
                // Any change to one copy has to be mirrored in the other to keep them alike.
                for (int i = 2; i <= 5; i++)
                {
                    page1.AddFunction("SelectSSFxParametric6EQThumb", index: i)
                        .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
                }

                // Band 2, the lowest inner band, offers low shelf instead of notch, alongside
                // constant Q, parametric and a type label.
                page1.AddFunction("Parametric6EQTypeLowShelve", AssignerRegularity.PerRackObject, 0, 2, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeConstantQ", AssignerRegularity.PerRackObject, 0, 2, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeParametric", AssignerRegularity.PerRackObject, 0, 2, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeLabel", AssignerRegularity.PerRackObject, 0, 2, AssignerFunctionLocation.AudioServer);

                // Bands 3 and 4 sit between the two shelving bands, so they offer notch together
                // with constant Q and parametric.
                for (int i = 3; i <= 4; i++)
                {
                    page1.AddFunction("Parametric6EQTypeConstantQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeParametric", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeNotch", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeLabel", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer);
                }

                // Band 5, the highest inner band, mirrors band 2 and offers high shelf instead of
                // notch.
                page1.AddFunction("Parametric6EQTypeHighShelve", AssignerRegularity.PerRackObject, 0, 5, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeConstantQ", AssignerRegularity.PerRackObject, 0, 5, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeParametric", AssignerRegularity.PerRackObject, 0, 5, AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeLabel", AssignerRegularity.PerRackObject, 0, 5, AssignerFunctionLocation.AudioServer);

                #endregion
            }
            else
            {
                // Ten-band layout used for every rack type other than Parametric6EQ. The selection
                // group holds 10 entries and goes by a name without the 6, which the thumb calls
                // below must match.
                new SelectionGroup("SelectSSFxParametricEQThumb", 10, nameToken.Regularity, nameToken.Regular);
                // The two page selection entries take no band index and sit at the head of the
                // main group. Then come the In entries at index 0 and the graph entries for the
                // outer bands 1 and 10.
                parametricConfiguration
                    .AddFunction("SelectSSFxParametricEQ.Page1")
                    .AddFunction("SelectSSFxParametricEQ.Page2")
                    .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQGraph", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQGraph", AssignerRegularity.PerRackObject, 0, 10, AssignerFunctionLocation.AudioServer)
                    ;

                #region AppendParametricEQFunctions
                // Fills the graph entries for inner bands 2 to 9, so all ten bands are covered.
                for (int j = 2; j <= 9; j++)
                {
                    parametricConfiguration.AddFunction("ParametricEQGraph", AssignerRegularity.PerRackObject, 0, j, AssignerFunctionLocation.AudioServer);
                }

                // Same per-band block as the six-band layout, over inner bands 2 to 9: thumb
                // selection, Freq, Gain and Q twice each, then In at index 0.
                for (int i = 2; i <= 9; i++)
                {
                    parametricConfiguration.AddFunction("SelectSSFxParametricEQThumb", index: i)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
                }

                // Band 1 takes the high-pass types and band 10 the low-pass types, as in the
                // six-band layout. The chain then ends by adding a blank function group named
                // "PageFunctions".
                parametricConfiguration.AddFunction("SelectSSFxParametricEQThumb", index: 1)
                    .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

                    .AddFunction("SelectSSFxParametricEQThumb", index: 10)
                    .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, 0, 10, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, 0, 10, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeHighPass6dB", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeHighPass12dB", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeLowPass6dB", AssignerRegularity.PerRackObject, 0, 10, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeLowPass12dB", AssignerRegularity.PerRackObject, 0, 10, AssignerFunctionLocation.AudioServer)
                    .AddBlankFunctionGroup("PageFunctions");

                // The ten bands are split over two pages, and this page covers inner bands 2 to 5.
                // Its id is a fixed string, so it stays the same whatever non-6EQ rack type is
                // passed, unlike the main group id.
                var page1 = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxParametricEQFunctions.Page1"), reasonCount);
                // Bare thumb selections for bands 2 to 5 come first, as on the six-band page.
                for (int i = 2; i <= 5; i++)
                {
                    page1.AddFunction("SelectSSFxParametricEQThumb", index: i);
                }

                // Per-band Freq, Gain, Q and In blocks for bands 2 to 5, identical to the matching
                // entries in the main group.
                for (int i = 2; i <= 5; i++)
                {
                    page1.AddFunction("SelectSSFxParametricEQThumb", index: i)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
                }

                // Band 2 is the lowest inner band, so it offers low shelf in place of notch.
                page1.AddFunction("ParametricEQTypeLowShelve", AssignerRegularity.PerRackObject, 0, 2, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeConstantQ", AssignerRegularity.PerRackObject, 0, 2, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeParametric", AssignerRegularity.PerRackObject, 0, 2, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeLabel", AssignerRegularity.PerRackObject, 0, 2, AssignerFunctionLocation.AudioServer);

                // Bands 3 to 5 are not edge bands in the ten-band layout, so, unlike band 5 in the
                // six-band layout, band 5 here offers notch rather than high shelf.
                for (int i = 3; i <= 5; i++)
                {
                    page1.AddFunction("ParametricEQTypeConstantQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeParametric", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeNotch", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeLabel", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer);
                }

                // The second page covers inner bands 6 to 9, so the two pages together span every
                // band except the outer bands 1 and 10.
                var page2 = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxParametricEQFunctions.Page2"), reasonCount);
                for (int i = 6; i <= 9; i++)
                {
                    page2.AddFunction("SelectSSFxParametricEQThumb", index: i);
                }

                // Per-band blocks for bands 6 to 9, built exactly like those on the first page.
                for (int i = 6; i <= 9; i++)
                {
                    page2.AddFunction("SelectSSFxParametricEQThumb", index: i)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
                }

                // Bands 6 to 8 offer notch. The high-shelf band is held back for band 9.
                for (int i = 6; i <= 8; i++)
                {
                    page2.AddFunction("ParametricEQTypeConstantQ", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeParametric", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeNotch", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeLabel", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer);
                }

                // Band 9, the highest inner band of the ten, offers high shelf in place of notch,
                // as band 5 does in the six-band layout.
                page2.AddFunction("ParametricEQTypeHighShelve", AssignerRegularity.PerRackObject, 0, 9, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeConstantQ", AssignerRegularity.PerRackObject, 0, 9, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeParametric", AssignerRegularity.PerRackObject, 0, 9, AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeLabel", AssignerRegularity.PerRackObject, 0, 9, AssignerFunctionLocation.AudioServer);
                #endregion
            }

            // Both branches return the main group built at the top; the page groups are reached
            // only through whatever was added to it.
            return parametricConfiguration;
        }
    }
}
