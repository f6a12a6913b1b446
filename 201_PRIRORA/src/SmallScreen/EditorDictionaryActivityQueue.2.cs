/*
 * Builds the control-group tree for the small-screen display in one call to GeneratePlugin. A
 * local root group comes first, and every section is a ControlGroup made from EnableBitmap and a
 * section name, then filled with AddControl calls that name controls by dotted strings. Most
 * sections hang straight off the root. The insert pages, the A and B input sources, the EQ label
 * sets and the per-index mix group, VCA and bus detail groups sit one level lower. Many names are
 * built from prefix arrays and loops, so one string change renames a whole family of controls. The
 * numbers of mix group, VCA and bus detail groups come from categoryList, lockCount and
 * firstHandler, read when this method runs.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;


namespace SmallScreen
{
    partial class EditorDictionaryActivityQueue : GroupBuilder
    {
        /// <summary>
        /// Adds sections to the root in the order they are written below, and each section's
        /// controls in their listed order, with no branching other than the fixed-count and
        /// member-bounded loops.
        /// </summary>
        private void GeneratePlugin()
        {
            // Root of the tree: every group below is attached to smallScreenGroup either directly
            // or through a parent group, and the next six controls are added straight to it rather
            // than to a section group.
            ControlGroup smallScreenGroup = new ControlGroup(EnableBitmap("SmallScreen"));

            //Always on elements
            smallScreenGroup.AddControl("PrevChan");
            smallScreenGroup.AddControl("SelectedChannelType");
            smallScreenGroup.AddControl("SelectedChannelDisplay");
            smallScreenGroup.AddControl("ChannelName");
            smallScreenGroup.AddControl("NextChan");
            // This is the last control added directly to the root; from here on the root only
            // receives groups.
            smallScreenGroup.AddControl("Path.DSPDeallocated");
            
            //Insert A Group and BitmapMap******
            ControlGroup insertA = new ControlGroup(EnableBitmap("InsertA"));
            // Insert A takes two levels: InsertA goes on the root and InsertAPage goes inside it,
            // so the four slot and route controls live in the inner page group, not in InsertA
            // itself.
            smallScreenGroup.AddControlGroup(insertA);
            //Bitmap Page Calls
            ControlGroup insertAPage = new ControlGroup(EnableBitmap("InsertAPage"));
            insertA.AddControlGroup(insertAPage);
            //Bitmap page contents
            insertAPage.AddControl("InsertA.SelectedFX");
            insertAPage.AddControl("InsertASlot");
            insertAPage.AddControl("InsertASendRouteMade");
            insertAPage.AddControl("InsertAReturnRouteMade");

            //Insert B Group and BitmapMap******
            ControlGroup insertB = new ControlGroup(EnableBitmap("InsertB"));
            // Insert B repeats the Insert A layout with B in every name, so a layout change to one
            // insert needs the matching change in the other.
            smallScreenGroup.AddControlGroup(insertB);
            //Bitmap Page Calls
            ControlGroup insertBPage = new ControlGroup(EnableBitmap("InsertBPage"));
            insertB.AddControlGroup(insertBPage);
            //Bitmap page contents
            insertBPage.AddControl("InsertB.SelectedFX");
            insertBPage.AddControl("InsertBSlot");
            insertBPage.AddControl("InsertBSendRouteMade");
            insertBPage.AddControl("InsertBReturnRouteMade");
            //Parameters and bitmap picker for DelayAllpass selected******
            ControlGroup allpassDelayGroup = new ControlGroup(EnableBitmap("DelayAllPass"));

            // DelayAllPass keeps delay and allpass controls in one group, including both
            // DelaySelected and AllPassSelected; the AllPass, Delay and delay time and distance
            // groups further down hold their own, differently prefixed controls.
            smallScreenGroup.AddControlGroup(allpassDelayGroup);
            allpassDelayGroup.AddControl("DelayDisplay");
            allpassDelayGroup.AddControl("DelayDec");
            allpassDelayGroup.AddControl("DelayInc");
            allpassDelayGroup.AddControl("AllpassFDisplay");
            allpassDelayGroup.AddControl("AllpassFBar");
            allpassDelayGroup.AddControl("AllpassQDisplay");
            allpassDelayGroup.AddControl("AllpassQBar");
            allpassDelayGroup.AddControl("AllPassOrder");
            allpassDelayGroup.AddControl("AllPassPhi");
            allpassDelayGroup.AddControl("DelaySelected");
            allpassDelayGroup.AddControl("AllPassSelected");
            //Parameters and bitmap picker for Dynamics1 selected with Comp and Limiter buttons and groups******
            string dynamics = "Dynamics1";

            // The section bitmap name is built as "SmallScreen." plus dynamics, giving
            // SmallScreen.Dynamics1, while its controls use the bare Dynamics1 prefix, so changing
            // dynamics renames both together.
            ControlGroup dynamicsGroup = new ControlGroup(EnableBitmap("SmallScreen." + dynamics));
            smallScreenGroup.AddControlGroup(dynamicsGroup);

            // Each prefix ends in a dot so a parameter name can be appended directly, for example
            // Dynamics1.Comp. plus Threshold gives Dynamics1.Comp.Threshold.
            string[] dynamicsPath = { dynamics + ".Comp.", dynamics + ".Limiter."};

            // Comp and Limiter get identical control sets from this loop: 2 prefixes times 2
            // suffixes times 8 parameters give 32 controls, plus 5 switches per prefix, 42 in all.
            foreach(string compOrLimiter in dynamicsPath)
            {
                // Each parameter is added twice, once with .Real and once with .Label, so
                // Dynamics1.Comp.Threshold.Real and Dynamics1.Comp.Threshold.Label are separate
                // controls.
                string[] dynamicType = { ".Real", ".Label" };

                foreach (string real_label in dynamicType)
                {
                    dynamicsGroup.AddControl(compOrLimiter + "Threshold" + real_label)
                                          .AddControl(compOrLimiter + "Ratio" + real_label)
                                          .AddControl(compOrLimiter + "Knee" + real_label)
                                          .AddControl(compOrLimiter + "Attack" + real_label)
                                          .AddControl(compOrLimiter + "Hold" + real_label)
                                          .AddControl(compOrLimiter + "Release" + real_label)
                                          .AddControl(compOrLimiter + "FiltBandwidth" + real_label)
                                          .AddControl(compOrLimiter + "MakeUp" + real_label);

                }//end foreach real_label

                // The filter-type, external-key and auto make-up switches have no Real and Label
                // pair, so they are added once per prefix, outside the inner loop.
                dynamicsGroup.AddControl(compOrLimiter + "FiltTypeHp")
                             .AddControl(compOrLimiter + "FiltTypeLp")
                             .AddControl(compOrLimiter + "FiltTypeBp")
                             .AddControl(compOrLimiter + "UseExtKey")
                             .AddControl(compOrLimiter + "AutoMakeUp");
            
            }//end foreach compOrLimiter
            //DeEsser
            string[] deesserType = { ".Real", ".Label" };

            // The de-esser uses the same Real and Label pairing for its five parameters, 10
            // controls, then three unpaired switches; its FiltFreq pair goes in the dynamics group
            // itself, while the Comp, Limiter and Gate FiltFreq pairs go in the SwitchingFilters
            // group below.
            foreach (string real_label in deesserType)
            {
                dynamicsGroup.AddControl(dynamics + ".DeEsser.Threshold" + real_label)
                                     .AddControl(dynamics + ".DeEsser.Ratio" + real_label)
                                     .AddControl(dynamics + ".DeEsser.Knee" + real_label)
                                     .AddControl(dynamics + ".DeEsser.FiltFreq" + real_label)
                                     .AddControl(dynamics + ".DeEsser.FiltBandwidth" + real_label);
            }//end foreach real_label

            dynamicsGroup.AddControl(dynamics + ".DeEsser.FiltTypeHp")
                         .AddControl(dynamics + ".DeEsser.FiltTypeBp")
                         .AddControl(dynamics + ".DeEsser.SplitMode");

            //Gate
            string[] gateType = { ".Real", ".Label" };

            // Gate parameters follow the same pattern: 7 parameters times 2 suffixes give 14
            // controls, and Gate.Ratio is added only once, among the unpaired controls that
            // follow.
            foreach (string real_label in gateType)
            {
                dynamicsGroup.AddControl(dynamics + ".Gate.Threshold" + real_label)
                                          .AddControl(dynamics + ".Gate.Depth" + real_label)
                                          .AddControl(dynamics + ".Gate.Knee" + real_label)
                                          .AddControl(dynamics + ".Gate.Attack" + real_label)
                                          .AddControl(dynamics + ".Gate.Hold" + real_label)
                                          .AddControl(dynamics + ".Gate.Release" + real_label)
                                          .AddControl(dynamics + ".Gate.FiltBandwidth" + real_label);
            }//end foreach real_label

            dynamicsGroup.AddControl(dynamics + ".Gate.In")
                                      .AddControl(dynamics + ".Gate.Ratio")
                                      .AddControl(dynamics + ".Gate.FiltTypeHp")
                                      .AddControl(dynamics + ".Gate.FiltTypeLp")
                                      .AddControl(dynamics + ".Gate.FiltTypeBp")
                                      .AddControl(dynamics + ".Gate.InvertMode")
                                      .AddControl(dynamics + ".Gate.UseExtKey")
                                      .AddControl(dynamics + ".Gate.GainMeter");

            // Section-level controls, the in switches, the shared gain meter and the mode
            // selectors, sit directly in the dynamics group outside the Comp, Limiter, DeEsser and
            // Gate name blocks.
            dynamicsGroup.AddControl(dynamics + ".CompLimIn")
                                      .AddControl(dynamics + ".DeEsserIn")
                                      .AddControl(dynamics + ".CompLimDeEssGainMeter")
                                      .AddControl(dynamics + ".LimiterMode")
                                      .AddControl(dynamics + ".DeEsserMode");

            dynamicsGroup.AddControl(dynamics + ".CompPeak")
                                      .AddControl(dynamics + ".GatePeak")
                                      .AddControl(dynamics + ".GateExp")
                                      .AddControl(dynamics + ".CompFilters")
                                      .AddControl(dynamics + ".GateFilters");

            //Comp/Gate filter frequency switching bitmaps
            ControlGroup knee = new ControlGroup(EnableBitmap("SmallScreen." + dynamics + ".SwitchingFilters"));
            // The SwitchingFilters group is nested inside the dynamics group, not the root, and
            // receives only the FiltFreq controls of Comp, Limiter and Gate.
            dynamicsGroup.AddControlGroup(knee);

            string[] filterPath = { dynamics + ".Comp.", dynamics + ".Limiter." };

            // Same prefix pattern as the Comp and Limiter loop: 2 prefixes times .Real and .Label
            // give 4 controls, such as Dynamics1.Limiter.FiltFreq.Label.
            foreach (string filt in filterPath)
            {
                string[] filterType = { ".Real", ".Label" };
                foreach (string real_label in filterType)
                {
                    knee.AddControl(filt + "FiltFreq" + real_label);
                }//end foreach real_label
            }//end foreach filt

            string[] gateKneeType = { ".Real", ".Label" };
            // Adds the gate's two FiltFreq controls, which brings the nested group to 6 controls.
            foreach (string real_label in gateKneeType)
            {
                knee.AddControl(dynamics + ".Gate.FiltFreq" + real_label);
            }//end foreach real_label

            //Comp/Gate Transfer Functions
            ControlGroup compGraph = new ControlGroup(EnableBitmap("CompGraph"));
            // The transfer-function graphs use the literal prefix DynamicsSection rather than the
            // dynamics variable, so changing dynamics does not rename these controls.
            smallScreenGroup.AddControlGroup(compGraph);

            string tfPath;
            tfPath = "DynamicsSection.Comp." ;
            // Six comp graph controls; the gate graph below drops SelectRatio and MakeUpGain, adds
            // SelectDepth, Depth and InvertMode, and keeps Ratio without a matching select
            // control.
            compGraph.AddControl(tfPath + "TransferFunction.SelectThreshold")
                     .AddControl(tfPath + "TransferFunction.Threshold")
                     .AddControl(tfPath + "TransferFunction.Knee")
                     .AddControl(tfPath + "TransferFunction.SelectRatio")
                     .AddControl(tfPath + "TransferFunction.Ratio")
                     .AddControl(tfPath + "TransferFunction.MakeUpGain");

            //Gate Transfer Function
            ControlGroup gateGraph = new ControlGroup(EnableBitmap("GateGraph"));
            smallScreenGroup.AddControlGroup(gateGraph);

            string tfPath2;
            tfPath2 = "DynamicsSection.Gate.";
            gateGraph.AddControl(tfPath2 + "TransferFunction.SelectThreshold")
                     .AddControl(tfPath2 + "TransferFunction.Threshold")
                     .AddControl(tfPath2 + "TransferFunction.Knee")
                     .AddControl(tfPath2 + "TransferFunction.SelectDepth")
                     .AddControl(tfPath2 + "TransferFunction.Depth")
                     .AddControl(tfPath2 + "TransferFunction.Ratio")
                     .AddControl(tfPath2 + "TransferFunction.InvertMode");

            //AllPass bitmaps
            ControlGroup allPassGroup = new ControlGroup(EnableBitmap("AllPass"));
            // This group holds the AllPass-prefixed controls, apart from the unprefixed Allpass
            // and AllPass controls already placed in DelayAllPass.
            smallScreenGroup.AddControlGroup(allPassGroup);
            allPassGroup.AddControl("AllPass.AllPassInLed")
                        .AddControl("AllPass.AllPassGraphDisplay")
                        .AddControl("AllPass.AllPassSelected")
                        .AddControl("AllPass.AllPassFreqThumb")
                        .AddControl("AllPass.AllPassQThumb")
                        .AddControl("AllPass.AllPassFreq")
                        .AddControl("AllPass.AllPassQ")
                        .AddControl("AllPass.SecondOrderLed");

            //Delay bitmaps
            ControlGroup delayGroup = new ControlGroup(EnableBitmap("Delay"));
            smallScreenGroup.AddControlGroup(delayGroup);
            delayGroup.AddControl("Delay.DelayInLed")
                        .AddControl("Delay.SelectDelayThumb")
                        .AddControl("Delay.DelayThumb")
                        .AddControl("Delay.DelayLabel");

            //Delay Time Control bitmaps
            ControlGroup delayTimeGroup = new ControlGroup(EnableBitmap("DelayTimeCtrl"));
            // The time and distance delay groups are root-level siblings with the same two control
            // names, differing only in the DelayTimeCtrl or DelayDistanceCtrl prefix.
            smallScreenGroup.AddControlGroup(delayTimeGroup);
            delayTimeGroup.AddControl("DelayTimeCtrl.Delay")
                        .AddControl("DelayTimeCtrl.TimeDistanceUnits");

            //Delay Distance Control bitmaps
            ControlGroup delayDistanceGroup = new ControlGroup(EnableBitmap("DelayDistanceCtrl"));
            smallScreenGroup.AddControlGroup(delayDistanceGroup);
            delayDistanceGroup.AddControl("DelayDistanceCtrl.Delay")
                        .AddControl("DelayDistanceCtrl.TimeDistanceUnits");

            //BayFullEQ selected bitmaps
            ControlGroup bayFullEQ = new ControlGroup(EnableBitmap("BayFullEQ"));
            smallScreenGroup.AddControlGroup(bayFullEQ);
            //Filter controls, LP x3, HP x3
            bayFullEQ.AddControl("HP24db").AddControl("HP18db").AddControl("HP12db")
                         .AddControl("LP24db").AddControl("LP18db").AddControl("LP12db");

            // Each of the four bands gets a select, six controls passed with the band number as
            // the named argument i, and an in switch with its number in the name; band 2, for
            // example, adds BayFullEq.BandSelect2, BayFullEq.BandFrequency with i: 2, and
            // BayFullEq.BandIn2.
            bayFullEQ.AddControl("BayFullEq.EQInLed")
                         .AddControl("BayFullEq.FilterInLed")
                         .AddControl("BayFullEq.DisplayHPFGraph")
                         .AddControl("BayFullEq.DisplayLPFGraph")
                         .AddControl("BayFullEq.DisplayBand1Graph")
                         .AddControl("BayFullEq.DisplayBand2Graph")
                         .AddControl("BayFullEq.DisplayBand3Graph")
                         .AddControl("BayFullEq.DisplayBand4Graph")
                         .AddControl("BayFullEq.BandSelect1")
                         .AddControl("BayFullEq.BandFrequency", i: 1)
                         .AddControl("BayFullEq.BandGain", i: 1)
                         .AddControl("BayFullEq.BandQ", i: 1)
                         .AddControl("BayFullEq.BandFreqDisplay", i: 1)
                         .AddControl("BayFullEq.BandGainDisplay", i: 1)
                         .AddControl("BayFullEq.BandQDisplay", i: 1)
                         .AddControl("BayFullEq.BandIn1")
                         .AddControl("BayFullEq.BandSelect2")
                         .AddControl("BayFullEq.BandFrequency", i: 2)
                         .AddControl("BayFullEq.BandGain", i: 2)
                         .AddControl("BayFullEq.BandQ", i: 2)
                         .AddControl("BayFullEq.BandFreqDisplay", i: 2)
                         .AddControl("BayFullEq.BandGainDisplay", i: 2)
                         .AddControl("BayFullEq.BandQDisplay", i: 2)
                         .AddControl("BayFullEq.BandIn2")
                         .AddControl("BayFullEq.BandSelect3")
                         .AddControl("BayFullEq.BandFrequency", i: 3)
                         .AddControl("BayFullEq.BandGain", i: 3)
                         .AddControl("BayFullEq.BandQ", i: 3)
                         .AddControl("BayFullEq.BandFreqDisplay", i: 3)
                         .AddControl("BayFullEq.BandGainDisplay", i: 3)
                         .AddControl("BayFullEq.BandQDisplay", i: 3)
                         .AddControl("BayFullEq.BandIn3")
                         .AddControl("BayFullEq.BandSelect4")
                         .AddControl("BayFullEq.BandFrequency", i: 4)
                         .AddControl("BayFullEq.BandGain", i: 4)
                         .AddControl("BayFullEq.BandQ", i: 4)
                         .AddControl("BayFullEq.BandFreqDisplay", i: 4)
                         .AddControl("BayFullEq.BandGainDisplay", i: 4)
                         .AddControl("BayFullEq.BandQDisplay", i: 4)
                         .AddControl("BayFullEq.BandIn4")
                         .AddControl("BayFullEq.HPFSelect")
                         .AddControl("BayFullEq.HPFFrequency")
                         .AddControl("BayFullEq.HPFDisplay")
                         .AddControl("BayFullEq.HPFIn")
                         .AddControl("BayFullEq.LPFSelect")
                         .AddControl("BayFullEq.LPFFrequency")
                         .AddControl("BayFullEq.LPFDisplay")
                         .AddControl("BayFullEq.LPFIn");

            // One shared label group for the frequency, gain and Q labels is nested in bayFullEQ
            // before the four per-band label groups.
            ControlGroup ssbayFullEQLabels = new ControlGroup(EnableBitmap("SSBayFullEQLabels"));
            bayFullEQ.AddControlGroup(ssbayFullEQLabels);
            ssbayFullEQLabels.AddControl("BayFullEq.EQFreqLabel")
                     .AddControl("BayFullEq.EQGainLabel")
                     .AddControl("BayFullEq.EQQLabel");

            // Builds one label group per band, i from 1 to 4 inclusive; for i = 3 the bitmap name
            // is SSBayFullEQLabels3 and the controls start with BayFullEq.BandB3, such as
            // BayFullEq.BandB3FilterType.
            for (int i = 1; i <= 4; i++)
            {
                ControlGroup ssbayLabels = new ControlGroup(EnableBitmap("SSBayFullEQLabels" + i));
                bayFullEQ.AddControlGroup(ssbayLabels);
                ssbayLabels.AddControl("BayFullEq.BandB"+i+"FilterType")
                           .AddControl("BayFullEq.BandB"+i+"Type1")
                           .AddControl("BayFullEq.BandB" + i + "Type2")
                           .AddControl("BayFullEq.BandB" + i + "Type3");
            }
            //PanNameDetails
            ControlGroup panNameDetails = new ControlGroup(EnableBitmap("PanNameDetails"));
            // Pan name and pan details are separate root-level groups, and only the channel format
            // control sits with the name.
            smallScreenGroup.AddControlGroup(panNameDetails);
            panNameDetails.AddControl("Pan.ChannelFormat");

            ControlGroup panDetails = new ControlGroup(EnableBitmap("PanDetails"));
            smallScreenGroup.AddControlGroup(panDetails);
            // Values, their labels, reset and LFE switches, graph controls and the PanTo presets
            // all share this one group.
            panDetails.AddControl("Pan.LeftRight");
            panDetails.AddControl("Pan.Width");
            panDetails.AddControl("Pan.Divergence");
            panDetails.AddControl("Pan.FrontRear");
            panDetails.AddControl("Pan.Depth");
            panDetails.AddControl("Pan.LfeGain");
            panDetails.AddControl("Pan.LeftRightLabel");
            panDetails.AddControl("Pan.WidthLabel");
            panDetails.AddControl("Pan.DivergenceLabel");
            panDetails.AddControl("Pan.FrontRearLabel");
            panDetails.AddControl("Pan.DepthLabel");
            panDetails.AddControl("Pan.LfeGainLabel");
            panDetails.AddControl("Pan.PanReset");
            panDetails.AddControl("Pan.PanFeedLfeOnly");
            panDetails.AddControl("Pan.GraphLeftRight");
            panDetails.AddControl("Pan.GraphWidth");
            panDetails.AddControl("Pan.GraphFrontRear");
            panDetails.AddControl("Pan.GraphDepth");
            panDetails.AddControl("Pan.PanToLeft");
            panDetails.AddControl("Pan.PanToCentre");
            panDetails.AddControl("Pan.PanToRight");

            //ChannelInputDetail.AB
            ControlGroup channelInputAB = new ControlGroup(EnableBitmap("ChannelInputDetails.AB"));
            // ChannelInputDetails.AB adds no controls of its own; its A and B source groups are
            // nested inside it, each with its own in switch and pre-trim solo.
            smallScreenGroup.AddControlGroup(channelInputAB);
            //ChannelInputDetail.SourceAIn
            ControlGroup channelInputSourceAIn = new ControlGroup(EnableBitmap("ChannelInputDetails.SourceAIn"));
            channelInputAB.AddControlGroup(channelInputSourceAIn);
            channelInputSourceAIn.AddControl("ChannelInput.SourceAIn")
                                 .AddControl("ChannelInput.PreTrimSoloA");
            //ChannelInputDetail.SourceBIn
            ControlGroup channelInputSourceBIn = new ControlGroup(EnableBitmap("ChannelInputDetails.SourceBIn"));
            channelInputAB.AddControlGroup(channelInputSourceBIn);
            channelInputSourceBIn.AddControl("ChannelInput.SourceBIn")
                                 .AddControl("ChannelInput.PreTrimSoloB");
            //ChannelInputDetail.Digital
            ControlGroup channelInputDigital = new ControlGroup(EnableBitmap("ChannelInputDetails.Digital"));
            // The Digital and PerSource groups are attached to the root, not to the AB group, so
            // they sit beside it rather than under it.
            smallScreenGroup.AddControlGroup(channelInputDigital);
            channelInputDigital.AddControl("ChannelInput.Trim")
                               .AddControl("ChannelInput.TrimLabel")
                               .AddControl("ChannelInput.TrimSolo")
                               .AddControl("ChannelInput.Polarity")
                               .AddControl("ChannelInput.MonoLeft")
                               .AddControl("ChannelInput.MonoRight")
                               .AddControl("ChannelInput.MonoLeftAndRight")
                               .AddControl("ChannelInput.LeftRightReverse")
                               .AddControl("ChannelInput.Balance")
                               .AddControl("ChannelInput.BalanceDisplay");
            //ChannelInputDetail.PerSource
            ControlGroup channelInputDetailPer = new ControlGroup(EnableBitmap("ChannelInputDetails.PerSource"));
            smallScreenGroup.AddControlGroup(channelInputDetailPer);
            channelInputDetailPer.AddControl("ChannelInput.Gain")
                                 .AddControl("ChannelInput.GainLabel")
                                 .AddControl("ChannelInput.Pad")
                                 .AddControl("ChannelInput.PhantomPower")
                                 .AddControl("ChannelInput.GainShare")
                                 .AddControl("ChannelInput.Attention")
                                 .AddControl("ChannelInput.AttentionClearAll")
                                 .AddControl("ChannelInput.Family")
                                 .AddControl("ChannelInput.Audition")
                                 .AddControl("ChannelInput.Mic")
                                 .AddControl("ChannelInput.HpfLimiter");
            //TalkBackInputDetail
            string[] channelInputABString = new string[] { "A", "B" };
            // i takes 0 and 1 to index channelInputABString; i = 0 gives the group
            // TalkbackInputDetailsA with controls such as TalkbackInput.A.Trim, and i = 1 gives
            // the B versions, 18 controls each.
            for (int i = 0; i < 2; i++)
            {
                ControlGroup talkbackDetailInfo = new ControlGroup(EnableBitmap("TalkbackInputDetails" + channelInputABString[i]));
                smallScreenGroup.AddControlGroup(talkbackDetailInfo);
                talkbackDetailInfo.AddControl("TalkbackInput." + channelInputABString[i] + ".InOut")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".Trim")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".TrimDisplay")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".TrimSolo")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".Polarity")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".Gain")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".GainDisplay")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".GainShare")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".HighSensitivity")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".Pad")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".HpfIn")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".PhantomPower")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".Attention")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".AttentionClearAll")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".Family")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".Audition")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".Limiter")
                                  .AddControl("TalkbackInput." + channelInputABString[i] + ".Mic");
            }//end talkback Detail A and B
            //SoloChannelInputDetail
            ControlGroup soloChannelInputDetail = new ControlGroup(EnableBitmap("SoloChanInputDetails"));
            smallScreenGroup.AddControlGroup(soloChannelInputDetail);
            // The solo channel input group gets its trim and polarity controls first, then six
            // external selects, then three input-choice controls.
            soloChannelInputDetail.AddControl("SoloChanInput.Trim")
                                  .AddControl("SoloChanInput.TrimDisplay")
                                  .AddControl("SoloChanInput.TrimSolo")
                                  .AddControl("SoloChanInput.Polarity");
            

            // Adds SoloChanInput.SelExt1 through SoloChanInput.SelExt6, because the bound is
            // inclusive.
            for (int i = 1; i <= 6; i++)//SelExt1 thru 6
                soloChannelInputDetail.AddControl("SoloChanInput.SelExt" + i);

            soloChannelInputDetail.AddControl("SoloChanInput.ExtInputSelect")
                                  .AddControl("SoloChanInput.DirectInputSum")
                                  .AddControl("SoloChanInput.DefaultInputSelect");
            //MixGroupDetails
            ControlGroup mgDetails = new ControlGroup(EnableBitmap("MGDetails"));
            smallScreenGroup.AddControlGroup(mgDetails);
            // Builds one nested group per index from 1 to categoryList inclusive, and none if
            // categoryList is zero or negative. Every group gets the same four control names, so
            // the index reaches only EnableBitmap through its second argument.
            for (int i = 1; i <= categoryList; i++)
            {
                ControlGroup detailMixGroup = new ControlGroup(EnableBitmap("MGDetailGroup", i));
                mgDetails.AddControlGroup(detailMixGroup);

                detailMixGroup.AddControl("MGDetails.SelectButton")
                              .AddControl("MGDetails.Name")
                              .AddControl("MGDetails.InOutButton")
                              .AddControl("MGDetails.ButtonLabel");
            }

            // The Safe group is added after the indexed groups as one more child of mgDetails,
            // with each control name prefixed Safe.
            ControlGroup mgSafeDetails = new ControlGroup(EnableBitmap("MGDetails.Safe"));
            mgDetails.AddControlGroup(mgSafeDetails);
            mgSafeDetails.AddControl("Safe.MGDetails.SelectButton")
                         .AddControl("Safe.MGDetails.Name")
                         .AddControl("Safe.MGDetails.InOutButton")
                         .AddControl("Safe.MGDetails.ButtonLabel");

            //VCADetails
            ControlGroup vcaDetails = new ControlGroup(EnableBitmap("VCADetails"));
            smallScreenGroup.AddControlGroup(vcaDetails);
            // Same pattern as the mix group details, with the count taken from lockCount and the
            // group bitmap from VCADetailGroup with the index.
            for (int i = 1; i <= lockCount; i++)
            {
                ControlGroup detailVCAGroup = new ControlGroup(EnableBitmap("VCADetailGroup", i));
                vcaDetails.AddControlGroup(detailVCAGroup);

                detailVCAGroup.AddControl("VCADetails.SelectButton")
                              .AddControl("VCADetails.Name")
                              .AddControl("VCADetails.InOutButton")
                              .AddControl("VCADetails.ButtonLabel");
            }
            // These paging controls go straight into vcaDetails, after the indexed groups, not
            // into any one of them.
            vcaDetails.AddControl("VcaBayPagesInput")
                      .AddControl("VcaBayPaging")
                      .AddControl("VcaMaxPaths");

            //Fader Control
            ControlGroup faderControl = new ControlGroup(EnableBitmap("FaderControl"));
            smallScreenGroup.AddControlGroup(faderControl);
            // All fader gain, dim, solo and mute controls share one root-level group, including
            // the two solo values and their feed-point cycle controls.
            faderControl.AddControl("FaderControl.GainValue")
                        .AddControl("FaderControl.Gain")
                        .AddControl("FaderControl.SelectGain")
                        .AddControl("FaderControl.ResetButton")
                        .AddControl("FaderControl.DimLevel")
                        .AddControl("FaderControl.DimValue")
                        .AddControl("FaderControl.DimPanelSwitch")
                        .AddControl("FaderControl.SipIso")
                        .AddControl("FaderControl.Sip")
                        .AddControl("FaderControl.Solo")
                        .AddControl("FaderControl.Mute")
                        .AddControl("FaderControl.MuteSafe")
                        .AddControl("FaderControl.Solo1Value")
                        .AddControl("FaderControl.Solo2Value")
                        .AddControl("FaderControl.CycleSolo1FeedPoint")
                        .AddControl("FaderControl.CycleSolo2FeedPoint")
                        .AddControl("FaderControl.FaderAutoSoloDim");

            //Ralvodor control
            ControlGroup ssRalvodorControl = new ControlGroup(EnableBitmap("SsRalvodorControl"));
            smallScreenGroup.AddControlGroup(ssRalvodorControl);
            // Holds the path control and path colour in one small root-level group.
            ssRalvodorControl.AddControl("SsRalvodorControl.PathRalvodor")
                             .AddControl("SsRalvodorControl.PathColour");

            //Aux, Stem, Master Details
            string[] masterName = { "Aux", "Stem", "Master" };
            // Aux, Stem and Master each get the same layout from this loop, with the name as
            // prefix: for Stem the group is StemDetails, its children use StemDetailGroup with
            // indices 1 to firstHandler, and controls are named like StemDetail.Format.
            foreach (string name in masterName)
            {
                ControlGroup detailGroup = new ControlGroup(EnableBitmap(name + "Details"));
                smallScreenGroup.AddControlGroup(detailGroup);

                // The detail group count comes from firstHandler, inclusive, and is the same for
                // all three names; a value of zero or less leaves each details group empty.
                for (int i = 1; i <= firstHandler; i++)
                {
                    ControlGroup detailMaster = new ControlGroup(EnableBitmap(name + "DetailGroup", i));
                    detailGroup.AddControlGroup(detailMaster);

                    detailMaster.AddControl(name + "Detail.Format")
                                .AddControl(name + "Detail.InButton")
                                .AddControl(name + "Detail.Value")
                                .AddControl(name + "Detail.ValueDisplay")
                                .AddControl(name + "Detail.Title")
                                .AddControl(name + "Detail.FuncType");
                }
                //Function Selects
                ControlGroup selectsDetail = new ControlGroup(EnableBitmap(name + "Selects"));
                // The selects group is attached to the root, not to the details group just built,
                // so each name adds two root-level groups, six in all.
                smallScreenGroup.AddControlGroup(selectsDetail);

                // The navigation names join name and Navigation with no dot, giving for example
                // AuxNavigation.BusNavigationPanel.FullAndDryPaging, while the select controls use
                // name plus Detail.
                selectsDetail.AddControl(name + "Detail.SelectGain")
                  .AddControl(name + "Detail.SelectPan")
                  .AddControl(name + "Detail.SelectDivergence")
                  .AddControl(name + "Detail.SelectWidth")
                  .AddControl(name + "Detail.SelectFrontRear")
                  .AddControl(name + "Detail.SelectDepth")
                  .AddControl(name + "Detail.SelectLfeGain")
                  .AddControl(name + "Navigation.BusNavigationPanel.FullAndDryPaging")
                  .AddControl(name + "Navigation.BusNavigationPanel.FullPagesSelectable")
                  .AddControl(name + "Navigation.BusNavigationPanel.DryPagesSelectable")
                  .AddControl(name + "Navigation.BusNavigationPanel.FullNumRegulars")
                  .AddControl(name + "Navigation.BusNavigationPanel.DryNumRegulars")
                  .AddControl(name + "Navigation.BusNavigationPanel.NavigationLabels");
            }//end foreach masterName
        }//end GeneratePlugin()
    }//end class
}//end namespace
