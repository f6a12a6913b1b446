using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRIRORA.UIConfig
{
    /// <summary>
    /// Fills the sets from the settings file PathRegularityConfig.cfg: the one in the config folder
    /// (SystemFilePaths.ConfigFileDir), else the copy that ships beside this assembly. Each line names a
    /// set and, after '=', its regularities; "movableProcessingElements.PerChan = EQ Delay" gives the
    /// processing elements a regularity may reorder. '#' starts a comment; a set the file leaves out is empty.
    /// </summary>
    public static partial class PathRegularityConfig
    {
        public const string SettingsFileName = "PathRegularityConfig.cfg";

        public static string SettingsFilePath
        {
            get
            {
                if (SystemFilePaths.ProductFileStructureKnown)
                {
                    string configured = Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName);
                    if (File.Exists(configured))
                    {
                        return configured;
                    }
                }
                return Path.Combine(Path.GetDirectoryName(typeof(PathRegularityConfig).Assembly.Location), SettingsFileName);
            }
        }

        static PathRegularityConfig()
        {
            Dictionary<string, string[]> settings = ReadSettings(SettingsFilePath);
            Func<string, HashSet<AssignerRegularity>> set = name => new HashSet<AssignerRegularity>(
                Values(settings, name).Select(value => (AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), value)));

            chanRegularities = set("chanRegularities");
            auxRegularities = set("auxRegularities");
            stemRegularities = set("stemRegularities");
            masterRegularities = set("masterRegularities");
            talkbackRegularities = set("talkbackRegularities");
            toneRegularities = set("toneRegularities");
            identRegularities = set("identRegularities");
            trackBusRegularities = set("trackBusRegularities");
            mixMinusRegularities = set("mixMinusRegularities");
            vcaRegularities = set("vcaRegularities");
            oscControlPathRegularities = set("oscControlPathRegularities");
            matrixChanRegularities = set("matrixChanRegularities");
            soloChanRegularities = set("soloChanRegularities");
            dawControlPathRegularities = set("dawControlPathRegularities");
            routesToAuxesRegularities = set("routesToAuxesRegularities");
            routesToStemsRegularities = set("routesToStemsRegularities");
            routesToMastersRegularities = set("routesToMastersRegularities");
            routesToTrackBussesRegularities = set("routesToTrackBussesRegularities");
            routesToMixMinusesRegularities = set("routesToMixMinusesRegularities");
            routesToMixMinusesSubtractivelyRegularities = set("routesToMixMinusesSubtractivelyRegularities");
            muteGroupControlledRegularities = set("muteGroupControlledRegularities");
            vcaControlledRegularities = set("vcaControlledRegularities");
            soloInPlaceRegularities = set("soloInPlaceRegularities");
            standardInputRegularities = set("standardInputRegularities");
            doubleInputRegularities = set("doubleInputRegularities");
            intercancellingABInputRegularities = set("intercancellingABInputRegularities");
            extAndDefaultInputRegularities = set("extAndDefaultInputRegularities");
            talkbackInjectRegularities = set("talkbackInjectRegularities");
            talkbackGroupAssignRegularities = set("talkbackGroupAssignRegularities");
            faderDimRegularities = set("faderDimRegularities");
            faderAutoSoloDimRegularities = set("faderAutoSoloDimRegularities");
            autoMixRegularities = set("autoMixRegularities");
            configurableDirectOutRegularities = set("configurableDirectOutRegularities");
            autoMixMinusRemoveRegularities = set("autoMixMinusRemoveRegularities");
            channelNameOptionRegularities = set("channelNameOptionRegularities");
            offlineIoIndicationOptionRegularities = set("offlineIoIndicationOptionRegularities");
            pathLiveIndicatorRegularities = set("pathLiveIndicatorRegularities");
            backfeedControlRegularities = set("backfeedControlRegularities");
            backfeedBusRegularities = set("backfeedBusRegularities");
            staticQuickControlAssignmentRegularities = set("staticQuickControlAssignmentRegularities");
            formattedPathRegularities = set("formattedPathRegularities");
            pathRegularities = set("pathRegularities");
            layerablePathRegularities = set("layerablePathRegularities");
            audioPathRegularities = set("audioPathRegularities");
            dspInteropRegularities = set("dspInteropRegularities");
            meterBridgePathRegularities = set("meterBridgePathRegularities");
            blockActivateRegularities = set("blockActivateRegularities");
            eqRegularities = set("eqRegularities");
            fftOverlayRegularities = set("fftOverlayRegularities");
            dynamicsRegularities = set("dynamicsRegularities");
            delayRegularities = set("delayRegularities");
            allPassRegularities = set("allPassRegularities");
            busTrimRegularities = set("busTrimRegularities");
            singleTrimRegularities = set("singleTrimRegularities");
            stereoInputFunctionRegularities = set("stereoInputFunctionRegularities");
            recordReturnInputFunctionRegularities = set("recordReturnInputFunctionRegularities");
            singleInsertRegularities = set("singleInsertRegularities");
            twoInsertsRegularities = set("twoInsertsRegularities");
            oneOrMoreInsertsRegularities = set("oneOrMoreInsertsRegularities");
            singlePolarityInvertRegularities = set("singlePolarityInvertRegularities");
            polarityInvertRegularities = set("polarityInvertRegularities");
            queryRegularities = set("queryRegularities");
            soloRegularities = set("soloRegularities");
            momentarySoloRegularities = set("momentarySoloRegularities");
            configurableSoloRegularities = set("configurableSoloRegularities");
            aflPflRegularities = set("aflPflRegularities");
            muteRegularities = set("muteRegularities");
            muteSafeRegularities = set("muteSafeRegularities");
            muteLockRegularities = set("muteLockRegularities");
            panRegularities = set("panRegularities");
            inputReorderRegularities = set("inputReorderRegularities");
            inputReorderEnableRegularities = set("inputReorderEnableRegularities");
            formatAwareInputTrimRegularities = set("formatAwareInputTrimRegularities");
            routableABInputRegularities = set("routableABInputRegularities");
            routableDefaultInputRegularities = set("routableDefaultInputRegularities");
            routableOutputRegularities = set("routableOutputRegularities");
            busRoutingDestRegularities = set("busRoutingDestRegularities");
            perBusLevelRegularities = set("perBusLevelRegularities");
            perBusTypeLevelRegularities = set("perBusTypeLevelRegularities");
            perBusPanRegularities = set("perBusPanRegularities");
            perBusTypePanRegularities = set("perBusTypePanRegularities");
            perBusFeedPointRegularities = set("perBusFeedPointRegularities");
            perBusTypeFeedPointRegularities = set("perBusTypeFeedPointRegularities");
            defaultFeedPointRegularities = set("defaultFeedPointRegularities");
            muteFollowRegularities = set("muteFollowRegularities");
            perBusControlEnableRegularities = set("perBusControlEnableRegularities");
            toneIdTbInjectRegularities = set("toneIdTbInjectRegularities");
            inputToneRegularities = set("inputToneRegularities");
            cueInputRegularities = set("cueInputRegularities");
            autoCueRegularities = set("autoCueRegularities");
            faderRegularities = set("faderRegularities");
            faderToZeroFunctionRegularities = set("faderToZeroFunctionRegularities");
            secondFaderRegularities = set("secondFaderRegularities");
            nameFunctionRegularities = set("nameFunctionRegularities");
            ralvodorRegularities = set("ralvodorRegularities");
            colourFunctionRegularities = set("colourFunctionRegularities");
            directOutMuteRegularities = set("directOutMuteRegularities");
            productionAutomationControlledRegularities = set("productionAutomationControlledRegularities");
            afvControlledRegularities = set("afvControlledRegularities");
            meterRegularities = set("meterRegularities");
            snapshotProtectRegularities = set("snapshotProtectRegularities");
            dawControlFunctionRegularities = set("dawControlFunctionRegularities");
            dawControlMeterRegularities = set("dawControlMeterRegularities");
            dynamicAutomationRegularities = set("dynamicAutomationRegularities");
            pathEventControlRegularities = set("pathEventControlRegularities");
            oscProcessingBlockRegularities = set("oscProcessingBlockRegularities");
            dbSoundscapeOscControlRegularities = set("dbSoundscapeOscControlRegularities");
            lisaOscControlRegularities = set("lisaOscControlRegularities");
            spacemapOscControlRegularities = set("spacemapOscControlRegularities");
            genericOscControlRegularities = set("genericOscControlRegularities");
            copySendPansFromPathMainPansRegularities = set("copySendPansFromPathMainPansRegularities");
            SoloRegularity = (AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), Values(settings, "soloRegularity").Single());
            QueryRegularity = (AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), Values(settings, "queryRegularity").Single());

            movableProcessingElements = new Dictionary<AssignerRegularity, HashSet<ProcessingOrderElement>>();
            const string movablePrefix = "movableProcessingElements.";
            foreach (string key in settings.Keys.Where(key => key.StartsWith(movablePrefix)))
            {
                movableProcessingElements[(AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), key.Substring(movablePrefix.Length))] =
                    new HashSet<ProcessingOrderElement>(settings[key].Select(value => (ProcessingOrderElement)Enum.Parse(typeof(ProcessingOrderElement), value)));
            }
        }

        /// <summary>
        /// The solo path's and the query path's regularity, each followed as a path of its own by the
        /// front panel's switch following setup (after the eight main paths).
        /// </summary>
        public static AssignerRegularity SoloRegularity { get; private set; }
        public static AssignerRegularity QueryRegularity { get; private set; }

        private static IEnumerable<string> Values(Dictionary<string, string[]> settings, string name)
        {
            string[] values;
            return settings.TryGetValue(name, out values) ? values : new string[0];
        }

        private static Dictionary<string, string[]> ReadSettings(string path)
        {
            var settings = new Dictionary<string, string[]>();
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Split('#')[0];
                int equals = text.IndexOf('=');
                if (equals < 0)
                {
                    continue;
                }
                settings[text.Substring(0, equals).Trim()] =
                    text.Substring(equals + 1).Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            return settings;
        }
    }
}
