/*
 * Builds a BBC PPM meter block. The constructor creates one meter leg function per metered value
 * of BbcPpmProcess, an S20 switch, two M/S display switches and a read-only leg count, and
 * registers each of them with the base block. A DSP BbcPpmProcess is taken from the engine pool in
 * UncheckXmlFile and returned in ChangeConnection, both under the previousSession lock that also
 * guards the DSP writes in this class. S20 changes arrive through OutlineScope.UpdateHardware, the
 * M3 gain is read again whenever the default fold-down gains change, and a format change publishes
 * the leg count and limits outputs to mono when there is one leg. DeploymentDictionary is a mute
 * switch that forwards to a MemoryResolver, and ActivityDictionary is a two-in, two-out process
 * block that records input routes and outputs silence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    ///     Block that represents a BBC ppm meter.
    /// </summary>
    internal class IconToken : ControlInfo, PackageStack
    {
        private static readonly SeverityTraceSource rootFont = new SeverityTraceSource("BbcPpmBlock");
        /// <summary>
        /// Count of names in BbcPpmMeteredValue, so the constructor builds one leg function per
        /// metered value, and adding an enum member adds a leg.
        /// </summary>
        private static readonly int activeContainer = Enum.GetNames(typeof(BbcPpmProcess.BbcPpmMeteredValue)).Length;
        /// <summary>
        /// Meter leg functions in metered-value order; AttachProcess never changes the output
        /// validity of index 0.
        /// </summary>
        private readonly List<Aspect> reasonList;
        private readonly OutlineScope firstNames;
        /// <summary>
        /// Publishes the current leg count, which AttachProcess requires to be 1 or 2.
        /// </summary>
        private readonly ReadonlyIntAssignerFunction previousAddress;
        private readonly BookmarkTable colorPosition;
        private readonly BookmarkTable parentNode;
        public IconToken(AssignerRegularity queryHeader, int currentKeywords, AutoSection firstUserData)
            : base(queryHeader, currentKeywords, firstUserData, LedColourType.VIOLET, false, false)
        {
            reasonList = new List<Aspect>();
            AddGroupAwareFunction();
            // The loop index is passed twice, as the number argument and as the last argument, so
            // leg i carries i in both places, e.g. the third leg gets 2 and 2.
            for (int i = 0; i < activeContainer; i++)
            {
                reasonList.Add(new Aspect("BbcPpmMeter", queryHeader, currentKeywords, i, this,
                    GroupingAwareFunction, i));
            }

            foreach (Aspect leg in reasonList)
            {
                StoreAssignerFunction(leg);
            }

            StoreFunction(firstNames = new OutlineScope("BbcPpmS20", queryHeader, currentKeywords, 0, this));
            StoreFunction(colorPosition = new BookmarkTable("BbcPpmMeterBridgeShowMS", queryHeader, currentKeywords,
                0, this));
            StoreFunction(parentNode = new BookmarkTable("BbcPpmSmallScreenShowMS", queryHeader, currentKeywords, 0,
                this));
            StoreAssignerFunction(previousAddress = new ReadonlyIntAssignerFunction("BbcPpmNumLegs", queryHeader,
                currentKeywords, 0));
            // colorPosition must already be assigned here because its assigner function id is
            // dereferenced; the switch object is not kept in a field.
            new InvertSwitch(colorPosition.GenericAssignerFunction.Id, "BbcPpmMeterBridgeShowMS.invert",
                new[] { "L/R", "View L/R" });
            // Links the S20 function and the small-screen M/S function through their network ids,
            // with NoFunctionId as the first id; this object is not kept either.
            new TwoToOneSwitch(new NetworkFunctionId(CommonFunctionIds.NoFunctionId), new NetworkFunctionId("BbcPpmS20", queryHeader, currentKeywords, 0),
                new FunctionId("BbcPpmS20.SmallScreen", queryHeader, currentKeywords, 0),
                new NetworkFunctionId("BbcPpmSmallScreenShowMS", queryHeader, currentKeywords, 0));
            // Sends the M3 gain again each time the default fold-down gains change.
            Singleton<DefaultFolddownDefaultXyPanner>.Instance.DefaultGainsChanged +=
                TestBookmark;
            // Reads the current gain at once; while no DSP process is allocated the value is read
            // but not written.
            HideMethod();
            AddResetFunction("BbcPpmReset");
            OrderDialog("BbcPpmIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);
            firstVersion.GenericAssignerFunction.SetInputValidity(InputValidity.ALL_INPUT, true);
            // The format-change subscription waits until format info is ready, because
            // ShowBookmark attaches nothing while FormatInfo is null.
            CallWhenFormatInfoReady(ShowBookmark);
        }
        public override int NumInputs => 2;

        public override int NumOutputs => 2;
        /// <summary>
        /// The allocated DSP process, held in the base wrapperEnabled field; the cast gives null
        /// when that field is empty or holds another type.
        /// </summary>
        private BbcPpmProcess DetachClient
        {
            get => wrapperEnabled as BbcPpmProcess;
            set => wrapperEnabled = value;
        }

        /// <summary>
        /// Takes a BbcPpmProcess from the engine pool under the same lock the DSP writes use, so a
        /// write never runs while the reference is being set.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            lock (previousSession)
            {
                DetachClient = DspEngine.AddCommand.BbcPpms.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the pool and clears the reference, so later writes find null and
        /// do nothing, and a second call frees nothing.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                if (DetachClient != null)
                {
                    DspEngine.AddCommand.BbcPpms.Free(DetachClient);
                    DetachClient = null;
                }
            }
        }
        /// <summary>
        /// Each leg refreshes its own meter source information; this method only visits them all.
        /// </summary>
        public void DisableDatabase()
        {
            foreach (Aspect leg in reasonList)
            {
                leg.UpdateMeterSourceInfo();
            }
        }
        private void TestBookmark(object queryHeader, EventArgs currentKeywords)
        {
            HideMethod();
        }
        /// <summary>
        /// Subscribes CopyBitmap to format changes; if FormatInfo is still null, nothing is
        /// attached.
        /// </summary>
        private void ShowBookmark()
        {
            IFormatAware formatInfo = FormatInfo;
            if (formatInfo != null)
            {
                formatInfo.FormatChangedEvent += CopyBitmap;
            }
        }
        private void CopyBitmap(FormatChangeType _)
        {
            OpenActivator();
        }
        /// <summary>
        /// Publishes the leg count and then applies output validity; e.g. a mono format gives 1,
        /// which is sent as the count and makes every function except leg 0 MONO_ONLY.
        /// </summary>
        private void OpenActivator()
        {
            IFormatAware formatInfo = FormatInfo;
            if (formatInfo != null)
            {
                int numLegs = formatInfo.NumLegs;
                previousAddress.SendValue(numLegs);
                AttachProcess(numLegs);
            }
        }

        #region DSP write functions

        /// <summary>
        /// Sends the S20 switch state to the DSP when OutlineScope.UpdateHardware calls it, and
        /// does nothing while no process is allocated.
        /// </summary>
        public void PrintAction()
        {
            lock (previousSession)
            {
                if (DetachClient != null)
                {
                    bool currentValue = firstNames.CurrentBoolValue.BoolValue;
                    DetachClient.SetS20(currentValue);
                    rootFont.TraceEvent(TraceEventType.Verbose, 0,
                        @"UpdateS20 called for ""{0} {1}"". Set DSP value S20={2}", Regularity, Regular, currentValue);
                }
            }
        }
        private void HideMethod()
        {
            // Takes the fold-down gain from the first stereo format component to the first mono
            // format component, in that order; it is read before the lock is taken.
            double gain = Singleton<DefaultFolddownDefaultXyPanner>.Instance.GetGain(
                StandardFormats.StereoFormat.FormatComponents.FirstOrDefault(),
                StandardFormats.MonoFormat.FormatComponents.FirstOrDefault());
            lock (previousSession)
            {
                if (DetachClient != null)
                {
                    DetachClient.SetM3(gain);
                    rootFont.TraceEvent(TraceEventType.Verbose, 0,
                        @"UpdateM3Gain called for ""{0} {1}"". Set DSP value M3={2}", Regularity, Regular, gain);
                }
            }
        }
        /// <summary>
        /// queryHeader is the leg count; the assert allows only 1 or 2.
        /// </summary>
        private void AttachProcess(int queryHeader)
        {
            PriroraAssert.Assert(queryHeader == 2 || queryHeader == 1);
            // One leg maps to MONO_ONLY and two legs to ALL_OUTPUT, so e.g. 2 lets the S20 and
            // both M/S functions accept every output format.
            OutputValidity currentValidity = queryHeader == 1 ? OutputValidity.MONO_ONLY : OutputValidity.ALL_OUTPUT;
            firstNames.GenericAssignerFunction.SetOutputValidity(currentValidity, true);
            colorPosition.GenericAssignerFunction.SetOutputValidity(currentValidity, true);
            parentNode.GenericAssignerFunction.SetOutputValidity(currentValidity, true);
            // Starts at 1, so reasonList[0] keeps whatever validity it already had.
            for (int i = 1; i < reasonList.Count; i++)
            {
                reasonList[i].SetOutputValidity(currentValidity, true);
            }
        }
        #endregion
    }

    /// <summary>
    ///     DSP parameter for performing S20 legging for Bbc ppm metering block.
    /// </summary>
    class OutlineScope : BoolGenericFunction
    {
        /// <summary>
        /// The S20 switch starts off.
        /// </summary>
        private static readonly BoolValueEventArgs wrapperID = BoolValueEventArgs.False;
        private static readonly string[] childSession = { "S+20", "S +20dB", "Side +20dB" };

        /// <summary>
        /// Owning block, whose PrintAction makes the DSP write.
        /// </summary>
        private readonly IconToken activeAddress;

        /// <summary>
        ///     Construct a new function wrapping the Bbc ppm S20 processor parameter.
        /// </summary>
        public OutlineScope(string queryHeader, AssignerRegularity currentKeywords,
            int firstUserData, int timerMap, IconToken nodeLength)
            : base(wrapperID, false)
        {
            activeAddress = nodeLength;
            // Switch assigner with the S20 legends, snapshot storage in the owner's AutoSection,
            // and master/slave grouping.
            SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords,
                firstUserData, timerMap,
                childSession,
                this), new SnapshotStorageGenericStorage(this, nodeLength.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        ///     Called when the function value is sent to hardware.
        ///     This is processor specific.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The owning block reads CurrentBoolValue and writes it under its DSP lock.
            activeAddress.PrintAction();
        }
    }
    /// <summary>
    ///     DSP parameter for performing Mute.
    /// </summary>
    class DeploymentDictionary : BoolGenericFunction
    {
        private static readonly string[] childSession = { "Mute", "LFE Mute" };
        private readonly MemoryResolver wrapperLength;

        /// <summary>
        ///     Construct a new function wrapping a Mute processor parameter.
        /// </summary>
        public DeploymentDictionary(string queryHeader, AssignerRegularity currentKeywords,
            int firstUserData, int timerMap, MemoryResolver nodeLength)
            : base(BoolValueEventArgs.False, false)
        {
            wrapperLength = nodeLength;
            SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords,
                firstUserData, timerMap,
                childSession,
                this), new SnapshotStorageGenericStorage(this, wrapperLength.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
            // The mute LED uses green as its base colour.
            GenericAssignerFunction.SetBaseColour(LedColourType.GREEN, true);
        }

        /// <summary>
        ///     Called when the function value is sent to hardware.
        ///     This is processor specific.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The resolver makes the hardware write for the mute state.
            wrapperLength.ToggleDevice();
        }
    }
    /// <summary>
    /// Two-input, two-output process block that accepts every connection, remembers the route given
    /// for each input and reports silence on every output.
    /// </summary>
    class ActivityDictionary : ProcessBlock
    {
        private static readonly int currentWindow;
        private readonly BookmarkSite timerPosition;
        /// <summary>
        /// Per-input routes, both starting as SILENCE; they are indexed by input, so only 0 and 1
        /// are valid.
        /// </summary>
        private readonly int[] generatorInstance = Enumerable.ToArray(Enumerable.Repeat(FixedRoutes.SILENCE, 2));

        /// <summary>
        ///     Constructor.
        /// </summary>
        public ActivityDictionary( BookmarkSite queryHeader) : base(RegistryQueue.OrderDevice, currentWindow) 
        {
            timerPosition = queryHeader;
            // Marked used on construction; ProcessWindow clears the flag.
            m_used = true;
        }

        /// <summary>
        /// Called after all connections are complete and approved.
        /// </summary>
        public override void Init()
        {
        }
        public override int NumOutputs { get { return 2; } }
        public override int NumInputs { get { return 2; } }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
        }

        /// <summary>
        /// This is where we decide if a connection is acceptable or not.
        ///
        /// All connections are accepted.
        /// </summary>
        public override bool Check(Connection connection)
        {
            return true;
        }

        /// <summary>
        /// Every output reports SILENCE whatever its index.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.SILENCE;
        }

        /// <summary>
        /// Written under m_lock, which GetInputRoute also takes; an input other than 0 or 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                generatorInstance[input] = route;
            }
        }

        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                return generatorInstance[input];
            }
        }

        public void ProcessWindow()
        {
            m_used = false;
        }

        /// <summary>
        ///  Create an instance of this DSP block builder
        /// </summary>
        /// <returns>a new dsp block</returns>
        public static ActivityDictionary FormatSelection(BookmarkSite queryHeader)
        {
            return new ActivityDictionary(queryHeader);
        }
    }
}
