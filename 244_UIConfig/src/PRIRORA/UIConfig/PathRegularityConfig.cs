/*
 * Answers capability and classification questions about an AssignerRegularity value through
 * extension methods. Each method is a membership test against one of the static sets declared at
 * the end of the class, or, for the routing and crosspoint queries, a combination of such tests.
 * The routing queries build on each other. RoutesToBusRegularity picks the destination's bus
 * family and delegates to the matching RoutesTo method. The crosspoint gain, pan and control
 * queries combine that result with per-bus destination sets and the VCA grouping test, which also
 * reads the global bus send gain grouping option. No method here writes to any set, and every set
 * a query reads must be assigned first, since Contains through a null field throws
 * NullReferenceException.
 */
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UIConfig
{
    public static partial class PathRegularityConfig
    {
        /// <summary>
        /// Returns the pathRegularities set itself, typed as IEnumerable rather than copied, so
        /// callers see its contents as they are when enumerated; IsPath tests the same field.
        /// </summary>
        public static IEnumerable<AssignerRegularity> AllPathRegularities
        {
            get { return pathRegularities; }
        }

        /// <summary>
        /// Exposes layerablePathRegularities without copying; IsLayerablePath tests the same field,
        /// so the two agree at any moment.
        /// </summary>
        public static IEnumerable<AssignerRegularity> AllLayerablePathRegularities
        {
            get { return layerablePathRegularities; }
        }

        /// <summary>
        /// Also the source IsFormattedPath reads through, instead of going to the field directly.
        /// </summary>
        public static IEnumerable<AssignerRegularity> AllFormattedPathRegularities
        {
            get { return formattedPathRegularities; }
        }

        /// <summary>
        /// Unlike most sets here, meterBridgePathRegularities has no Is or Has membership query, so
        /// this property is how its members are reached.
        /// </summary>
        public static IEnumerable<AssignerRegularity> AllMeterBridgePathRegularities
        {
            get { return meterBridgePathRegularities; }
        }

        /// <summary>
        /// This is the set IsBusRoutingDest tests and RoutesToBusRegularity checks first: a bus
        /// regularity not in it never counts as a routing destination, whatever the source.
        /// </summary>
        public static IEnumerable<AssignerRegularity> AllBusRoutingDestRegularities
        {
            get { return busRoutingDestRegularities; }
        }

        /// <summary>
        /// Going through the IEnumerable property binds this call to LINQ Enumerable.Contains;
        /// because the object underneath is a HashSet, that still resolves to a hash lookup rather
        /// than a linear scan.
        /// </summary>
        public static bool IsFormattedPath(this AssignerRegularity regularity)
        {
            return AllFormattedPathRegularities.Contains(regularity);
        }

        /// <summary>
        /// Like the other single-set queries, this is a side-effect-free hash lookup; a value in no
        /// set, including an integer cast to AssignerRegularity that names no member, yields false.
        /// </summary>
        public static bool IsAudioPath(this AssignerRegularity regularity)
        {
            return audioPathRegularities.Contains(regularity);
        }

        public static bool HasDspInterop(this AssignerRegularity regularity)
        {
            return dspInteropRegularities.Contains(regularity);
        }

        public static bool IsPath(this AssignerRegularity regularity)
        {
            return pathRegularities.Contains(regularity);
        }

        public static bool IsLayerablePath(this AssignerRegularity regularity)
        {
            return layerablePathRegularities.Contains(regularity);
        }

        public static bool HasBlockActivate(this AssignerRegularity regularity)
        {
            return blockActivateRegularities.Contains(regularity);
        }

        public static bool HasStandardInput(this AssignerRegularity regularity)
        {
            return standardInputRegularities.Contains(regularity);
        }

        /// <summary>
        /// HasDoubleInput and HasStandardInput read separate sets and do not check each other, so a
        /// regularity can answer true to both, one or neither.
        /// </summary>
        public static bool HasDoubleInput(this AssignerRegularity regularity)
        {
            return doubleInputRegularities.Contains(regularity);
        }

        public static bool HasIntercancellingABInputs(this AssignerRegularity regularity)
        {
            return intercancellingABInputRegularities.Contains(regularity);
        }

        public static bool HasExtAndDefaultInputs(this AssignerRegularity regularity)
        {
            return extAndDefaultInputRegularities.Contains(regularity);
        }

        /// <summary>
        /// Routable A/B inputs and intercancelling A/B inputs come from different sets; neither
        /// answer implies the other in this code.
        /// </summary>
        public static bool HasRoutableABInputs(this AssignerRegularity regularity)
        {
            return routableABInputRegularities.Contains(regularity);
        }

        public static bool HasRoutableDefaultInput(this AssignerRegularity regularity)
        {
            return routableDefaultInputRegularities.Contains(regularity);
        }

        public static bool HasRoutableOutput(this AssignerRegularity regularity)
        {
            return routableOutputRegularities.Contains(regularity);
        }

        public static bool HasEQ(this AssignerRegularity regularity)
        {
            return eqRegularities.Contains(regularity);
        }

        public static bool HasFFTOverlay(this AssignerRegularity regularity)
        {
            return fftOverlayRegularities.Contains(regularity);
        }

        public static bool HasDynamics(this AssignerRegularity regularity)
        {
            return dynamicsRegularities.Contains(regularity);
        }

        public static bool HasDelay(this AssignerRegularity regularity)
        {
            return delayRegularities.Contains(regularity);
        }

        public static bool HasAllPass(this AssignerRegularity regularity)
        {
            return allPassRegularities.Contains(regularity);
        }

        /// <summary>
        /// HasSingleInsert, HasTwoInserts and HasOneOrMoreInserts each read their own set, so one
        /// or more is not derived from the other two: a regularity added only to
        /// twoInsertsRegularities still returns false here.
        /// </summary>
        public static bool HasSingleInsert(this AssignerRegularity regularity)
        {
            return singleInsertRegularities.Contains(regularity);
        }

        public static bool HasTwoInserts(this AssignerRegularity regularity)
        {
            return twoInsertsRegularities.Contains(regularity);
        }

        /// <summary>
        /// Reads oneOrMoreInsertsRegularities directly, with no call to HasSingleInsert or
        /// HasTwoInserts.
        /// </summary>
        public static bool HasOneOrMoreInserts(this AssignerRegularity regularity)
        {
            return oneOrMoreInsertsRegularities.Contains(regularity);
        }

        /// <summary>
        /// HasBusTrim and HasSingleTrim use separate sets and nothing here makes them exclusive, so
        /// a regularity may answer true to both or neither.
        /// </summary>
        public static bool HasBusTrim(this AssignerRegularity regularity)
        {
            return busTrimRegularities.Contains(regularity);
        }

        public static bool HasSingleTrim(this AssignerRegularity regularity)
        {
            return singleTrimRegularities.Contains(regularity);
        }

        public static bool HasStereoInputFunctions(this AssignerRegularity regularity)
        {
            return stereoInputFunctionRegularities.Contains(regularity);
        }

        public static bool HasRecordReturnInputFunctions(this AssignerRegularity regularity)
        {
            return recordReturnInputFunctionRegularities.Contains(regularity);
        }

        /// <summary>
        /// HasSinglePolarityInvert is not derived from HasPolarityInvert; each tests its own set.
        /// </summary>
        public static bool HasSinglePolarityInvert(this AssignerRegularity regularity)
        {
            return singlePolarityInvertRegularities.Contains(regularity);
        }

        public static bool HasPolarityInvert(this AssignerRegularity regularity)
        {
            return polarityInvertRegularities.Contains(regularity);
        }

        public static bool HasQuery(this AssignerRegularity regularity)
        {
            return queryRegularities.Contains(regularity);
        }

        /// <summary>
        /// The out-parameter overload below calls this one, so changing soloRegularities changes
        /// its return value as well.
        /// </summary>
        public static bool HasSolo(this AssignerRegularity regularity)
        {
            return soloRegularities.Contains(regularity);
        }

        /// <summary>
        /// Reports solo support and, through the out parameter, momentary solo in one call.
        /// hasMomentarySolo is true only when both sets contain the regularity: one in
        /// momentarySoloRegularities but not soloRegularities returns false with hasMomentarySolo
        /// false. When HasSolo is false the &amp;&amp; short-circuits and HasMomentarySolo is not
        /// consulted.
        /// </summary>
        public static bool HasSolo(this AssignerRegularity regularity, out bool hasMomentarySolo)
        {
            bool hasSolo = regularity.HasSolo();
            hasMomentarySolo = hasSolo && regularity.HasMomentarySolo();
            return hasSolo;
        }

        /// <summary>
        /// Tests momentarySoloRegularities alone with no solo check; the overload above gives the
        /// combined answer.
        /// </summary>
        public static bool HasMomentarySolo(this AssignerRegularity regularity)
        {
            return momentarySoloRegularities.Contains(regularity);
        }

        public static bool HasConfigurableSolo(this AssignerRegularity regularity)
        {
            return configurableSoloRegularities.Contains(regularity);
        }

        public static bool HasAflPfl(this AssignerRegularity regularity)
        {
            return aflPflRegularities.Contains(regularity);
        }

        public static bool HasSoloInPlace(this AssignerRegularity regularity)
        {
            return soloInPlaceRegularities.Contains(regularity);
        }

        /// <summary>
        /// HasMuteSafe and HasMuteLock read their own sets and never call HasMute, so each answer
        /// stands on its own.
        /// </summary>
        public static bool HasMute(this AssignerRegularity regularity)
        {
            return muteRegularities.Contains(regularity);
        }

        public static bool HasMuteSafe(this AssignerRegularity regularity)
        {
            return muteSafeRegularities.Contains(regularity);
        }

        public static bool HasMuteLock(this AssignerRegularity regularity)
        {
            return muteLockRegularities.Contains(regularity);
        }

        public static bool HasTalkbackInject(this AssignerRegularity regularity)
        {
            return talkbackInjectRegularities.Contains(regularity);
        }

        public static bool HasTalkbackGroupAssign(this AssignerRegularity regularity)
        {
            return talkbackGroupAssignRegularities.Contains(regularity);
        }

        /// <summary>
        /// The one capability decided by a single value instead of a set: only
        /// AssignerRegularity.PerSoloBus returns true, so extending it to another regularity means
        /// changing this comparison.
        /// </summary>
        public static bool HasGpiMuteDimLink(this AssignerRegularity regularity)
        {
            return regularity == AssignerRegularity.PerSoloBus;
        }

        public static bool HasFaderDim(this AssignerRegularity regularity)
        {
            return faderDimRegularities.Contains(regularity);
        }

        public static bool HasFaderAutoSoloDim(this AssignerRegularity regularity)
        {
            return faderAutoSoloDimRegularities.Contains(regularity);
        }

        public static bool HasFaderToZeroFunction(this AssignerRegularity regularity)
        {
            return faderToZeroFunctionRegularities.Contains(regularity);
        }

        public static bool HasAutoMix(this AssignerRegularity regularity)
        {
            return autoMixRegularities.Contains(regularity);
        }

        /// <summary>
        /// Configurable direct out and direct out mute come from separate sets; neither requires
        /// the other here.
        /// </summary>
        public static bool HasConfigurableDirectOut(this AssignerRegularity regularity)
        {
            return configurableDirectOutRegularities.Contains(regularity);
        }

        public static bool HasDirectOutMute(this AssignerRegularity regularity)
        {
            return directOutMuteRegularities.Contains(regularity);
        }

        public static bool HasPan(this AssignerRegularity regularity)
        {
            return panRegularities.Contains(regularity);
        }

        public static bool HasInputReorder(this AssignerRegularity regularity)
        {
            return inputReorderRegularities.Contains(regularity);
        }

        /// <summary>
        /// Does not call HasInputReorder, so a caller that needs both answers must test both.
        /// </summary>
        public static bool HasInputReorderEnable(this AssignerRegularity regularity)
        {
            return inputReorderEnableRegularities.Contains(regularity);
        }

        public static bool HasFormatAwareInputTrim(this AssignerRegularity regularity)
        {
            return formatAwareInputTrimRegularities.Contains(regularity);
        }

        public static bool HasToneIdTbInject(this AssignerRegularity regularity)
        {
            return toneIdTbInjectRegularities.Contains(regularity);
        }

        public static bool HasInputTone(this AssignerRegularity regularity)
        {
            return inputToneRegularities.Contains(regularity);
        }

        public static bool HasCueInput(this AssignerRegularity regularity)
        {
            return cueInputRegularities.Contains(regularity);
        }

        public static bool HasAutoCue(this AssignerRegularity regularity)
        {
            return autoCueRegularities.Contains(regularity);
        }

        public static bool HasFader(this AssignerRegularity regularity)
        {
            return faderRegularities.Contains(regularity);
        }

        public static bool HasSecondFader(this AssignerRegularity regularity)
        {
            return secondFaderRegularities.Contains(regularity);
        }

        public static bool HasNameFunction(this AssignerRegularity regularity)
        {
            return nameFunctionRegularities.Contains(regularity);
        }

        public static bool HasRalvodor(this AssignerRegularity regularity)
        {
            return ralvodorRegularities.Contains(regularity);
        }

        public static bool HasColourFunction(this AssignerRegularity regularity)
        {
            return colourFunctionRegularities.Contains(regularity);
        }

        public static bool HasAutoMixMinusRemove(this AssignerRegularity regularity)
        {
            return autoMixMinusRemoveRegularities.Contains(regularity);
        }

        public static bool HasSnapshotProtect(this AssignerRegularity regularity)
        {
            return snapshotProtectRegularities.Contains(regularity);
        }

        public static bool HasDawControlFunctions(this AssignerRegularity regularity)
        {
            return dawControlFunctionRegularities.Contains(regularity);
        }

        /// <summary>
        /// HasMeter uses this as its filter when includeDawMeters is false, so membership here can
        /// hide a regularity's meter from that caller.
        /// </summary>
        public static bool HasDawControlMeters(this AssignerRegularity regularity)
        {
            return dawControlMeterRegularities.Contains(regularity);
        }

        /// <summary>
        /// With the default includeDawMeters true, this is plain membership in meterRegularities.
        /// With false, regularities that also have DAW control meters drop out. One in both sets
        /// gives true &amp;&amp; (false || !true) = false, while one only in meterRegularities
        /// gives true &amp;&amp; (false || !false) = true. A regularity outside meterRegularities
        /// is false either way, and the DAW set is then not read.
        /// </summary>
        public static bool HasMeter(this AssignerRegularity regularity, bool includeDawMeters = true)
        {
            return meterRegularities.Contains(regularity) && (includeDawMeters || !regularity.HasDawControlMeters());
        }

        public static bool HasDynamicAutomation(this AssignerRegularity regularity)
        {
            return dynamicAutomationRegularities.Contains(regularity);
        }

        public static bool HasOscProcessingBlock(this AssignerRegularity regularity)
        {
            return oscProcessingBlockRegularities.Contains(regularity);
        }

        /// <summary>
        /// The four dedicated OSC control queries each read their own set and are not tied in code
        /// to IsOscControlPath or HasOscProcessingBlock.
        /// </summary>
        public static bool HasDedicatedDbSoundscapeOscControls(this AssignerRegularity regularity)
        {
            return dbSoundscapeOscControlRegularities.Contains(regularity);
        }

        public static bool HasDedicatedLisaOscControls(this AssignerRegularity regularity)
        {
            return lisaOscControlRegularities.Contains(regularity);
        }

        public static bool HasDedicatedSpacemapOscControls(this AssignerRegularity regularity)
        {
            return spacemapOscControlRegularities.Contains(regularity);
        }

        public static bool HasDedictatedGenericOscControls(this AssignerRegularity regularity)
        {
            return genericOscControlRegularities.Contains(regularity);
        }

        public static bool HasCopySendPansFromPathMainPans(this AssignerRegularity regularity)
        {
            return copySendPansFromPathMainPansRegularities.Contains(regularity);
        }

        /// <summary>
        /// Decided per source and bus pair rather than from a dedicated set like
        /// HasCopySendPansFromPathMainPans. The source needs a pan, and the pan crosspoint test
        /// must pass: a direct route to the bus plus per-bus pan on the bus. A panned source
        /// routing to an aux in perBusPanRegularities returns true; the same source to a bus
        /// without per-bus pan returns false. VCA grouping masters never qualify through this path.
        /// </summary>
        public static bool HasCopyMainPanToSendPan(this AssignerRegularity sourceRegularity, AssignerRegularity busRegularity)
        {
            return sourceRegularity.HasPan() && sourceRegularity.HasCrosspointPanControlToBusRegularity(busRegularity);
        }

        /// <summary>
        /// Channel membership is not one of the bus families RoutesToBusRegularity dispatches on;
        /// it classifies the path itself.
        /// </summary>
        public static bool IsChan(this AssignerRegularity regularity)
        {
            return chanRegularities.Contains(regularity);
        }

        /// <summary>
        /// The aux, stem, master, mix-minus and track bus tests are what RoutesToBusRegularity uses
        /// to choose a RoutesTo query. A regularity in more than one of these family sets takes the
        /// first family in that order.
        /// </summary>
        public static bool IsAux(this AssignerRegularity regularity)
        {
            return auxRegularities.Contains(regularity);
        }

        public static bool IsStem(this AssignerRegularity regularity)
        {
            return stemRegularities.Contains(regularity);
        }

        public static bool IsMaster(this AssignerRegularity regularity)
        {
            return masterRegularities.Contains(regularity);
        }

        public static bool IsTrackBus(this AssignerRegularity regularity)
        {
            return trackBusRegularities.Contains(regularity);
        }

        public static bool IsMixMinus(this AssignerRegularity regularity)
        {
            return mixMinusRegularities.Contains(regularity);
        }

        public static bool IsTalkback(this AssignerRegularity regularity)
        {
            return talkbackRegularities.Contains(regularity);
        }

        public static bool IsTone(this AssignerRegularity regularity)
        {
            return toneRegularities.Contains(regularity);
        }

        public static bool IsIdent(this AssignerRegularity regularity)
        {
            return identRegularities.Contains(regularity);
        }

        public static bool IsDawControlPath(this AssignerRegularity regularity)
        {
            return dawControlPathRegularities.Contains(regularity);
        }

        /// <summary>
        /// IsGroupMasterForRoutesToBusRegularity requires this, so only regularities in
        /// vcaRegularities can act as grouping masters for bus sends.
        /// </summary>
        public static bool IsVca(this AssignerRegularity regularity)
        {
            return vcaRegularities.Contains(regularity);
        }

        public static bool IsMatrixChan(this AssignerRegularity regularity)
        {
            return matrixChanRegularities.Contains(regularity);
        }

        public static bool IsSoloChan(this AssignerRegularity regularity)
        {
            return soloChanRegularities.Contains(regularity);
        }

        public static bool IsOscControlPath(this AssignerRegularity regularity)
        {
            return oscControlPathRegularities.Contains(regularity);
        }

        /// <summary>
        /// With includeGroupingMasters false, the default, only routesToAuxesRegularities decides.
        /// With true, a VCA source also counts when the bus send gain grouping option is on and
        /// PerAux has per-bus level. For example, a VCA outside the set returns false by default
        /// but true with the flag when both hold. Short-circuiting means the option is read only
        /// when the set test fails and the flag is set.
        /// </summary>
        public static bool RoutesToAuxes(this AssignerRegularity regularity, bool includeGroupingMasters = false)
        {
            return routesToAuxesRegularities.Contains(regularity) || (includeGroupingMasters && regularity.IsGroupMasterForRoutesToBusRegularity(AssignerRegularity.PerAux));
        }

        /// <summary>
        /// Same pattern as RoutesToAuxes, with PerStem as the bus used for the grouping-master
        /// test.
        /// </summary>
        public static bool RoutesToStems(this AssignerRegularity regularity, bool includeGroupingMasters = false)
        {
            return routesToStemsRegularities.Contains(regularity) || (includeGroupingMasters && regularity.IsGroupMasterForRoutesToBusRegularity(AssignerRegularity.PerStem));
        }

        /// <summary>
        /// Same pattern, with PerMaster as the grouping-master bus.
        /// </summary>
        public static bool RoutesToMasters(this AssignerRegularity regularity, bool includeGroupingMasters = false)
        {
            return routesToMastersRegularities.Contains(regularity) || (includeGroupingMasters && regularity.IsGroupMasterForRoutesToBusRegularity(AssignerRegularity.PerMaster));
        }

        /// <summary>
        /// Same pattern, with PerTrackBus as the grouping-master bus.
        /// </summary>
        public static bool RoutesToTrackBusses(this AssignerRegularity regularity, bool includeGroupingMasters = false)
        {
            return routesToTrackBussesRegularities.Contains(regularity) || (includeGroupingMasters && regularity.IsGroupMasterForRoutesToBusRegularity(AssignerRegularity.PerTrackBus));
        }

        /// <summary>
        /// Same pattern, with PerMixMinus as the grouping-master bus.
        /// </summary>
        public static bool RoutesToMixMinuses(this AssignerRegularity regularity, bool includeGroupingMasters = false)
        {
            return routesToMixMinusesRegularities.Contains(regularity) || (includeGroupingMasters && regularity.IsGroupMasterForRoutesToBusRegularity(AssignerRegularity.PerMixMinus));
        }

        /// <summary>
        /// Separate from RoutesToMixMinuses and not read by RoutesToBusRegularity, so subtractive
        /// routing alone does not make a source route to mix-minus buses here.
        /// </summary>
        public static bool RoutesToMixMinusesSubtractively(this AssignerRegularity regularity)
        {
            return routesToMixMinusesSubtractivelyRegularities.Contains(regularity);
        }

        public static bool ControlledByMuteGroups(this AssignerRegularity regularity)
        {
            return muteGroupControlledRegularities.Contains(regularity);
        }

        public static bool ControlledByVcas(this AssignerRegularity regularity)
        {
            return vcaControlledRegularities.Contains(regularity);
        }

        public static bool ControlledByProductionAutomation(this AssignerRegularity regularity)
        {
            return productionAutomationControlledRegularities.Contains(regularity);
        }

        public static bool ControlledByAfv(this AssignerRegularity regularity)
        {
            return afvControlledRegularities.Contains(regularity);
        }

        /// <summary>
        /// Takes the bus regularity, not a source; it is the first gate in RoutesToBusRegularity.
        /// </summary>
        public static bool IsBusRoutingDest(this AssignerRegularity busRegularity)
        {
            return busRoutingDestRegularities.Contains(busRegularity);
        }

        /// <summary>
        /// Per-bus level on the destination is required by both the VCA grouping test and
        /// HasCrosspointGainControlToBusRegularity. Removing a bus regularity from
        /// perBusLevelRegularities therefore turns off grouping-master crosspoints and gain
        /// crosspoints to it together.
        /// </summary>
        public static bool HasPerBusLevelAsBusRoutingDest(this AssignerRegularity busRegularity)
        {
            return perBusLevelRegularities.Contains(busRegularity);
        }

        public static bool HasPerBusTypeLevelAsBusRoutingDest(this AssignerRegularity busRegularity)
        {
            return perBusTypeLevelRegularities.Contains(busRegularity);
        }

        /// <summary>
        /// Read by HasCrosspointPanControlToBusRegularity and, through it, HasCopyMainPanToSendPan.
        /// </summary>
        public static bool HasPerBusPanAsBusRoutingDest(this AssignerRegularity busRegularity)
        {
            return perBusPanRegularities.Contains(busRegularity);
        }

        public static bool HasPerBusTypePanAsBusRoutingDest(this AssignerRegularity busRegularity)
        {
            return perBusTypePanRegularities.Contains(busRegularity);
        }

        /// <summary>
        /// The feed point, mute follow and control enable destination queries read their own sets
        /// and are not used by the routing methods here, so they do not change
        /// RoutesToBusRegularity.
        /// </summary>
        public static bool HasPerBusFeedPointAsBusRoutingDest(this AssignerRegularity busRegularity)
        {
            return perBusFeedPointRegularities.Contains(busRegularity);
        }

        public static bool HasPerBusTypeFeedPointAsBusRoutingDest(this AssignerRegularity busRegularity)
        {
            return perBusTypeFeedPointRegularities.Contains(busRegularity);
        }

        public static bool HasDefaultFeedPointAsRoutingDest(this AssignerRegularity busRegularity)
        {
            return defaultFeedPointRegularities.Contains(busRegularity);
        }

        public static bool HasMuteFollowAsBusRoutingDest(this AssignerRegularity busRegularity)
        {
            return muteFollowRegularities.Contains(busRegularity);
        }

        public static bool HasPerBusControlEnableAsRoutingDest(this AssignerRegularity busRegularity)
        {
            return perBusControlEnableRegularities.Contains(busRegularity);
        }

        /// <summary>
        /// Decides whether a source regularity can route to a bus regularity. A bus outside
        /// busRoutingDestRegularities returns false at once. Otherwise the first matching family,
        /// in the order aux, stem, master, mix-minus, track bus, picks the RoutesTo query. That
        /// query is called with includeGroupingMasters false, so VCA grouping never counts here.
        /// For example, PerAux, if it is a routing destination in auxRegularities, returns
        /// sourceRegularity.RoutesToAuxes().
        /// </summary>
        public static bool RoutesToBusRegularity(this AssignerRegularity sourceRegularity, AssignerRegularity busRegularity)
        {
            if (!busRegularity.IsBusRoutingDest())
            {
                return false;
            }
            else if (busRegularity.IsAux())
            {
                return sourceRegularity.RoutesToAuxes();
            }
            else if (busRegularity.IsStem())
            {
                return sourceRegularity.RoutesToStems();
            }
            else if (busRegularity.IsMaster())
            {
                return sourceRegularity.RoutesToMasters();
            }
            else if (busRegularity.IsMixMinus())
            {
                return sourceRegularity.RoutesToMixMinuses();
            }
            else if (busRegularity.IsTrackBus())
            {
                return sourceRegularity.RoutesToTrackBusses();
            }
            else
            {
                // Reached by a routing destination in none of the five family sets.
                // PriroraAssert.Assert gets false and a message naming the bus value; if that call
                // returns, false follows so callers treat the pair as unroutable.
                PriroraAssert.Assert(false, "PathRegularityConfig.RoutesToBusRegularity: Consider adding Bus regularity: " + busRegularity);
                return false;
            }
        }

        /// <summary>
        /// A source is a grouping master for a bus only when all three hold: the global
        /// HasBusSendGainGrouping option is on, the source is a VCA, and the bus has per-bus level
        /// as a routing destination. The option is read on every call, so unlike the set-based
        /// queries the answer can change at run time. With the option off, &amp;&amp;
        /// short-circuits and neither set is read.
        /// </summary>
        public static bool IsGroupMasterForRoutesToBusRegularity(this AssignerRegularity sourceRegularity, AssignerRegularity busRegularity)
        {
            return Options.Options.HasBusSendGainGrouping && IsVca(sourceRegularity) && busRegularity.HasPerBusLevelAsBusRoutingDest();
        }

        /// <summary>
        /// Needs both a crosspoint and per-bus level on the bus. A grouping master already implies
        /// per-bus level, so the extra test only filters direct routes: a source routing to a bus
        /// without per-bus level has a crosspoint but no gain control.
        /// </summary>
        public static bool HasCrosspointGainControlToBusRegularity(this AssignerRegularity sourceRegularity, AssignerRegularity busRegularity)
        {
            return sourceRegularity.HasCrosspointControlToBusRegularity(busRegularity) && busRegularity.HasPerBusLevelAsBusRoutingDest();
        }

        /// <summary>
        /// True for a direct route or a grouping-master relation. A VCA with grouping on thus gets
        /// a crosspoint to a per-bus-level bus even when it is outside that family's routesTo set,
        /// although RoutesToBusRegularity itself ignores grouping.
        /// </summary>
        public static bool HasCrosspointControlToBusRegularity(this AssignerRegularity sourceRegularity, AssignerRegularity busRegularity)
        {
            return sourceRegularity.RoutesToBusRegularity(busRegularity) || sourceRegularity.IsGroupMasterForRoutesToBusRegularity(busRegularity);
        }

        /// <summary>
        /// Excludes grouping masters: only a direct route qualifies, and the bus must also carry
        /// per-bus pan.
        /// </summary>
        public static bool HasCrosspointPanControlToBusRegularity(this AssignerRegularity sourceRegularity, AssignerRegularity busRegularity)
        {
            return sourceRegularity.RoutesToBusRegularity(busRegularity) && busRegularity.HasPerBusPanAsBusRoutingDest();
        }

        public static bool HasChannelNameOption(this AssignerRegularity regularity)
        {
            return channelNameOptionRegularities.Contains(regularity);
        }

        public static bool HasOfflineIoIndicationOption(this AssignerRegularity regularity)
        {
            return offlineIoIndicationOptionRegularities.Contains(regularity);
        }

        /// <summary>
        /// A regularity with no entry in movableProcessingElements returns false. In that case
        /// TryGetValue leaves elements null, and the &amp;&amp; short-circuit keeps it from being
        /// dereferenced.
        /// </summary>
        public static bool HasMovableProcessingElement(this AssignerRegularity regularity, ProcessingOrderElement processingOrderElement)
        {
            HashSet<ProcessingOrderElement> elements;
            return movableProcessingElements.TryGetValue(regularity, out elements) && elements.Contains(processingOrderElement);
        }

        public static bool HasPathLiveIndicator(this AssignerRegularity regularity)
        {
            return pathLiveIndicatorRegularities.Contains(regularity);
        }

        public static bool HasBackfeedControl(this AssignerRegularity regularity)
        {
            return backfeedControlRegularities.Contains(regularity);
        }

        /// <summary>
        /// Reads backfeedBusRegularities, a different set from the one HasBackfeedControl tests, so
        /// the two answers are independent.
        /// </summary>
        public static bool IsBackfeedBusRegularity(this AssignerRegularity regularity)
        {
            return backfeedBusRegularities.Contains(regularity);
        }

        public static bool HasStaticQuickControlAssignment(this AssignerRegularity regularity)
        {
            return staticQuickControlAssignmentRegularities.Contains(regularity);
        }

        public static bool HasPathEventControl(this AssignerRegularity regularity)
        {
            return pathEventControlRegularities.Contains(regularity);
        }

        /// <summary>
        /// The fields from here through staticQuickControlAssignmentRegularities are readonly, so
        /// each reference can be assigned only during this class's static initialization; readonly
        /// fixes the reference, not the set's contents.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> regularitySet1;
        private static readonly AssignerRegularity[] regularityList;
        private static readonly HashSet<AssignerRegularity> regularitySet2;
        private static readonly HashSet<AssignerRegularity> regularitySet3;
        private static readonly HashSet<AssignerRegularity> regularitySet4;
        private static readonly HashSet<AssignerRegularity> regularitySet5;
        private static readonly HashSet<AssignerRegularity> chanRegularities;
        private static readonly HashSet<AssignerRegularity> chanRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> auxRegularities;
        private static readonly HashSet<AssignerRegularity> auxRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> stemRegularities;
        private static readonly HashSet<AssignerRegularity> stemRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> masterRegularities;
        private static readonly HashSet<AssignerRegularity> masterRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> talkbackRegularities;
        private static readonly HashSet<AssignerRegularity> talkbackRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> toneRegularities;
        private static readonly HashSet<AssignerRegularity> toneRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> identRegularities;
        private static readonly HashSet<AssignerRegularity> identRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> trackBusRegularities;
        private static readonly HashSet<AssignerRegularity> trackBusRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> mixMinusRegularities;
        private static readonly HashSet<AssignerRegularity> mixMinusRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> vcaRegularities;
        private static readonly HashSet<AssignerRegularity> oscControlPathRegularities;
        private static readonly HashSet<AssignerRegularity> oscControlPathRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> matrixChanRegularities;
        private static readonly HashSet<AssignerRegularity> matrixChanRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> soloChanRegularities;
        private static readonly HashSet<AssignerRegularity> soloChanRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> regularitySet6;
        private static readonly HashSet<AssignerRegularity> regularitySet7;
        private static readonly HashSet<AssignerRegularity> dawControlPathRegularities;
        private static readonly HashSet<AssignerRegularity> dawControlPathRelatedRegularities;
        private static readonly HashSet<AssignerRegularity> regularitySet8;
        private static readonly HashSet<AssignerRegularity> routesToAuxesRegularities;
        private static readonly HashSet<AssignerRegularity> routesToStemsRegularities;
        private static readonly HashSet<AssignerRegularity> routesToMastersRegularities;
        private static readonly HashSet<AssignerRegularity> routesToTrackBussesRegularities;
        private static readonly HashSet<AssignerRegularity> routesToMixMinusesRegularities;
        private static readonly HashSet<AssignerRegularity> routesToMixMinusesSubtractivelyRegularities;
        private static readonly HashSet<AssignerRegularity> muteGroupControlledRegularities;
        private static readonly HashSet<AssignerRegularity> vcaControlledRegularities;
        private static readonly HashSet<AssignerRegularity> soloInPlaceRegularities;
        private static readonly HashSet<AssignerRegularity> standardInputRegularities;
        private static readonly HashSet<AssignerRegularity> doubleInputRegularities;
        private static readonly HashSet<AssignerRegularity> intercancellingABInputRegularities;
        private static readonly HashSet<AssignerRegularity> extAndDefaultInputRegularities;
        private static readonly HashSet<AssignerRegularity> talkbackInjectRegularities;
        private static readonly HashSet<AssignerRegularity> talkbackGroupAssignRegularities;
        private static readonly HashSet<AssignerRegularity> faderDimRegularities;
        private static readonly HashSet<AssignerRegularity> faderAutoSoloDimRegularities;
        private static readonly HashSet<AssignerRegularity> autoMixRegularities;
        private static readonly HashSet<AssignerRegularity> configurableDirectOutRegularities;
        private static readonly HashSet<AssignerRegularity> autoMixMinusRemoveRegularities;
        private static readonly HashSet<AssignerRegularity> channelNameOptionRegularities;
        private static readonly HashSet<AssignerRegularity> offlineIoIndicationOptionRegularities;
        private static readonly HashSet<AssignerRegularity> pathLiveIndicatorRegularities;
        private static readonly HashSet<AssignerRegularity> backfeedControlRegularities;
        private static readonly HashSet<AssignerRegularity> backfeedBusRegularities;
        private static readonly HashSet<AssignerRegularity> staticQuickControlAssignmentRegularities;
        /// <summary>
        /// From here on the fields are not readonly, so their references can be replaced after type
        /// initialization. Each query reads the field at call time, and the All properties return
        /// whichever set is assigned when they are read.
        /// </summary>
        private static HashSet<AssignerRegularity> regularitySet9;
        private static HashSet<AssignerRegularity> formattedPathRegularities;
        private static HashSet<AssignerRegularity> pathRegularities;
        private static HashSet<AssignerRegularity> layerablePathRegularities;
        private static HashSet<AssignerRegularity> audioPathRegularities;
        private static HashSet<AssignerRegularity> dspInteropRegularities;
        private static HashSet<AssignerRegularity> regularitySet10;
        private static HashSet<AssignerRegularity> regularitySet11;
        private static HashSet<AssignerRegularity> meterBridgePathRegularities;
        private static HashSet<AssignerRegularity> blockActivateRegularities;
        private static HashSet<AssignerRegularity> eqRegularities;
        private static HashSet<AssignerRegularity> fftOverlayRegularities;
        private static HashSet<AssignerRegularity> dynamicsRegularities;
        private static HashSet<AssignerRegularity> delayRegularities;
        private static HashSet<AssignerRegularity> allPassRegularities;
        private static HashSet<AssignerRegularity> busTrimRegularities;
        private static HashSet<AssignerRegularity> singleTrimRegularities;
        private static HashSet<AssignerRegularity> stereoInputFunctionRegularities;
        private static HashSet<AssignerRegularity> recordReturnInputFunctionRegularities;
        private static HashSet<AssignerRegularity> singleInsertRegularities;
        private static HashSet<AssignerRegularity> twoInsertsRegularities;
        private static HashSet<AssignerRegularity> oneOrMoreInsertsRegularities;
        private static HashSet<AssignerRegularity> singlePolarityInvertRegularities;
        private static HashSet<AssignerRegularity> polarityInvertRegularities;
        private static HashSet<AssignerRegularity> queryRegularities;
        private static HashSet<AssignerRegularity> soloRegularities;
        private static HashSet<AssignerRegularity> momentarySoloRegularities;
        private static HashSet<AssignerRegularity> configurableSoloRegularities;
        private static HashSet<AssignerRegularity> aflPflRegularities;
        private static HashSet<AssignerRegularity> muteRegularities;
        private static HashSet<AssignerRegularity> muteSafeRegularities;
        private static HashSet<AssignerRegularity> muteLockRegularities;
        private static HashSet<AssignerRegularity> panRegularities;
        private static HashSet<AssignerRegularity> inputReorderRegularities;
        private static HashSet<AssignerRegularity> inputReorderEnableRegularities;
        private static HashSet<AssignerRegularity> formatAwareInputTrimRegularities;
        private static HashSet<AssignerRegularity> routableABInputRegularities;
        private static HashSet<AssignerRegularity> routableDefaultInputRegularities;
        private static HashSet<AssignerRegularity> routableOutputRegularities;
        /// <summary>
        /// Gate set for RoutesToBusRegularity, exposed through AllBusRoutingDestRegularities and
        /// tested by IsBusRoutingDest.
        /// </summary>
        private static HashSet<AssignerRegularity> busRoutingDestRegularities;
        /// <summary>
        /// Read by HasPerBusLevelAsBusRoutingDest, which both the VCA grouping test and the gain
        /// crosspoint test depend on.
        /// </summary>
        private static HashSet<AssignerRegularity> perBusLevelRegularities;
        private static HashSet<AssignerRegularity> perBusTypeLevelRegularities;
        /// <summary>
        /// Feeds HasPerBusPanAsBusRoutingDest and so decides pan crosspoints and
        /// main-pan-to-send-pan copying.
        /// </summary>
        private static HashSet<AssignerRegularity> perBusPanRegularities;
        private static HashSet<AssignerRegularity> perBusTypePanRegularities;
        private static HashSet<AssignerRegularity> perBusFeedPointRegularities;
        private static HashSet<AssignerRegularity> perBusTypeFeedPointRegularities;
        private static HashSet<AssignerRegularity> defaultFeedPointRegularities;
        private static HashSet<AssignerRegularity> muteFollowRegularities;
        private static HashSet<AssignerRegularity> perBusControlEnableRegularities;
        private static HashSet<AssignerRegularity> toneIdTbInjectRegularities;
        private static HashSet<AssignerRegularity> inputToneRegularities;
        private static HashSet<AssignerRegularity> cueInputRegularities;
        private static HashSet<AssignerRegularity> autoCueRegularities;
        private static HashSet<AssignerRegularity> faderRegularities;
        private static HashSet<AssignerRegularity> faderToZeroFunctionRegularities;
        private static HashSet<AssignerRegularity> secondFaderRegularities;
        private static HashSet<AssignerRegularity> nameFunctionRegularities;
        private static HashSet<AssignerRegularity> ralvodorRegularities;
        private static HashSet<AssignerRegularity> colourFunctionRegularities;
        private static HashSet<AssignerRegularity> directOutMuteRegularities;
        private static HashSet<AssignerRegularity> productionAutomationControlledRegularities;
        private static HashSet<AssignerRegularity> afvControlledRegularities;
        /// <summary>
        /// Base set for HasMeter, whose optional DAW filter reads dawControlMeterRegularities.
        /// </summary>
        private static HashSet<AssignerRegularity> meterRegularities;
        /// <summary>
        /// Maps a regularity to the ProcessingOrderElement values HasMovableProcessingElement
        /// reports as true for it. A regularity absent as a key, or mapped to an empty set, answers
        /// false for every element.
        /// </summary>
        private static Dictionary<AssignerRegularity, HashSet<ProcessingOrderElement>> movableProcessingElements;
        private static HashSet<AssignerRegularity> snapshotProtectRegularities;
        private static HashSet<AssignerRegularity> dawControlFunctionRegularities;
        private static HashSet<AssignerRegularity> dawControlMeterRegularities;
        private static HashSet<AssignerRegularity> dynamicAutomationRegularities;
        private static HashSet<AssignerRegularity> pathEventControlRegularities;
        private static HashSet<AssignerRegularity> oscProcessingBlockRegularities;
        private static HashSet<AssignerRegularity> dbSoundscapeOscControlRegularities;
        private static HashSet<AssignerRegularity> lisaOscControlRegularities;
        private static HashSet<AssignerRegularity> spacemapOscControlRegularities;
        private static HashSet<AssignerRegularity> genericOscControlRegularities;
        private static HashSet<AssignerRegularity> copySendPansFromPathMainPansRegularities;
    }
}
