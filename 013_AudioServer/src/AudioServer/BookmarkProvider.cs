/*
 * Builds one monitor section. It owns a VectorType shared by all its routable sources and
 * destinations, numbers those components by Index in construction order, and registers them as one
 * slot range in the local audio IO registry. Each of the two external sections has 24
 * NodeSerializer destinations, each paired with a SolutionInfo label and a name labeller that is
 * handed to MultiDspRoutePointSwitching. The AllocateImage flag switches the VectorType's assigner
 * functions on or off and raises outputID when it changes. Construction order matters: the
 * VectorType comes first, then the source and destination lists, then registration and labelling,
 * which read those lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.RoutingEngine;
using PRIRORA.AudioEngine;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Centre section of the given queryHeader and currentKeywords.
    /// </summary>
    class BookmarkProvider
    {
        /// <summary>
        /// Number of source-name destinations per external section. Methods whose parameter is also
        /// named queryHeader must write BookmarkProvider.queryHeader to reach this value.
        /// </summary>
        public const int queryHeader = 24;

        private readonly AssignerRegularity firstUserData;
        /// <summary>
        /// This section's regular number, not the bool constructor argument of the same name.
        /// </summary>
        private readonly int timerMap;

        /// <summary>
        /// Lazy Concat sequences over the arrays and dictionaries built once in the constructor;
        /// they are enumerated afresh each time they are read.
        /// </summary>
        private IEnumerable<EmulatorHelper> nodeLength;
        private IEnumerable<Database> nextReason;
        /// <summary>
        /// Sources followed by destinations, typed as SolutionQueue; it wraps the two sequences as
        /// they stand when the constructor assigns it.
        /// </summary>
        private readonly IEnumerable<SolutionQueue> parentQuery;

        private readonly OptionsSerializer previousOutput;

        private bool namesSet;

        /// <summary>
        /// Fires when AllocateImage changes.
        /// </summary>
        public event Action outputID;

        /// <summary>
        /// Number of external sections, matching the outer length of categoryHeader and lastCancel.
        /// </summary>
        public const int currentKeywords = 2;

        /// <summary>
        /// The outer index is the external section number minus one; each inner array holds the 24
        /// NodeSerializers filled by CreateServerLayout.
        /// </summary>
        private readonly NodeSerializer[][] categoryHeader = new NodeSerializer[2][];
        private readonly VectorType childNode;
        /// <summary>
        /// SolutionInfo labels laid out like categoryHeader and filled by the constructor's
        /// labelling loop.
        /// </summary>
        private readonly SolutionInfo[][] lastCancel =
            new SolutionInfo[2][];

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="queryHeader"></param>
        /// <param name="currentKeywords"></param>
        /// <param name="firstUserData"></param>
        /// <param name="timerMap"></param>
        public BookmarkProvider(AssignerRegularity queryHeader, int currentKeywords, IconStack firstUserData, bool timerMap)
        {
            this.firstUserData = queryHeader;
            this.timerMap = currentKeywords;

            // Created before anything else, because every source and destination built below takes
            // it.
            childNode = new VectorType(queryHeader, currentKeywords, AutoSection.MonitorLCR, this,
                firstUserData, timerMap, PRIRORA.NetworkTypes.LedColourType.MonitorSection);

            // namesSet is still false here, so the assigner functions start disabled.
            CreateStubSet();
            CreateProcessManager();
            CreateServerLayout();

            // Requires CreateProcessManager and CreateServerLayout to have run, since it captures
            // the sequences they assign.
            parentQuery = nodeLength.Concat<SolutionQueue>(nextReason);

            RegisterSolution();
            // The QueueInvoker is not kept. IncreaseActivity is called only for the primary
            // section, which DialogScope makes the one with the minimum regular.
            var leg = new QueueInvoker(queryHeader, currentKeywords, AutoSection.MonitorLCR, this, 1);
            if (timerMap)
                leg.IncreaseActivity();

            previousOutput = new OptionsSerializer(this);

            var routableSourceNameLabelers = new Dictionary<IDspDest, RoutedSourceNameLabeller>[2];
            // For each external section, maps every NodeSerializer to the labeller from its
            // UpdatePackage and stores a SolutionInfo at the same zero-based position, so
            // lastCancel[ext - 1][i] and categoryHeader[ext - 1][i] describe the same input.
            for (int ext = 1; ext <= 2; ext++)
            {
                routableSourceNameLabelers[ext - 1] = new Dictionary<IDspDest, RoutedSourceNameLabeller>();

                lastCancel[ext - 1] = new SolutionInfo[BookmarkProvider.queryHeader];
                var sectionIndex = 0;
                var nickname = "MonitorSectionExternal" + ext + "SourceNameLabel";
                foreach (var dest in categoryHeader[ext - 1])
                {
                    routableSourceNameLabelers[ext - 1][dest] = dest.UpdatePackage();
                    lastCancel[ext - 1][sectionIndex] = new SolutionInfo(nickname, queryHeader, currentKeywords, sectionIndex, routableSourceNameLabelers[ext - 1][dest], childNode, ext);
                    ++sectionIndex;
                }
            }

            // External section 1's labellers go with AllocateStream, and section 2's go with
            // ExitDeployment.
            MultiDspRoutePointSwitching.AdaptDestSelectorFunction(childNode.AllocateStream, routableSourceNameLabelers[0], 1);
            MultiDspRoutePointSwitching.AdaptDestSelectorFunction(childNode.ExitDeployment, routableSourceNameLabelers[1], 1);

            childNode.ProcessDrive();
        }

        #region Properties

        public AssignerRegularity Regularity
        {
            get
            {
                return this.firstUserData;
            }
        }

        public int Regular
        {
            get
            {
                return this.timerMap;
            }
        }

        public IEnumerable<SolutionQueue> AllRoutableComponents
        {
            get
            {
                return this.parentQuery;
            }
        }

        public OptionsSerializer Formatter
        {
            get
            {
                return previousOutput;
            }
        }

        public bool AllocateImage
        {
            get
            {
                return this.namesSet;
            }
            set
            {
                // Setting the current value again does nothing and raises no event.
                if (this.namesSet != value)
                {
                    this.namesSet = value;
                    this.CreateStubSet();

                    if (outputID != null)
                    {
                        outputID();
                    }
                }
            }
        }

        /// <summary>
        /// Takes a one-based external section number, 1 or 2; other values index outside the array.
        /// </summary>
        public NodeSerializer[] SelectQueue(int queryHeader) { return categoryHeader[queryHeader - 1]; }

        /// <summary>
        /// The VectorType for this section.
        /// </summary>
        public VectorType DeleteNetwork { get { return this.childNode; } }

        /// <summary>
        /// One-based number of this section.
        /// </summary>
        public int AddAspect
        {
            get
            {
                // Offsets the regular by the family's minimum; for example, with a minimum of 5
                // and Regular 6 the result is 2.
                return this.Regular - AssignerRegularityHelper.Min(this.Regularity) + 1;
            }
        }

        public string PublishView
        {
            get
            {
                return this.AddAspect.ToString();
            }
        }
        #endregion

        public void OpenFile(int queryHeader, int currentKeywords)
        {
            // Out-of-range numbers assert and return without touching any source. The external
            // section must be 1 or 2, and the source input must be 1 to 24.
            if (currentKeywords < 1 || currentKeywords > BookmarkProvider.queryHeader)
            {
                PriroraAssert.Assert(false, String.Format("sourceInputNum={0} out of range", currentKeywords));
                return;
            }
            if (queryHeader < 1 || queryHeader > 2)
            {
                PriroraAssert.Assert(false, String.Format("externalNum={0} out of range", queryHeader));
                return;
            }

            // A null entry is skipped silently.
            var sourceName = this.categoryHeader[queryHeader - 1][currentKeywords - 1];
            if (sourceName != null)
                sourceName.QuoteDisk();
        }

        public string InsertComponent(int queryHeader, int currentKeywords)
        {
            // Expects the same one-based numbers as OpenFile. It prefers the SolutionInfo label,
            // then the NodeSerializer's own text, then an empty string.
            var secondManager = this.lastCancel[queryHeader - 1] != null
                ? this.lastCancel[queryHeader - 1][currentKeywords - 1]
                : null;
            if (secondManager != null)
                return secondManager.BatchBuildNode();

            var sourceName = categoryHeader[queryHeader - 1];
            if (sourceName != null)
                return sourceName[currentKeywords - 1].FormatAction();

            return String.Empty;
        }

        #region Private Methods

        private void CreateProcessManager()
        {
            // Sources are numbered from 1 in construction order. The second main section's input
            // and Alt output therefore get 8 and 9, although the list groups them with their
            // section 1 counterparts.
            int index = 1;

            var mainInputSources = new Dictionary<int, EmulatorHelper>();
            var mainOutputSources = new Dictionary<int, EmulatorHelper>();

            var mainToDropdownAInputSource = new BuilderHelper(childNode);
            mainToDropdownAInputSource.Index = index++;
            var mainToDropdownBInputSource = new SelectionCollection(childNode);
            mainToDropdownBInputSource.Index = index++;
            mainInputSources[1] = new DriveList(1, childNode) { Index = index++ };
            mainOutputSources[1] = new ServerLayout(1, childNode) { Index = index++ };
            var monitorSectionPFLInputSource = new StubSet(childNode);
            monitorSectionPFLInputSource.Index = index++;

            var externalInputSources = new Dictionary<int, EmulatorHelper>();
            for (int inputNum = 1; inputNum <= 2; inputNum++)
            {
                externalInputSources[inputNum] = new BitmapStack(inputNum, childNode) { Index = index++ };
            }

            mainInputSources[2] = new DriveList(2, childNode) { Index = index++ };
            mainOutputSources[2] = new ServerLayout(2, childNode) { Index = index };

            nodeLength = new EmulatorHelper[] { mainToDropdownAInputSource }
            .Concat(new[] { mainToDropdownBInputSource })
            .Concat(mainInputSources.Values)
            .Concat(mainOutputSources.Values)
            .Concat(new[] { monitorSectionPFLInputSource })
            .Concat(externalInputSources.Values);
        }

        private void CreateServerLayout()
        {
            // Destination numbering restarts at 1, separate from the sources. The BitmapEventArgs
            // entry gets 1, the 48 NodeSerializers get 2 to 49, and the six destinations after
            // them get 50 to 55.
            int index = 1;

            var main1ActiveOutputActions = new BitmapEventArgs(childNode);
            main1ActiveOutputActions.Index = index++;

            // The loop variable currentKeywords shadows the constant of that name and stands for
            // the external section number, while the bare queryHeader here is the constant 24.
            for (int currentKeywords = 1; currentKeywords <= 2; currentKeywords++)
            {
                categoryHeader[currentKeywords - 1] = new NodeSerializer[queryHeader];
                for (int sourceInputNum = 1; sourceInputNum <= queryHeader; sourceInputNum++)
                {
                    categoryHeader[currentKeywords - 1][sourceInputNum - 1] = new NodeSerializer(currentKeywords, sourceInputNum, childNode) { Index = index++ };
                }
            }

            var monitorSectionMainCalibrateInputSources = new DiskEditor(childNode);
            monitorSectionMainCalibrateInputSources.Index = index++;

            var monitorSectionSDHLInputSources = new BookmarkDesigner(childNode);
            monitorSectionSDHLInputSources.Index = index++;
            var monitorSectionDAV4inputSources = new VectorHelper(childNode);
            monitorSectionDAV4inputSources.Index = index++;
            var monitorSectionCalibrateAltInputSources = new AspectProvider(childNode);
            monitorSectionCalibrateAltInputSources.Index = index++;
            var monitorSectionCalibrateTestInputSources = new ActivityLayout(childNode);
            monitorSectionCalibrateTestInputSources.Index = index++;

            var monitorSectionMapInputSources = new QueueQueue(childNode);
            monitorSectionMapInputSources.Index = index;

            nextReason = new Database[]
            {
                main1ActiveOutputActions
            }.Concat(categoryHeader[0])
            .Concat(categoryHeader[1])
            .Concat(new[] { monitorSectionMainCalibrateInputSources })
            .Concat(new[] { monitorSectionSDHLInputSources })
            .Concat(new[] { monitorSectionDAV4inputSources })
            .Concat(new[] { monitorSectionCalibrateAltInputSources })
            .Concat(new[] { monitorSectionCalibrateTestInputSources })
            .Concat(new[] { monitorSectionMapInputSources });
        }

        private void RegisterSolution()
        {
            var ioReg = LocalAudioIORegistry.Instance;
            // The range is keyed by the monitor section's sub-host id and this section's regular,
            // and is named by its one-based number.
            var ioRange = new AudioSlotIORange(DialogScope.queryHeader.ToSubHostId(), Regular);
            ioRange.SlotName = this.PublishView;
            ioRange.Dests = this.nextReason;
            ioRange.Sources = this.nodeLength;
            ioReg.Register(ioRange);
        }

        private void CreateStubSet()
        {
            // Maps AllocateImage to Enabled or Disabled on the shared VectorType.
            childNode.SetAssignerFunctionEnableState(this.AllocateImage ? PRIRORA.AssignerLib.FunctionEnableState.Enabled : PRIRORA.AssignerLib.FunctionEnableState.Disabled);
        }

        #endregion
    }
}
