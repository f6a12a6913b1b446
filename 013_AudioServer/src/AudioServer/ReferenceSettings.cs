/*
 * Turns user-facing compressor parameters into coefficients on a DSP process object taken from the
 * AddCommand.BusComps pool. Each parameter lives in its own function object that holds this class
 * as owner. When a function's hardware update fires, it calls one of the public update methods
 * here, such as QuoteActivity for the ratio or ReduceDeployment for the release. Each of those
 * methods takes the base previousSession lock, reads the current value, converts it and writes it
 * to PublishFunction. Allocation and freeing of the process take the same lock, and a change of
 * system sample rate triggers a refresh of the two rate-dependent parameters, attack and release.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.DawControlLib;
using PRIRORA.AudioServer.Platform;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.PriroraRugOsc.Platform;

namespace AudioServer
{
    /// <summary>
    /// Owns the compressor's parameter functions and writes their converted values to the pooled
    /// process, and also answers the solo and feed queries declared by LineLoader and Bookmark.
    /// </summary>
    internal class ReferenceSettings : PackageDesigner, LineLoader, Bookmark
    {
        private const int queryLength = 1;
        /// <summary>
        /// Trace source shared with QueueSet and Memory. Every coefficient write logs a Verbose
        /// event, and any enum value not matched by a switch logs an Error event.
        /// </summary>
        public static readonly SeverityTraceSource rootFont = new SeverityTraceSource("BusCompBlock");

        private readonly MenuItemList childUrl;
        private readonly DirectoryEditor colorCollection;
        private readonly StreamEventArgs keywordsHeader;
        private readonly PageSerializer addressList;
        private readonly MemoryTable logEnabled;
        private readonly Memory nextLog;
        private readonly QueueSet keywords;
        private readonly StubLayout generatorInitialized;
        private readonly TreeNodeFactory categoryPosition;
        private readonly ConditionType propStoreSet;
        private readonly GroupAwareMeterAssignerFunction syncObjectInitialized;
        /// <summary>
        /// Feed stored by DisconnectResource and passed unchanged to SoloFeedHelpers in
        /// SortResource, so it is null until the first DisconnectResource call.
        /// </summary>
        private SoloBusToFeed firstUri;

        /// <summary>
        /// Typed view over the base wrapperEnabled field. Because it casts with "as", a value of
        /// any other type reads as null, and every update method then skips its write.
        /// </summary>
        private BusCompProcess PublishFunction
        {
            get
            {
                return wrapperEnabled as BusCompProcess;
            }
            set
            {
                wrapperEnabled = value;
            }
        }

        /// <summary>
        /// Builds all parameter functions first, then the enum switches and the reset, In and meter
        /// functions, and finally subscribes to sample-rate changes.
        /// </summary>
        public ReferenceSettings(AssignerRegularity queryHeader, int currentKeywords, AutoSection firstUserData, LedColourType timerMap = LedColourType.Orange)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, true)
        {
            // Each function gets this as its owner so its hardware update can call back into this
            // class. The first seven pass currentKeywords before queryHeader and the later ones
            // pass them the other way round, following each constructor's own parameter order.
            StoreFunction(this.childUrl = new MenuItemList("BusCompMix", currentKeywords, queryHeader, 0, this));
            StoreFunction(this.colorCollection = new DirectoryEditor("BusCompInputGain", currentKeywords, queryHeader, 0, this));
            StoreFunction(this.keywordsHeader = new StreamEventArgs("BusCompThreshold", currentKeywords, queryHeader, 0, this));
            StoreFunction(this.addressList = new PageSerializer("BusCompMakeUp", currentKeywords, queryHeader, 0, this));
            StoreFunction(this.logEnabled = new MemoryTable("BusCompAttack", currentKeywords, queryHeader, 0, this));
            StoreFunction(this.nextLog = new Memory("BusCompRelease", currentKeywords, queryHeader, 0, this));
            StoreFunction(this.keywords = new QueueSet("BusCompRatio", currentKeywords, queryHeader, 0, this));
            StoreFunction(this.generatorInitialized = new StubLayout("BusCompUseExternalKey", queryHeader, currentKeywords, 0, this));
            StoreFunction(this.categoryPosition = new TreeNodeFactory("BusCompScHpfFreq", queryHeader, currentKeywords, 0, this));
            // The sidechain listen function is also given the Yellow LED colour. It is kept in a
            // field because DisconnectResource and EnableDeployment call UncheckDockingPane on it.
            StoreFunction(this.propStoreSet = new ConditionType("BusCompScListen", queryHeader, currentKeywords, 0, (Bookmark)this), LedColourType.Yellow);
            // This switch is not assigned to anything here, so any effect it has comes from its
            // constructor, which is given the "BusCompScListen" name used by propStoreSet.
            new LatchToMomentarySwitch("BusCompScListen", base.Regularity, base.Regular, 0, "BusCompMomentaryScListen", true);
            ToggleLine(queryHeader, currentKeywords);
            SelectSolution(queryHeader, currentKeywords);
            SortComponent(queryHeader, currentKeywords);
            OrderDialog("BusCompIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);
            base.AddResetFunction("BusCompReset");
            // The meter function is kept in a field because DisableDatabase has to call
            // UpdateMeterSourceInfo on it.
            var groupAwareMeterAssignerFunction = this.syncObjectInitialized = new GroupService("BusCompMeter", queryHeader, currentKeywords, 0, this);
            StoreAssignerFunction(groupAwareMeterAssignerFunction);
            // The attack and release coefficients are divided by the current sample rate, so a
            // rate change has to recompute them through ReduceDatabase.
            SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += ReduceDatabase;
        }

        /// <summary>
        /// Refreshes only the attack and release functions, because DeployDevice and
        /// ReduceDeployment are the only update methods that read BuildBuilder. Threshold, makeup,
        /// ratio, gain, mix and filter frequency do not depend on the rate.
        /// </summary>
        private void ReduceDatabase(object queryHeader, EventArgs currentKeywords)
        {
            this.logEnabled.RefreshHardware();
            this.nextLog.RefreshHardware();
        }

        private void ToggleLine(AssignerRegularity queryHeader, int currentKeywords)
        {
            // One switch per attack value, each with its display label. The final switch has no
            // fixed value and instead gets every BusCompAttack member, in the order Enum.GetValues
            // returns them, which is by underlying value.
            new EnumToSwitch<BusCompAttack>("BusCompAttack", queryHeader, currentKeywords, 0, "BusCompAttackPointOneMs", new[] { "0.1" }, BusCompAttack.POINT_ONE_MS);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", queryHeader, currentKeywords, 0, "BusCompAttackPointThreeMs", new[] { "0.3" }, BusCompAttack.POINT_THREE_MS);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", queryHeader, currentKeywords, 0, "BusCompAttackOneMs", new[] { "1" }, BusCompAttack.ONE_MS);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", queryHeader, currentKeywords, 0, "BusCompAttackThreeMs", new[] { "3" }, BusCompAttack.THREE_MS);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", queryHeader, currentKeywords, 0, "BusCompAttackTenMs", new[] { "10" }, BusCompAttack.TEN_MS);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", queryHeader, currentKeywords, 0, "BusCompAttackThirtyMs", new[] { "30" }, BusCompAttack.THIRTY_MS);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", queryHeader, currentKeywords, 0, "BusCompCycleAttack", null, Enum.GetValues(typeof(BusCompAttack)).Cast<BusCompAttack>().ToList(), null);
        }

        private void SelectSolution(AssignerRegularity queryHeader, int currentKeywords)
        {
            // Same pattern for release. AUTO is one of the fixed choices and is also part of the
            // cycle list.
            new EnumToSwitch<BusCompRelease>("BusCompRelease", queryHeader, currentKeywords, 0, "BusCompReleasePointOneSec", new[] { "0.1" }, BusCompRelease.POINT_ONE_SEC);
            new EnumToSwitch<BusCompRelease>("BusCompRelease", queryHeader, currentKeywords, 0, "BusCompReleasePointThreeSec", new[] { "0.3" }, BusCompRelease.POINT_THREE_SEC);
            new EnumToSwitch<BusCompRelease>("BusCompRelease", queryHeader, currentKeywords, 0, "BusCompReleasePointSixSec", new[] { "0.6" }, BusCompRelease.POINT_SIX_SEC);
            new EnumToSwitch<BusCompRelease>("BusCompRelease", queryHeader, currentKeywords, 0, "BusCompReleaseOnePointTwoSec", new[] { "1.2" }, BusCompRelease.ONE_POINT_TWO_SEC);
            new EnumToSwitch<BusCompRelease>("BusCompRelease", queryHeader, currentKeywords, 0, "BusCompReleaseAuto", new[] { "Auto" }, BusCompRelease.AUTO);
            new EnumToSwitch<BusCompRelease>("BusCompRelease", queryHeader, currentKeywords, 0, "BusCompCycleRelease", null, Enum.GetValues(typeof(BusCompRelease)).Cast<BusCompRelease>().ToList(), null);
        }

        private void SortComponent(AssignerRegularity queryHeader, int currentKeywords)
        {
            // Ratio offers three fixed choices plus a cycle switch over every BusCompRatio member.
            new EnumToSwitch<BusCompRatio>("BusCompRatio", queryHeader, currentKeywords, 0, "BusCompRatioTwo", new[] { "2" }, BusCompRatio.TWO);
            new EnumToSwitch<BusCompRatio>("BusCompRatio", queryHeader, currentKeywords, 0, "BusCompRatioFour", new[] { "4" }, BusCompRatio.FOUR);
            new EnumToSwitch<BusCompRatio>("BusCompRatio", queryHeader, currentKeywords, 0, "BusCompRatioTwenty", new[] { "20" }, BusCompRatio.TWENTY);
            new EnumToSwitch<BusCompRatio>("BusCompRatio", queryHeader, currentKeywords, 0, "BusCompCycleRatio", null, Enum.GetValues(typeof(BusCompRatio)).Cast<BusCompRatio>().ToList(), null);
        }

        /// <summary>
        /// Takes a process from the pool under the same lock the update methods use. An update
        /// therefore either finds no process and skips, or sees the newly assigned one.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            lock (base.previousSession)
            {
                this.PublishFunction = AddCommand.BusComps.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the pool only when one is held, and always clears the field.
        /// Later updates then skip, and a second call does not free the same object twice.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (base.previousSession)
            {
                if (this.PublishFunction != null)
                {
                    AddCommand.BusComps.Free(this.PublishFunction);
                }
                this.PublishFunction = null;
            }
        }

        /// <summary>
        /// The base work runs first, then the meter function refreshes its source information.
        /// </summary>
        public override void DisableDatabase()
        {
            base.DisableDatabase();
            this.syncObjectInitialized.UpdateMeterSourceInfo();
        }

        public override int NumInputs
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Current system sample rate, used as the divisor for the attack and release coefficients.
        /// A rate of 0 would make those divisions produce infinity, or NaN where the numerator is
        /// also 0.
        /// </summary>
        protected double BuildBuilder()
        {
            return SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Maps the threshold value linearly with value * -0.46 + 4.6. For example, 0 gives 4.6 and
        /// -10 gives 9.2.
        /// </summary>
        public void EnableAspect()
        {
            lock (base.previousSession)
            {
                if (this.PublishFunction != null)
                {
                    double realValue = this.keywordsHeader.CurrentRealValue.RealValue;
                    double num = (realValue * -0.46) + 4.6;
                    this.PublishFunction.ThresholdCoeff = num;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompProcessingBlock.UpdateThreshold() called for \"{0} {1}\". GUI value {2}, written DSP value {3}", new object[] { base.Regularity, base.Regular, realValue, num });
                }
            }
        }

        /// <summary>
        /// Converts the makeup value from dB to a linear factor with 10^(dB/20). For example, 6 dB
        /// gives about 1.995 and 0 dB gives 1.0.
        /// </summary>
        public void RegisterVector()
        {
            lock (base.previousSession)
            {
                if (this.PublishFunction != null)
                {
                    double realValue = this.addressList.CurrentRealValue.RealValue;
                    double num = Math.Pow(10.0, realValue / 20.0);
                    this.PublishFunction.MakeUpCoeff = num;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompProcessingBlock.UpdateMakeUp() called for \"{0} {1}\". GUI value {2}, written DSP value {3}", new object[] { base.Regularity, base.Regular, realValue, num });
                }
            }
        }

        /// <summary>
        /// Picks a per-choice attack constant, scales it by 44100 divided by the current rate, and
        /// writes three values derived from it.
        /// </summary>
        public void DeployDevice()
        {
            lock (base.previousSession)
            {
                if (this.PublishFunction != null)
                {
                    double db = this.BuildBuilder();
                    BusCompAttack currentEnumValue = this.logEnabled.CurrentEnumValue.EnumValue;
                    double num2;
                    switch (currentEnumValue)
                    {
                        case BusCompAttack.POINT_ONE_MS:
                            num2 = 0.07256;
                            break;

                        case BusCompAttack.POINT_THREE_MS:
                            num2 = 0.03628;
                            break;

                        case BusCompAttack.ONE_MS:
                            num2 = 0.01451;
                            break;

                        case BusCompAttack.THREE_MS:
                            num2 = 0.00508;
                            break;

                        case BusCompAttack.TEN_MS:
                            num2 = 0.00145;
                            break;

                        case BusCompAttack.THIRTY_MS:
                            num2 = 0.00044;
                            break;

                        // An unexpected enum value leaves num2 at 0, so AttackCoeff and FastAttack
                        // are written as 0 while SlowAttRel is still set.
                        default:
                            num2 = 0.0;
                            rootFont.TraceEvent(TraceEventType.Error, 0, "BusCompProcessingBlock.UpdateAttack(): ERROR: Invalid guiAttack {0}", new object[] { currentEnumValue });
                            break;
                    }
                    // Worked example at 48000 Hz with ONE_MS: 0.01451 * 44100 = 639.891, divided
                    // by 48000 gives AttackCoeff ≈ 0.013331 and FastAttack ≈ 0.026662. At 44100 Hz
                    // the table value is written unchanged.
                    num2 *= 44100.0;
                    double num3 = num2 / db;
                    double num4 = num3 * 2.0;
                    // ReduceDeployment writes SlowAttRel with the same formula, so either method
                    // leaves the same value for a given rate, for example 0.00001 at 48000 Hz.
                    double num5 = 0.48000000000000004 / db;
                    this.PublishFunction.AttackCoeff = num3;
                    this.PublishFunction.FastAttack = num4;
                    this.PublishFunction.SlowAttRel = num5;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompProcessingBlock.UpdateAttack() called for \"{0} {1}\". GUI value {2}, written DSP values AttackCoeff {3}, FastAttack {4} and SlowAttRel {5}", new object[] { base.Regularity, base.Regular, currentEnumValue, num3, num4, num5 });
                }
            }
        }

        /// <summary>
        /// Picks a per-choice release constant, scales it like the attack, and also writes the auto
        /// flag, a fast release and SlowAttRel.
        /// </summary>
        public void ReduceDeployment()
        {
            lock (base.previousSession)
            {
                if (this.PublishFunction != null)
                {
                    double db = this.BuildBuilder();
                    BusCompRelease currentEnumValue = this.nextLog.CurrentEnumValue.EnumValue;
                    double num2;
                    bool flag = false;
                    switch (currentEnumValue)
                    {
                        case BusCompRelease.POINT_ONE_SEC:
                            num2 = 0.0002;
                            break;

                        // Worked example at 48000 Hz with POINT_THREE_SEC: 0.00015 * 44100 / 48000
                        // gives ReleaseCoeff ≈ 0.000138.
                        case BusCompRelease.POINT_THREE_SEC:
                            num2 = 0.00015;
                            break;

                        case BusCompRelease.POINT_SIX_SEC:
                            num2 = 9E-05;
                            break;

                        case BusCompRelease.ONE_POINT_TWO_SEC:
                            num2 = 5.0E-05;
                            break;

                        // AUTO uses the same constant as ONE_POINT_TWO_SEC and differs from it
                        // only by setting AutoRelease to 1.0.
                        case BusCompRelease.AUTO:
                            num2 = 5.0E-05;
                            flag = true;
                            break;

                        default:
                            num2 = 0.0;
                            rootFont.TraceEvent(TraceEventType.Error, 0, "BusCompProcessingBlock.UpdateRelease(): ERROR: Invalid guiRelease {0}", new object[] { currentEnumValue });
                            break;
                    }
                    // The process takes the auto flag as a double, 1.0 for AUTO and 0.0 for every
                    // other choice, including the error case.
                    double num3 = flag ? 1.0 : 0.0;
                    double num4 = (num2 * 44100.0) / db;
                    // FastRelease depends only on the rate, for example 24 / 48000 = 0.0005.
                    double num5 = 24.0 / db;
                    double num6 = 0.48000000000000004 / db;
                    this.PublishFunction.AutoRelease = num3;
                    this.PublishFunction.ReleaseCoeff = num4;
                    this.PublishFunction.FastRelease = num5;
                    this.PublishFunction.SlowAttRel = num6;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompProcessingBlock.UpdateRelease() called for \"{0} {1}\". GUI value {2}, written DSP values AutoRelease {3}, ReleaseCoeff {4}, FastRelease {5} and SlowAttRel {6}", new object[] { base.Regularity, base.Regular, currentEnumValue, num3, num4, num5, num6 });
                }
            }
        }

        /// <summary>
        /// Writes a fixed pair of offset and gain coefficients for each ratio choice. Nothing here
        /// depends on the sample rate, so a rate change does not refresh it.
        /// </summary>
        public void QuoteActivity()
        {
            lock (base.previousSession)
            {
                if (this.PublishFunction != null)
                {
                    double num3;
                    BusCompRatio currentEnumValue = this.keywords.CurrentEnumValue.EnumValue;
                    double num2 = 0.0;
                    switch (currentEnumValue)
                    {
                        case BusCompRatio.TWO:
                            num2 = 0.0;
                            num3 = 0.059566214352901048;
                            break;

                        case BusCompRatio.FOUR:
                            num2 = 3350000.0;
                            num3 = 0.33496543915782767;
                            break;

                        case BusCompRatio.TWENTY:
                            num2 = 5310000.0;
                            num3 = 0.87096358995608065;
                            break;

                        // An unexpected ratio writes 0 for both coefficients after logging an
                        // error.
                        default:
                            num2 = 0.0;
                            num3 = 0.0;
                            rootFont.TraceEvent(TraceEventType.Error, 0, "BusCompProcessingBlock.UpdateRatio(): ERROR: Invalid guiRatio {0}", new object[] { currentEnumValue });
                            break;
                    }
                    this.PublishFunction.RatioOffsetCoeff = num2;
                    this.PublishFunction.RatioGainCoeff = num3;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompProcessingBlock.UpdateRatio() called for \"{0} {1}\". GUI value {2}, written DSP values RatioOffsetCoeff {3} and RatioGainCoeff {4}", new object[] { base.Regularity, base.Regular, currentEnumValue, num2, num3 });
                }
            }
        }

        /// <summary>
        /// Converts the input gain value with ProcessingBlockUtils.DBToGain and writes the result
        /// as InputGain.
        /// </summary>
        public void OrderProject()
        {
            lock (base.previousSession)
            {
                if (this.PublishFunction != null)
                {
                    double realValue = this.colorCollection.CurrentRealValue.RealValue;
                    double num = ProcessingBlockUtils.DBToGain(realValue);
                    this.PublishFunction.InputGain = num;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompProcessingBlock.UpdateInputGain() called for \"{0} {1}\". GUI value {2}, written DSP value InputGain={3}", new object[] { base.Regularity, base.Regular, realValue, num });
                }
            }
        }

        /// <summary>
        /// The mix value is treated as a percentage, so 50 becomes 0.5 and 100 becomes 1.0.
        /// </summary>
        public void ExitStub()
        {
            lock (base.previousSession)
            {
                if (this.PublishFunction != null)
                {
                    double realValue = this.childUrl.CurrentRealValue.RealValue;
                    double num = realValue / 100.0;
                    this.PublishFunction.Mix = num;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value Mix={3}", new object[] { base.Regularity, base.Regular, realValue, num });
                }
            }
        }

        /// <summary>
        /// The external key switch state is written straight through without any conversion.
        /// </summary>
        public void BuildClient()
        {
            lock (base.previousSession)
            {
                if (this.PublishFunction != null)
                {
                    bool boolValue = this.generatorInitialized.CurrentBoolValue.BoolValue;
                    this.PublishFunction.UseExternalKey = boolValue;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateUseExternalKey({0}) called for \"{1} {2}\"", new object[] { boolValue, base.Regularity, base.Regular });
                }
            }
        }

        /// <summary>
        /// The filter frequency is written unchanged in Hz. The trace reads the value back from the
        /// process, so it shows what was actually stored.
        /// </summary>
        public void CopyImage()
        {
            lock (base.previousSession)
            {
                if (this.PublishFunction != null)
                {
                    this.PublishFunction.ScHpfFreqHz = this.categoryPosition.CurrentRealValue.RealValue;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateScHpfFreq() called for \"{0} {1}\". Written DSP value ScHpfFreqHz={2}", base.Regularity, base.Regular, this.PublishFunction.ScHpfFreqHz));
                }
            }
        }

        /// <summary>
        /// Records which feed is in use and then resets the sidechain listen function, if that
        /// function exists.
        /// </summary>
        void LineLoader.DisconnectResource(SoloBusToFeed queryHeader)
        {
            this.firstUri = queryHeader;
            if (this.propStoreSet != null)
            {
                this.propStoreSet.UncheckDockingPane();
            }
        }

        /// <summary>
        /// Delegates to SoloFeedHelpers with the feed recorded by DisconnectResource and the given
        /// regularity and index.
        /// </summary>
        bool Bookmark.SortResource(AssignerRegularity queryHeader, int currentKeywords)
        {
            return SoloFeedHelpers.FeedsSoloBus(this.firstUri, queryHeader, currentKeywords);
        }

        /// <summary>
        /// Reads output slot 1 under the lock and returns null whenever no process is allocated.
        /// </summary>
        int? Bookmark.CheckComponent()
        {
            int? nullable = null;
            lock (base.previousSession)
            {
                if (this.PublishFunction != null)
                {
                    nullable = this.PublishFunction.GetOutputSlot(1);
                }
            }
            return nullable;
        }

        /// <summary>
        /// Resets the sidechain listen function in the same way as DisconnectResource, but leaves
        /// the stored feed unchanged.
        /// </summary>
        void Bookmark.EnableDeployment()
        {
            if (this.propStoreSet != null)
            {
                this.propStoreSet.UncheckDockingPane();
            }
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        IPannerGains Bookmark.PublishForm()
        {
            return null;
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        FormatComponent Bookmark.ConnectAssembly
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Ratio parameter function whose hardware updates are forwarded to the owning
    /// ReferenceSettings.
    /// </summary>
    internal class QueueSet : EnumGenericFunction<BusCompRatio>
    {
        private ReferenceSettings childCancel;
        private const BusCompRatio parentUserData = BusCompRatio.TWO;
        /// <summary>
        /// Default value TWO, held in one static event-args instance shared by every QueueSet.
        /// </summary>
        private static readonly EnumValueEventArgs<BusCompRatio> generatorCache = new EnumValueEventArgs<BusCompRatio>(parentUserData);

        /// <summary>
        /// Wires up the assigner with the ratio legends, snapshot storage using the owner's
        /// AutoSection, and master-slave grouping. The int and the AssignerRegularity are passed to
        /// the assigner in the opposite order from the one they are received in.
        /// </summary>
        public QueueSet(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, ReferenceSettings nodeLength)
            : base(generatorCache, null, false)
        {
            this.childCancel = nodeLength;
            base.SetFunctions(new EnumGenericAssignerFunction<BusCompRatio>(queryHeader, firstUserData, currentKeywords, timerMap, StandardLegends.DynRatioLegends, this, DisplayAs.DEFAULT), new SnapshotStorageGenericStorage(this, nodeLength.AutoSection, null), new LinkToMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        /// <summary>
        /// Logs the new value and then has the owner recompute and write the ratio coefficients.
        /// </summary>
        protected override void UpdateHardware()
        {
            ReferenceSettings.rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompRatioFunction: Update Hardware called with value {0}", new object[] { base.CurrentEnumValue.EnumValue });
            this.childCancel.QuoteActivity();
        }
    }

    /// <summary>
    /// Release parameter function that has the same structure as QueueSet, with POINT_ONE_SEC as
    /// its default.
    /// </summary>
    internal class Memory : EnumGenericFunction<BusCompRelease>
    {
        private ReferenceSettings childCancel;
        private const BusCompRelease parentUserData = BusCompRelease.POINT_ONE_SEC;
        private static readonly EnumValueEventArgs<BusCompRelease> generatorCache = new EnumValueEventArgs<BusCompRelease>(parentUserData);

        public Memory(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, ReferenceSettings nodeLength)
            : base(generatorCache, null, false)
        {
            this.childCancel = nodeLength;
            // Uses the release legends in place of the ratio legends and otherwise registers the
            // same storage and grouping as QueueSet.
            base.SetFunctions(new EnumGenericAssignerFunction<BusCompRelease>(queryHeader, firstUserData, currentKeywords, timerMap, StandardLegends.DynReleaseLegends, this, DisplayAs.DEFAULT), new SnapshotStorageGenericStorage(this, nodeLength.AutoSection, null), new LinkToMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        /// <summary>
        /// Logs the new value and then has the owner recompute the release coefficients, which also
        /// rewrites SlowAttRel.
        /// </summary>
        protected override void UpdateHardware()
        {
            ReferenceSettings.rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompReleaseFunction: Update Hardware called with value {0}", new object[] { base.CurrentEnumValue.EnumValue });
            this.childCancel.ReduceDeployment();
        }
    }
}
