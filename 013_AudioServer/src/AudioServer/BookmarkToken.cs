/*
 * Builds a block of 24 numbered monitor inputs, plus one extra destination and one source,
 * registers them as an audio slot range, and keeps one input selected at a time. The constructor
 * creates the inputs first, then stores a label for each input and builds a label holder for each
 * one, then hooks the resolver's page function to those labels. Selection is 1-based and starts at
 * 1. ListMemory changes it, and IncreaseProject re-applies it only when the given number matches.
 * ExitPackage reads an input's text from its label holder and falls back to the input itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class BookmarkToken
    {
        /// <summary>
        /// Fixed number of numbered inputs. It sizes both arrays and bounds every 1-based index
        /// below.
        /// </summary>
        public const int nameToken = 24;
        private readonly int reasonCount;
        /// <summary>
        /// Currently selected input, 1-based. CopyCondition reads element syncObjectLength - 1.
        /// </summary>
        private int syncObjectLength;
        private readonly GroupResolver activeKeywords;
        private MenuItemInvoker reasonInstance;
        private readonly NodeInvoker[] activeNames = new NodeInvoker[nameToken];
        private readonly TreeNodeQueue[] colorEnabled = new TreeNodeQueue[nameToken];
        private IconManager keywords;
        private readonly Dictionary<IDspDest, RoutedSourceNameLabeller> firstId;
        public BookmarkToken(AssignerRegularity nameToken,
                                int reasonCount,
                                WindowManager syncObjectLength)
        {
            this.reasonCount = reasonCount;
            // The WindowManager argument goes only to the resolver. The field holds the selection,
            // so selection starts at input 1.
            this.syncObjectLength = 1;
            this.activeKeywords = new GroupResolver(nameToken, reasonCount, AutoSection.Monitor, this, syncObjectLength, LedColourType.Orange);
            // Must run before the loop below. The loop calls ShowGroup on every element of
            // activeNames and would fail on the null entries a fresh array holds.
            this.UpdateStub();
            this.firstId = new Dictionary<IDspDest, RoutedSourceNameLabeller>();
            this.colorEnabled = new TreeNodeQueue[BookmarkToken.nameToken];
            int i = 0;
            string baseName = "StudioMonitorMonitorSourceNameLabel";
            foreach (NodeInvoker wi in activeNames)
            {
                // Each input is its own dictionary key, and its label is kept so that FormatStream
                // can pass the whole map on.
                firstId[wi] = wi.ShowGroup();
                // i is 0-based, so input 1 gets index 0.
                colorEnabled[i] = new TreeNodeQueue(baseName, nameToken, reasonCount, i, firstId[wi], activeKeywords);
                i++;
            }
            this.FormatStream(this.activeKeywords.ChangePage);
        }

        public GroupResolver DeployCommand
        {
            get
            {
                return this.activeKeywords;
            }
        }
        public string ReplacePage
        {
            get
            {
                return QueueScope.CheckComponent(this.reasonCount);
            }
        }
        private void UpdateStub()
        {
            int widgetIndex = 1;

            // Indexes follow creation order: this destination gets 1, and inputs 1 to 24 get 2 to
            // 25.
            this.reasonInstance = new MenuItemInvoker(this.activeKeywords){Index = widgetIndex++};

            for (int i = 1; i <= nameToken; i++)
            {
                activeNames[i - 1] = new NodeInvoker(i, this, this.activeKeywords) { Index = widgetIndex++ };
            }

            // 25 destinations in total: the extra one first, then the inputs in number order.
            IDspDest[] dests = new IDspDest[] { this.reasonInstance }.Concat(this.activeNames).ToArray();
            IconManager[] sources = new[] { this.keywords=new IconManager(this.activeKeywords) };

            var rangeRegistry = LocalAudioIORegistry.Instance;
            var io = new AudioSlotIORange(AssignerRegularity.PerStudioMonitor.ToSubHostId(), this.reasonCount)
            {
                SlotName = ReplacePage,
                Dests = dests,
                Sources = sources
            };
            rangeRegistry.Register(io);
        }

        public void InsertEmulator()
        {
            for (int i = 1; i <= nameToken; i++)
                if (this.activeNames != null)
                    this.activeNames[i - 1].valuesSet();
            if (this.keywords != null)
                this.keywords.valuesSet();
        }

        private void CopyCondition()
        {
            this.activeNames[this.syncObjectLength - 1].AddSymbol();
        }
        public void IncreaseProject(int nameToken)
        {
            if (nameToken == this.syncObjectLength)
                this.CopyCondition();
        }
        public void ListMemory(int nameToken)
        {
            // Rejects numbers outside 1 to 24 before storing them, so CopyCondition never indexes
            // outside the array.
            if (nameToken < 1 || nameToken > BookmarkToken.nameToken)
                throw new ArgumentOutOfRangeException("source");

            this.syncObjectLength = nameToken;
            this.CopyCondition();
        }
        public string ExitPackage(int nameToken)
        {
            PriroraAssert.Assert(nameToken >= 1 && nameToken <= BookmarkToken.nameToken);
            // For example, input 3 reads element 2. The label holder's text wins whenever a holder
            // exists.
            TreeNodeQueue webBinding = this.colorEnabled[nameToken - 1];
            if (webBinding != null)
                return webBinding.ProcessXmlFile();
            NodeInvoker window = this.activeNames[nameToken - 1];
            return window != null ? window.JoinMenuItem() : string.Empty;
        }
        public Format InsertControl
        {
            get { return this.activeKeywords.SearchCondition; }
            set { this.activeKeywords.SearchCondition = value; }
        }
        public void FormatStream(IntRealGenericFunction nameToken)
        {
            MultiDspRoutePointSwitching.AdaptDestSelectorFunction(nameToken, this.firstId, 1);
        }
    }
}
