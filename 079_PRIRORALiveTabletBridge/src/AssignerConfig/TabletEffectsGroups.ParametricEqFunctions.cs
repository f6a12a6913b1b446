/*
 * Builds the assigner function group for a parametric EQ effects rack, using a six-band layout
 * when the rack type is Parametric6EQ and a ten-band, two-page layout for every other value. The
 * one static method creates a top-level EffectFunctionGroup whose id comes from the rack type
 * name. It fills that group through chained AddFunction calls: the rack's in switch, one graph
 * point per band, and each band's thumb selector and frequency, gain and Q controls. The outer
 * bands also get filter-slope choices. It then builds page groups that repeat the middle bands'
 * controls with their band-type choices, and returns the top-level group. Band numbers travel in
 * the index argument, from 1 (high-pass choices) to the last band (low-pass choices), with index 0
 * for the whole-rack in switch.
 */
namespace PRIRORA.LiveTabletBridge.AssignerConfig {
    using PRIRORA.AssignerGroups;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GraphicsAssignerLib.Functions;

    public partial class TabletEffectsGroups : GroupBuilder {
        // Tablet EQ Groups

        private static FunctionGroup BuildParametricEqFunctionGroup(
            FunctionGroupSpecifier groupSpec,
            EffectsRackType type
        ) {
            // The id is built from the enum name, so for Parametric6EQ it reads
            // FxParametric6EQFunctions. Each other rack type gets its own id here, while the
            // controls added in the else branch all use the ParametricEQ names. The type is also
            // handed to the group itself.
            GraphicsAssignerLib.EffectFunctionGroup group = 
                new GraphicsAssignerLib.EffectFunctionGroup(
                    groupSpec.ToFunctionGroupId("Fx" + type.ToString() + "Functions"),
                    type
                );

            // Only Parametric6EQ takes this branch; every other value of type goes to the else
            // branch, not just a ten-band rack.
            if (type == EffectsRackType.Parametric6EQ) {
                // The count 6 matches the thumb indices 1 to 6 that the AddFunction calls below
                // pass under this same name. This selection group takes the spec's regularity and
                // regular, while the controls below use PerRackObject with regular 0.
                new SelectionGroup(
                    "SelectSSFxParametric6EQThumb",
                    6,
                    groupSpec.Regularity,
                    groupSpec.Regular
                );



                // Top-level order is the in switch twice, graph points for bands 1 and 6, then
                // bands 2 to 5, then each middle band's controls. The outer bands come last and
                // get only thumb, frequency and in switch, no gain or Q. Each then gets a second
                // frequency entry, plus high-pass 6 dB or 12 dB on band 1 and low-pass 6 dB or 12
                // dB on band 6. The graph list therefore reads 1, 6, 2, 3, 4, 5, not band order.
                group
                    .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQGraph", AssignerRegularity.PerRackObject, regular: 0, index: 1, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQGraph", AssignerRegularity.PerRackObject, regular: 0, index: 6, location: AssignerFunctionLocation.AudioServer);

                // Adds graph points for bands 2 to 5; with the two calls above, each of the six
                // bands gets exactly one graph entry.
                for (int ind = 2; ind <= 5; ++ind) {
                    group
                        .AddFunction("Parametric6EQGraph", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer);
                }

                // Each middle band adds its thumb selector, then its frequency, gain and Q
                // controls two at a time, then the EQ-in switch at index 0. The band index travels
                // in index, and every control here uses regular 0.
                for (int j = 2; j <= 5; ++j) {
                    // For j = 3 one pass adds eight entries: thumb 3, frequency 3 twice, gain 3
                    // twice, Q 3 twice and the in switch. The four passes add 32 entries, and the
                    // in switch is repeated once per band.
                    group
                        .AddFunction("SelectSSFxParametric6EQThumb", index: j)
                        .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQGain", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQGain", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQQ", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQQ", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer);
                }

                group
                    .AddFunction("SelectSSFxParametric6EQThumb", index: 1)
                    .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, regular: 0, index: 1, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("SelectSSFxParametric6EQThumb", index: 6)
                    .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, regular: 0, index: 6, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, regular: 0, index: 1, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, regular: 0, index: 6, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeHighPass6dB", AssignerRegularity.PerRackObject, regular: 0, index: 1, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeHighPass12dB", AssignerRegularity.PerRackObject, regular: 0, index: 1, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeLowPass6dB", AssignerRegularity.PerRackObject, regular: 0, index: 6, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("Parametric6EQTypeLowPass12dB", AssignerRegularity.PerRackObject, regular: 0, index: 6, location: AssignerFunctionLocation.AudioServer);

                // Page 1 of the six-band layout. Its literal id equals the top-level id with
                // .Page1 appended, because in this branch type.ToString() is Parametric6EQ, giving
                // FxParametric6EQFunctions.Page1.
                var page1Group = new GraphicsAssignerLib.EffectFunctionGroup(
                        groupSpec.ToFunctionGroupId("FxParametric6EQFunctions.Page1"),
                        type
                    );
                // Nests the page inside the group this method returns; the page's own entries are
                // added afterwards through the page1Group reference.
                group.AddFunctionGroup(page1Group);

                // Lists the thumbs for bands 2 to 5 on their own first. The next loop adds each
                // thumb again beside its controls, so every middle thumb appears twice on this
                // page.
                for (int ind = 2; ind <= 5; ++ind) {
                    page1Group
                        .AddFunction("SelectSSFxParametric6EQThumb", index: ind);
                }

                // Repeats the top-level middle-band sequence for bands 2 to 5, giving the page its
                // own copy of the 32 entries after the 4 thumbs above.
                for (int j = 2; j <= 5; ++j) {
                    page1Group
                        .AddFunction("SelectSSFxParametric6EQThumb", index: j)
                        .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQFreq", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQGain", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQGain", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQQ", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQQ", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer);
                }

                
                    // Band-type choices start at band 2, the lowest middle band, which offers a
                    // low shelf where bands 3 and 4 offer a notch. At four entries per band, bands
                    // 2 to 5 add 16 entries.
                    page1Group
                        .AddFunction("Parametric6EQTypeLowShelve", AssignerRegularity.PerRackObject, regular: 0, index: 2, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeConstantQ", AssignerRegularity.PerRackObject, regular: 0, index: 2, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeParametric", AssignerRegularity.PerRackObject, regular: 0, index: 2, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeLabel", AssignerRegularity.PerRackObject, regular: 0, index: 2, location: AssignerFunctionLocation.AudioServer)
                ;

                // Bands 3 and 4 get constant Q, parametric, notch and label. The loop stops at 4
                // because band 5 takes the high-shelf set below.
                for (int ind = 3; ind <= 4; ++ind) {
                    page1Group
                        .AddFunction("Parametric6EQTypeConstantQ", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeParametric", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeNotch", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeLabel", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                    ;
                }

                    // Band 5, the highest middle band of six, mirrors band 2 with a high shelf.
                    // The label comes last in this set, as in every band-type set in this method.
                    page1Group
                        .AddFunction("Parametric6EQTypeHighShelve", AssignerRegularity.PerRackObject, regular: 0, index: 5, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeConstantQ", AssignerRegularity.PerRackObject, regular: 0, index: 5, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeParametric", AssignerRegularity.PerRackObject, regular: 0, index: 5, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("Parametric6EQTypeLabel", AssignerRegularity.PerRackObject, regular: 0, index: 5, location: AssignerFunctionLocation.AudioServer)
                    ;
            } else {
                // Ten matches the thumb indices 1 to 10 used below under
                // SelectSSFxParametricEQThumb. This branch uses the ParametricEQ function names
                // whatever the value of type is.
                new SelectionGroup(
                    "SelectSSFxParametricEQThumb", 
                    10, 
                    groupSpec.Regularity, 
                    groupSpec.Regular
                );


                // The top-level group opens with the two page selectors, which take no regularity,
                // index or location. Next come the in switch twice and graph points for bands 1
                // and 10. The loops then add bands 2 to 9, followed by the outer bands' entries,
                // and the chain ends with a blank group named PageFunctions.
                group
                    .AddFunction("SelectSSFxParametricEQ.Page1")
                    .AddFunction("SelectSSFxParametricEQ.Page2")
                    .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQGraph", AssignerRegularity.PerRackObject, regular: 0, index: 1, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQGraph", AssignerRegularity.PerRackObject, regular: 0, index: 10, location: AssignerFunctionLocation.AudioServer)
                ;

                // Adds eight graph points for bands 2 to 9. With the two above, each of the ten
                // bands has one graph entry, in the order 1, 10, 2, 3 and so on up to 9.
                for (int ind = 2; ind <= 9; ++ind) {
                    group
                        .AddFunction("ParametricEQGraph", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer);
                }

                // All eight middle bands get their controls here in the top-level group, at eight
                // entries per pass, 64 in all; pages 1 and 2 repeat bands 2 to 5 and 6 to 9. After
                // the loop, bands 1 and 10 get thumb, frequency, in switch and a second frequency
                // each. Band 1 then gets the high-pass slopes and band 10 the low-pass slopes, as
                // in the six-band branch with 10 in place of 6.
                for (int j = 2; j <= 9; ++j) {
                    group
                        .AddFunction("SelectSSFxParametricEQThumb", index: j)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer);
                }

                group
                    .AddFunction("SelectSSFxParametricEQThumb", index: 1)
                    .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, regular: 0, index: 1, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("SelectSSFxParametricEQThumb", index: 10)
                    .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, regular: 0, index: 10, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, regular: 0, index: 1, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, regular: 0, index: 10, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeHighPass6dB", AssignerRegularity.PerRackObject, regular: 0, index: 1, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeHighPass12dB", AssignerRegularity.PerRackObject, regular: 0, index: 1, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeLowPass6dB", AssignerRegularity.PerRackObject, regular: 0, index: 10, location: AssignerFunctionLocation.AudioServer)
                    .AddFunction("ParametricEQTypeLowPass12dB", AssignerRegularity.PerRackObject, regular: 0, index: 10, location: AssignerFunctionLocation.AudioServer)
                    .AddBlankFunctionGroup("PageFunctions")
                ;

                // This page id is the literal FxParametricEQFunctions.Page1, so for every type in
                // this branch it carries the ParametricEQ name. The top-level id instead comes
                // from type.ToString().
                var page1Group = new GraphicsAssignerLib.EffectFunctionGroup(
                        groupSpec.ToFunctionGroupId("FxParametricEQFunctions.Page1"),
                        type
                    );


                // Page 1 here covers bands 2 to 5. Its four thumbs are listed first and again with
                // their controls, as on the six-band page.
                for (int ind = 2; ind <= 5; ++ind) {
                    page1Group
                        .AddFunction("SelectSSFxParametricEQThumb", index: ind);
                }

                // Same eight-entry sequence per band for bands 2 to 5, 32 entries, matching the
                // shape of the top-level loop.
                for (int j = 2; j <= 5; ++j) {
                    page1Group
                        .AddFunction("SelectSSFxParametricEQThumb", index: j)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer);
                }
                
                    // Band 2 is the only band on page 1 with a low shelf. Unlike the six-band
                    // page, the notch loop below runs through band 5, because the high shelf
                    // belongs to band 9 on page 2.
                    page1Group
                        .AddFunction("ParametricEQTypeLowShelve", AssignerRegularity.PerRackObject, regular: 0, index: 2, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeConstantQ", AssignerRegularity.PerRackObject, regular: 0, index: 2, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeParametric", AssignerRegularity.PerRackObject, regular: 0, index: 2, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeLabel", AssignerRegularity.PerRackObject, regular: 0, index: 2, location: AssignerFunctionLocation.AudioServer)
                ;

                // Bands 3, 4 and 5 each get constant Q, parametric, notch and label, 12 entries in
                // all, so page 1 carries no high-shelf entry.
                for (int ind = 3; ind <= 5; ++ind) {
                    page1Group
                        .AddFunction("ParametricEQTypeConstantQ", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeParametric", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeNotch", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeLabel", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                    ;
                }
                    

                // Page 2 holds the second half of the middle bands, 6 to 9, under the id
                // FxParametricEQFunctions.Page2. Bands 1 and 10 appear in the top-level group
                // only.
                var page2Group = new GraphicsAssignerLib.EffectFunctionGroup(
                        groupSpec.ToFunctionGroupId("FxParametricEQFunctions.Page2"),
                        type
                    );

                // Lists thumbs 6 to 9 first; the next loop adds each again with its controls.
                for (int ind = 6; ind <= 9; ++ind) {
                    page2Group
                        .AddFunction("SelectSSFxParametricEQThumb", index: ind);
                }

                // Same eight-entry sequence per band as on page 1, here for j = 6 to 9, adding 32
                // entries.
                for (int j = 6; j <= 9; ++j) {
                    page2Group
                        .AddFunction("SelectSSFxParametricEQThumb", index: j)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQFreq", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQGain", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQQ", AssignerRegularity.PerRackObject, regular: 0, index: j, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQIn", AssignerRegularity.PerRackObject, regular: 0, index: 0, location: AssignerFunctionLocation.AudioServer);
                }

                // Bands 6, 7 and 8 get the notch set. The loop ends at 8 because band 9 takes the
                // high shelf below.
                for (int ind = 6; ind <= 8; ++ind) {
                    page2Group
                        .AddFunction("ParametricEQTypeConstantQ", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeParametric", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeNotch", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeLabel", AssignerRegularity.PerRackObject, regular: 0, index: ind, location: AssignerFunctionLocation.AudioServer)
                    ;
                }
                    // Band 9, the highest middle band of ten, mirrors band 2 on page 1, with a
                    // high shelf in place of the low shelf.
                    page2Group
                        .AddFunction("ParametricEQTypeHighShelve", AssignerRegularity.PerRackObject, regular: 0, index: 9, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeConstantQ", AssignerRegularity.PerRackObject, regular: 0, index: 9, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeParametric", AssignerRegularity.PerRackObject, regular: 0, index: 9, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction("ParametricEQTypeLabel", AssignerRegularity.PerRackObject, regular: 0, index: 9, location: AssignerFunctionLocation.AudioServer)
                    ;
            }


            // Both branches return the same group variable: its id depends on type, and its
            // contents depend on whether type is Parametric6EQ.
            return group;
        }
    }
}
