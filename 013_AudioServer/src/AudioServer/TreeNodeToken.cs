/*
 * Builds one monitor section for a given regularity and regular around a central BitmapQueue.
 * ChangeVector creates the sources and FormatOutline creates the destinations, including two
 * groups of 24 external input slots. Sources and destinations are registered with
 * LocalAudioIORegistry, exposed together as AllRoutableComponents, and given per-slot name labels
 * on the two external selectors. Setting ReduceOptions switches the assigner function and raises
 * queryCount, which the ViewService created here uses to reapply formats. The constructor steps
 * run in a fixed order because each step reads fields filled by an earlier one.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;

namespace AudioServer
{

    using System;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ConsoleIO;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.UtilsLib;

    internal class TreeNodeToken
    {
        /// <summary>
        /// External input slots per group; BuildSelection checks the 1-based slot number against
        /// this.
        /// </summary>
        public const int lockCache = 24;
        public const int lastLog = 2;
        private readonly AssignerRegularity userDataMap;
        private readonly int parentPath;
        private IEnumerable<ContextConverter> currentTimer;
        private IEnumerable<NetworkSettings> pathAvailable;
        private readonly IEnumerable<FileEventArgs> userDataHeader;
        private readonly ViewService previousName;
        private bool managerSet;
        private readonly BitmapQueue rootSession;
        /// <summary>
        /// Two groups indexed by external number minus one, each holding 24 SymbolStack slots
        /// filled by FormatOutline.
        /// </summary>
        private readonly SymbolStack[][] firstVersion = new SymbolStack[2][];
        /// <summary>
        /// Name labels parallel to firstVersion, one per slot, filled in the constructor.
        /// </summary>
        private readonly AspectLayout[][] previousSession = new AspectLayout[2][];

        public TreeNodeToken(AssignerRegularity lockCache, int lastLog, DirectoryConverter userDataMap, bool parentPath)
        {
            this.userDataMap = lockCache;
            this.parentPath = lastLog;
            rootSession = new BitmapQueue(lockCache, lastLog, (AutoSection)31, this, userDataMap, parentPath, (LedColourType)10);
            // Runs while managerSet is still false, so the assigner starts switched off.
            this.NavigateMemory();
            this.ChangeVector();
            this.FormatOutline();
            // Needs both currentTimer and pathAvailable, so ChangeVector and FormatOutline must
            // run first; Concat on a null sequence throws ArgumentNullException.
            userDataHeader = this.currentTimer.Concat<FileEventArgs>((IEnumerable<FileEventArgs>)this.pathAvailable);
            this.UncheckProject();
            ActivatorEditor capabilitiesAnalayser = new ActivatorEditor(lockCache, lastLog, (AutoSection)31, this, 1);
            if (parentPath)
                capabilitiesAnalayser.BuildIcon();
            // ViewService reads Regularity, Regular, AllRoutableComponents and SelectAddin
            // straight away, so it is created only after those are set.
            previousName = new ViewService(this);
            var dictionary1 = new Dictionary<IDspDest, RoutedSourceNameLabeller>[2];
            // For each external group, maps every slot destination to its labeller and builds a
            // label named MonitorSectionExternal1SourceNameLabel or
            // MonitorSectionExternal2SourceNameLabel that carries the 0-based slot number.
            for (int index = 1; index <= 2; ++index)
            {
                dictionary1[index - 1] = new Dictionary<IDspDest, RoutedSourceNameLabeller>();
                previousSession[index - 1] = new AspectLayout[TreeNodeToken.lockCache];
                int num = 0;
                string instanceName = "MonitorSectionExternal" + (object)index + "SourceNameLabel";
                foreach (SymbolStack dest in this.firstVersion[index - 1])
                {
                    dictionary1[index - 1][(IDspDest)dest] = dest.DeployContext();
                    previousSession[index - 1][num] = new AspectLayout(instanceName, lockCache, lastLog, num, dictionary1[index - 1][(IDspDest)dest], rootSession, index);
                    ++num;
                }
            }
            // The first selector gets external 1's labellers and the second gets external 2's.
            MultiDspRoutePointSwitching.AdaptDestSelectorFunction((IntRealGenericFunction)this.rootSession.IncreaseToolbar, dictionary1[0], 1);
            MultiDspRoutePointSwitching.AdaptDestSelectorFunction((IntRealGenericFunction)this.rootSession.SaveQueue, dictionary1[1], 1);
            rootSession.ClearAction();
        }

        public AssignerRegularity Regularity => userDataMap;

        public int Regular => parentPath;

        public IEnumerable<FileEventArgs> AllRoutableComponents => userDataHeader;

        public ViewService Formatter => previousName;

        public bool ReduceOptions
        {
            get => managerSet;
            set
            {
                // Setting the same value does nothing, so queryCount fires only on a real change.
                if (managerSet == value)
                    return;
                managerSet = value;
                NavigateMemory();
                queryCount?.Invoke();
            }
        }

        public event Action queryCount;

        public SymbolStack[] DisconnectPackage(int lockCache)
        {
            return firstVersion[lockCache - 1];
        }

        public BitmapQueue SelectAddin => rootSession;

        /// <summary>
        /// 1-based position of Regular within its regularity's range. For example, a regular two
        /// above the minimum gives 3, and RemovePlugin is then "3".
        /// </summary>
        public int CopyControl => Regular - (int)AssignerRegularityHelper.Min(Regularity) + 1;

        public string RemovePlugin => CopyControl.ToString();

        /// <summary>
        /// Both arguments are 1-based: the external group (1 or 2) first, then the slot (1 to 24).
        /// Out-of-range values assert and do nothing else, and a null slot is skipped.
        /// </summary>
        public void BuildSelection(int lockCache, int lastLog)
        {
            if (lastLog < 1 || lastLog > TreeNodeToken.lockCache)
            {
                PriroraAssert.Assert(false, string.Format("sourceInputNum={0} out of range", lastLog));
            }
            else if (lockCache < 1 || lockCache > 2)
            {
                PriroraAssert.Assert(false, string.Format("externalNum={0} out of range", lockCache));
            }
            else
            {
                var sourceNode = this.firstVersion[lockCache - 1][lastLog - 1];
                sourceNode?.LoadTeltanex();
            }
        }

        /// <summary>
        /// Prefers the slot's name-label text and falls back to the SymbolStack's own text, or to
        /// an empty string if the group array is null. Arguments are 1-based and are not
        /// range-checked here.
        /// </summary>
        public string UpdateToolbar(int lockCache, int lastLog)
        {
            var sourceNameLabel = this.previousSession[lockCache - 1]?[lastLog - 1];
            if ((object)sourceNameLabel != null)
                return sourceNameLabel.ExitIcon();
            var sourceNodeArray = this.firstVersion[lockCache - 1];
            return sourceNodeArray == null ? string.Empty : sourceNodeArray[lastLog - 1].BatchBuildConfig();
        }

        /// <summary>
        /// Index values follow creation order, not sequence order. The GroupProvider pair gets 6
        /// and 7 and the second ServerFactory gets 8, yet in currentTimer the ServerFactory values
        /// come before the ControlScope values and the GroupProviders come last.
        /// </summary>
        private void ChangeVector()
        {

            int index = 1;

            var oscWindows = new Dictionary<int, ContextConverter>();
            var safeVideo = new Dictionary<int, ContextConverter>();
            DeviceHelper device = new DeviceHelper(this.rootSession){Index = index++};
            OutlineDictionary editorSource = new OutlineDictionary(this.rootSession){Index = index++};
            oscWindows[1] = new ServerFactory(1, this.rootSession){Index = index++};
            safeVideo[1] = new ControlScope(1, this.rootSession){Index = index++};
            ConnectionInvoker cache = new ConnectionInvoker(this.rootSession){Index = index++};
            Dictionary<int, ContextConverter> dictionary6 = new Dictionary<int, ContextConverter>();
            for (int index1 = 1; index1 <= 2; ++index1)
                dictionary6[index1] = new GroupProvider(index1, this.rootSession){Index = index++};
            oscWindows[2] = new ServerFactory(2, this.rootSession){Index = index++};
            safeVideo[2] = new ControlScope(2, this.rootSession){Index = index};
            currentTimer = new ContextConverter[] { device, editorSource }.Concat<ContextConverter>((IEnumerable<ContextConverter>)oscWindows.Values).Concat<ContextConverter>((IEnumerable<ContextConverter>)safeVideo.Values).Concat<ContextConverter>(new ContextConverter[] { cache }).Concat<ContextConverter>((IEnumerable<ContextConverter>)dictionary6.Values);
        }

        /// <summary>
        /// Index values match sequence order: the DeviceService is 1, external 1 slots get 2 to 25,
        /// external 2 slots get 26 to 49, and the six single destinations take 50 to 55.
        /// </summary>
        private void FormatOutline()
        {
            int index = 1;
            DeviceService eventManager = new DeviceService(this.rootSession){Index = index++};
            for (int lockCache = 1; lockCache <= 2; ++lockCache)
            {
                firstVersion[lockCache - 1] = new SymbolStack[TreeNodeToken.lockCache];
                for (int index1 = 1; index1 <= TreeNodeToken.lockCache; ++index1)
                    firstVersion[lockCache - 1][index1 - 1] = new SymbolStack(lockCache, index1, this.rootSession){Index = index++};
            }

            ClientManager monitorBox = new ClientManager(this.rootSession){Index = index++};
            DiskInfo global = new DiskInfo(this.rootSession){Index = index++};
            LineList allInternal = new LineList(this.rootSession){Index = index++};
            DomainSite alternate = new DomainSite(this.rootSession){Index = index++};
            BuilderStream alt = new BuilderStream(this.rootSession){Index = index++};
            OutlineConverter pfl = new OutlineConverter(this.rootSession){Index = index};
            pathAvailable = new NetworkSettings[] { eventManager }.Concat<NetworkSettings>(firstVersion[0]).Concat<NetworkSettings>(firstVersion[1]).Concat<NetworkSettings>(new NetworkSettings[] { monitorBox }).Concat<NetworkSettings>(new NetworkSettings[] { global }).Concat<NetworkSettings>(new NetworkSettings[] { allInternal }).Concat<NetworkSettings>(new NetworkSettings[] { alternate }).Concat<NetworkSettings>(new NetworkSettings[] { alt }).Concat<NetworkSettings>(new NetworkSettings[] { pfl });
        }

        private void UncheckProject()
        {

            LocalAudioIORegistry instance = LocalAudioIORegistry.Instance;
            // The range is keyed by Regular and named by RemovePlugin; its sources and
            // destinations are the same sequences exposed through AllRoutableComponents.
            AudioSlotIORange audioSlotIoRange = new AudioSlotIORange(SubHostIdAssignerRegularityExtensions.ToSubHostId((AssignerRegularity)63), Regular);
            audioSlotIoRange.SlotName = RemovePlugin;
            audioSlotIoRange.Dests = (IEnumerable<IDspDest>)pathAvailable;
            audioSlotIoRange.Sources = (IEnumerable<IDspSource>)currentTimer;
            instance.Register(audioSlotIoRange);
        }

        private void NavigateMemory()
        {
            // The function is on exactly when ReduceOptions is true.
            rootSession.SetAssignerFunctionEnableState(!ReduceOptions ? FunctionEnableState.off : FunctionEnableState.on);
        }
    }
}
