/*
 * Sets up the overview screen's assignment layout by overriding the two build steps of
 * ConfigSerializer. The control-group step makes one group for each of the 41 banks and each
 * auxiliary id, each with twenty named controls, plus a bay group that holds each bank's
 * group-name control. The function-group step builds a blank group and one group per channel id,
 * each with twenty pages whose count and order line up with the twenty control names. Wherever a
 * channel lacks a capability, queryID fills the slot so later positions do not shift. A bay
 * function group adds one bank-name page per bank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssignerGroups;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace OverviewScreen
{
    internal class DirectoryType : ConfigSerializer
    {
        /// <summary>
        /// The bank count also bounds the bay loops, so the per-bank controls, the group names and
        /// the bank-name pages all run from 1 to 41.
        /// </summary>
        private const Byte NumChannelBanks = 41;
        private const Byte NumAux = 12;

        public DirectoryType()
        {
        }

        protected override void BuildControlGroups()
        {
            for (Int32 i = 1; i <= NumChannelBanks; i++)
            {
                // D2 pads the bank number to two digits, so bank 1 gives OverviewBank01 and bank
                // 41 gives OverviewBank41.
                var rootName = $"OverviewBank{i:D2}";

                // The ids come from ToggleControl over the SecondaryMonitoring range 1 to NumAux,
                // so each bank gets one group per id, and every one of those groups uses the same
                // control names under that bank's root.
                foreach (var id in ToggleControl(AssignerRegularity.SecondaryMonitoring, 1, NumAux))
                {
                    var builder = new AspectToken(id.PublishClient(rootName));

                    // The next twenty names are added in a fixed order, and the function pages
                    // built per channel follow that same order.
                    builder.ExtractTextFile(rootName + ".OverviewDualLeds");
                    builder.ExtractTextFile(rootName + ".OverviewSignalMeter");
                    builder.ExtractTextFile(rootName + ".OverviewPhantomLed");
                    builder.ExtractTextFile(rootName + ".OverviewPhantomLedTB");
                    builder.ExtractTextFile(rootName + ".OverviewPhaseLed");
                    builder.ExtractTextFile(rootName + ".OverviewPhaseLedTB");
                    builder.ExtractTextFile(rootName + ".OverviewChannelShortName");
                    builder.ExtractTextFile(rootName + ".OverviewChannelColor");
                    builder.ExtractTextFile(rootName + ".OverviewFader");
                    builder.ExtractTextFile(rootName + ".OverviewCompressorMeter");
                    builder.ExtractTextFile(rootName + ".OverviewGateMeter");
                    builder.ExtractTextFile(rootName + ".OverviewGateMeterIn");
                    builder.ExtractTextFile(rootName + ".OverviewInsert1");
                    builder.ExtractTextFile(rootName + ".OverviewInsert2");
                    builder.ExtractTextFile(rootName + ".OverviewSolo");
                    builder.ExtractTextFile(rootName + ".OverviewMute");

                    builder.ExtractTextFile(rootName + ".OverviewBarVisibility");
                    builder.ExtractTextFile(rootName + ".OverviewBarSelect");
                    builder.ExtractTextFile(rootName + ".OverviewMeterExpanded");
                    builder.ExtractTextFile(rootName + ".DSPDeallocated");
                }
            }

            // A single bay-level group that holds every bank's group-name control, added once per
            // bank in bank order.
            var grp = new AspectToken(new ControlGroupId("OverviewBay", AssignerRegularity.DirectMonitoring, 2, 0));
            for (Int32 i = 1; i <= NumChannelBanks; i++)
            {
                grp.ExtractTextFile($"OverviewBank{i:D2}.OverviewGroupName");
            }
        }

        protected override void BuildFunctionGroups()
        {
            //Build the blank channel function 
            var builder = new DomainService("BlankOverviewFunctions", AssignerRegularity.PreferenceInput);
            // The blank group has twenty pages: sixteen queryID fillers, then sessionCache,
            // queryID and two more sessionCache. That is the same count as the per-channel groups.
            for (Int32 i = 0; i < 16; i++)
            {
                builder.AttachPage(queryID);
            }
            builder.AttachPage(sessionCache);

            builder.AttachPage(queryID);
            builder.AttachPage(sessionCache);
            builder.AttachPage(sessionCache);

            // SelectMany flattens the list that ExtractPackage returns for each regularity into
            // one sequence of channel ids.
            var channelIds = StubQueueAspectToken.ExtractPackage.SelectMany(ExtractPackage);

            foreach (var id in channelIds)
            {
                var grp = new DomainService(id.PublishClient("OverviewFunctions"));
                var regularity = id.Regularity;
                var regular = id.Regular;
                // Page 1 depends on the regularity: activeFont when DeployReference holds,
                // otherwise sessionCache.
                grp.AttachPage(StubQueueAspectToken.DeployReference(regularity) ? activeFont : sessionCache);

                // Page 2 lines up with OverviewSignalMeter: a meter when SearchMenu holds,
                // otherwise a filler.
                if (StubQueueAspectToken.SearchMenu(regularity))
                    grp.AttachPage("Meter", location: AssignerFunctionLocation.Control);
                else
                    grp.AttachPage(queryID);

                // Pages 3 and 4 line up with the phantom LED pair. There are three outcomes, and
                // each one adds exactly two pages: a single phantom page plus a filler, phantom
                // pages 1 and 2, or two fillers.
                if (StubQueueAspectToken.FreeMenu(regularity))
                {
                    grp.AttachPage("PhantomPower", location: AssignerFunctionLocation.Control);
                    grp.AttachPage(queryID);
                }
                else if (StubQueueAspectToken.DeployReference(regularity))
                {
                    grp.AttachPage("PhantomPower", location: AssignerFunctionLocation.Control, pageNumber: 1);
                    grp.AttachPage("PhantomPower", location: AssignerFunctionLocation.Control, pageNumber: 2);
                }
                else
                {
                    grp.AttachPage(queryID);
                    grp.AttachPage(queryID);
                }

                // Pages 5 and 6 line up with the phase LED pair. The same two-page rule applies
                // here, with paged polarity when DeployReference also holds.
                if (StubQueueAspectToken.IncreaseStore(regularity))
                {
                    if (StubQueueAspectToken.DeployReference(regularity))
                    {
                        grp.AttachPage("InputPolarity", location: AssignerFunctionLocation.Control, pageNumber: 1);
                        grp.AttachPage("InputPolarity", location: AssignerFunctionLocation.Control, pageNumber: 2);
                    }
                    else
                    {
                        grp.AttachPage("InputPolarity", location: AssignerFunctionLocation.Control);
                        grp.AttachPage(queryID);
                    }
                }
                else
                {
                    grp.AttachPage(queryID);
                    grp.AttachPage(queryID);
                }
                // Pages 7 to 9 are added for every channel, with no capability check.
                grp.AttachPage("PathLabel", location: AssignerFunctionLocation.Control);
                grp.AttachPage("PathColourLed", location: AssignerFunctionLocation.Control);
                grp.AttachPage("FaderGain", location: AssignerFunctionLocation.Control);

                // Pages 10 to 12 are the compressor and gate meters, or three fillers.
                if(StubQueueAspectToken.SelectDirectory(regularity))
                {
                    grp.AttachPage("CompMeter", location: AssignerFunctionLocation.Control);
                    grp.AttachPage("GateStatusMeter", location: AssignerFunctionLocation.Control);
                    grp.AttachPage("GateIn", location: AssignerFunctionLocation.Control);
                }
                else
                {
                    grp.AttachPage(queryID);
                    grp.AttachPage(queryID);
                    grp.AttachPage(queryID);
                }

                // Pages 13 and 14 are the two insert pages, or two fillers.
                if(StubQueueAspectToken.NavigateDirectory(regularity))
                {
                    grp.AttachPage("InsertInA", location: AssignerFunctionLocation.Control);
                    grp.AttachPage("InsertInB", location: AssignerFunctionLocation.Control);
                }
                else
                {
                    grp.AttachPage(queryID);
                    grp.AttachPage(queryID);
                }

                // Page 15 is the solo slot. The LatchToMomentarySwitch built here targets
                // "Momentary.Solo", which both branches below then use.
                if (StubQueueAspectToken.ExtractGroup(regularity))
                {
                    new LatchToMomentarySwitch("Solo", regularity, regular, 0, "Momentary.Solo");
                    if (StubQueueAspectToken.ConnectView(regularity))
                    {
                        // When ConnectView holds, the page is the combined function from a
                        // TwoToOneSwitch. It joins the channel's momentary solo and the press-hold
                        // SIP control under CombinedSoloSIP, and uses SoloInPlaceEnable as the
                        // preference input.
                        grp.AttachPage(
                            new TwoToOneSwitch(
                                new NetworkFunctionId("Momentary.Solo", regularity, regular, 0, AssignerFunctionLocation.Driver),
                                new NetworkFunctionId("PressHold.SIP", regularity, regular, 0, AssignerFunctionLocation.Control),
                                new FunctionId("CombinedSoloSIP", regularity, regular),
                                new NetworkFunctionId("SoloInPlaceEnable", AssignerRegularity.PreferenceInput, 0, 0, AssignerFunctionLocation.Control)
                            ).CombinedSwitchFunction.Id
                        );
                    }
                    else
                    {
                        grp.AttachPage("Momentary.Solo", location: AssignerFunctionLocation.Driver);
                    }
                }
                else
                {
                    grp.AttachPage(queryID);
                }
                // Pages 16 to 19 are the same for every channel: mute, activeFont, the shared
                // master-selected function, and the expanded-meter function.
                grp.AttachPage("FaderMute", location: AssignerFunctionLocation.Control);
                grp.AttachPage(activeFont);
                grp.AttachPage("IsMasterSelectedPath", location: AssignerFunctionLocation.Shared);
                // Unlike the other pages, this one is given an explicit PreferenceInput regularity
                // with zero indexes, rather than being tied to this channel.
                grp.AttachPage("OverviewMeterExpanded", AssignerRegularity.PreferenceInput, 0, 0, location: AssignerFunctionLocation.Host);
                // Page 20 lines up with DSPDeallocated: the control when SearchMenu holds,
                // otherwise a filler.
                if (StubQueueAspectToken.SearchMenu(regularity))
                    grp.AttachPage("DSPDeallocated", location: AssignerFunctionLocation.Control);
                else
                    grp.AttachPage(queryID);
            }

            //Bay Functions
            var bayGrp = new DomainService(new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.PreferenceInput));

            for (Int32 n = 1; n <= NumChannelBanks; n++)
            {
                // Bank n gets page number n, so bank 1 is page 1 and bank 41 is page 41. This
                // matches the order of the group-name controls in the bay control group.
                bayGrp.AttachPage("OverviewNoPadding.BankName", AssignerRegularity.MixBusPanAndAutomation, 0, pageNumber: n, location: AssignerFunctionLocation.Driver);
            }
        }

        /// <summary>
        /// Wraps the AttachPage overload that takes a regularity plus two null arguments and zero,
        /// so its signature fits SelectMany above.
        /// </summary>
        private static IEnumerable<DriveTable> ExtractPackage(AssignerRegularity regularity)
        {
            return AttachPage(regularity, null, null, 0);
        }
    }
}
