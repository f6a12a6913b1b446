/*
 * Acts as one FFT overlay source on an audio path, grouped as a master with up to two slaves. Each
 * slave reads its input route from the path's EQ or filter block at the chosen feed point. The
 * master combines the slave routes into a left/right pair and converts its offset from dB to a
 * gain. It offers both to the central overlay block through the PaneConverter members and the
 * nextKeywords and nameInstance events.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.CentreSectionLib;

using PRIRORA.AudioServer.PathLib;

namespace AudioServer
{
    internal class SelectionProvider : ProcessingBlock, PaneConverter, ImageConverter
    {
        private const int valuesList = 2;

        /// <summary>
        /// Input route this block last read from its path, starting at silence; a master reads its
        /// slaves' values in CopyDevice.
        /// </summary>
        private int syncObjectLength;
        /// <summary>
        /// Group validity, which ToggleDevice sets on the master and copies to its slaves; it gates
        /// CopyDevice and AttachDialog.
        /// </summary>
        private bool activeKeywords;
        private int handlerAvailable;

        private readonly BuilderInvoker firstData;

        private readonly DatabaseContext propStoreDisposed;
        private readonly SolutionConverter reasonInstance;
        private readonly CommandDesigner keywords;
        /// <summary>
        /// Only a master receives the contenders set, so only master selects take part in the
        /// intercancelling.
        /// </summary>
        private readonly ActionSite optionsCache;
        private readonly ReadonlyIntAssignerFunction firstId;
        private readonly FftOverlayControllerType wrapperLength;
        
        public SelectionProvider(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength, BuilderInvoker activeKeywords)
            :base(nameToken, reasonCount, syncObjectLength, LedColourType.Green, false, false)
        {
            this.syncObjectLength = FixedRoutes.SILENCE;
            this.activeKeywords = false;

            Id = 0;

            // Must be set before the offset function below is built, because that function is
            // given Type.
            wrapperLength = FftOverlayControllerType.Path;


            StoreFunction(reasonInstance = new SolutionConverter("FFTOverlayOffset", nameToken, reasonCount, 0, this, Type, default(AutoSection)));
            StoreFunction(propStoreDisposed = new DatabaseContext("FFTOverlayFeedPoint", nameToken, reasonCount, 0, this));
            StoreFunction(optionsCache = new ActionSite("FFTOverlaySelect", nameToken, reasonCount, 0,
                  AssignerRegularityHelper.IsMasterRegularity(Regularity) ? 
                    TempestCentreSection.EarlyAccess.SearchVector.FftOverlayContendersSet : null, this));

            AddGroupAwareFunction();               

            StoreAssignerFunction(keywords = new CommandDesigner("FFTOverlayMeterGraph", nameToken, reasonCount, 0,
                                                    this, 0, DisplayAs.DisplayAsGraph));

            OrderCondition();

            
            firstData = activeKeywords;

            //register for events
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                // Assigns this master its id; firstId is created after this call, so it starts
                // with that id.
                TempestCentreSection.EarlyAccess.SearchVector.LoadVector(this);
                firstData.InUseChanged += FreeServer;
            }
            else if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
            {
                TempestCentreSection.EarlyAccess.SearchVector.AttachConfig(this);
                // Slaves follow processing-block changes on the path. FreeOutline treats
                // addressCount events as pre and lastReason events as post.
                firstData.addressCount += ClearPlugin;
                firstData.lastReason += ChangeResource;
            }

            StoreAssignerFunction(firstId = new ReadonlyIntAssignerFunction("FFTOverlayId", nameToken, reasonCount, 0, Id, LedColourType.NotSet));

            GroupingAwareFunction.SlaveGroupsChangedEvent += ToggleDevice;
        }

        private void ChangeResource(BuilderInvoker nameToken, Path.ProcessingBlockType reasonCount, int syncObjectLength)
        {
            FreeOutline(reasonCount, false);
        }

        private void ClearPlugin(BuilderInvoker nameToken, Path.ProcessingBlockType reasonCount, int syncObjectLength)
        {
            FreeOutline(reasonCount, true);
        }

        /// <summary>
        /// Refreshes routes when a selected block hears of a change to the block and side it feeds
        /// from; !(reasonCount ^ pre) holds when both flags are equal. Example: PostEq gives
        /// EQBlock with pre false, so only a lastReason event for the EQ block triggers a refresh.
        /// </summary>
        private void FreeOutline(Path.ProcessingBlockType nameToken, bool reasonCount)
        {
            if (SelectIntercancellingFunction.CurrentBoolValue.BoolValue)
            {
                Path.ProcessingBlockType type;
                bool pre;
                ToggleAssistant(out type, out pre);

                if (type == nameToken && !(reasonCount ^ pre))
                    NavigateComponent();
            }
        }

        /// <summary>
        /// One or two slaves make the group valid; zero, or three and more, make it invalid. The
        /// master applies the flag to itself and each slave and copies its Id to them, so the whole
        /// group shows one id.
        /// </summary>
        private void ToggleDevice(object nameToken, EventArgs reasonCount)
        {
            SelectionProvider[] slaveBlocks = GroupingAwareFunction.GetSlaveBlocks().OfType<SelectionProvider>().ToArray();

            //if Master has >2 valid child slaves then invalid (pretending to be master is not "enough" for validity in this context)
            activeKeywords = slaveBlocks.Length != 0 && slaveBlocks.Length <= 2; 

            ReplaceView(); 
            firstId.SendValue(Id);

            foreach (SelectionProvider slaveBlock in slaveBlocks)
            {
                slaveBlock.activeKeywords = activeKeywords;
                slaveBlock.ReplaceView();
                slaveBlock.Id = Id;
                slaveBlock.firstId.SendValue(Id);
            }
        }

        private void ReplaceView()
        {
            SelectIntercancellingFunction.OrderPath(activeKeywords);
            propStoreDisposed.GenericAssignerFunction.SetValidity(valid: activeKeywords);
            reasonInstance.GenericAssignerFunction.SetValidity(valid: activeKeywords);
            keywords.SetValidity(activeKeywords);
        }        

        public int Id
        {
            get { return handlerAvailable; }
            set { handlerAvailable = value; }
        }

        public FftOverlayControllerType Type
        {
            get { return wrapperLength; }
        }

        public ActionSite SelectIntercancellingFunction
        {
            get { return optionsCache; }
        }
        
        /// <summary>
        /// Offset converted from dB to a linear gain; the central block writes this value as the
        /// DSP offset.
        /// </summary>
        public float CopyServer()
        {
            return (float)ProcessingBlockUtils.DBToGain(reasonInstance.CurrentRealValue.RealValue);
        }

        /// <summary>
        /// The left route comes from the first slave and the right from the second. With one slave
        /// the right side is silence, and a slave block or an invalid master returns silence on
        /// both sides.
        /// </summary>
        public void CopyDevice(out int nameToken, out int reasonCount)
        {
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity) && activeKeywords)
            {
                SelectionProvider[] slaveBlocks = GroupingAwareFunction.GetSlaveBlocks().OfType<SelectionProvider>().ToArray();

                nameToken = slaveBlocks.Length != 0 ? slaveBlocks[0].syncObjectLength : FixedRoutes.SILENCE;
                reasonCount = slaveBlocks.Length == 2 ? slaveBlocks[1].syncObjectLength : FixedRoutes.SILENCE;
            }
            else
                nameToken = reasonCount = FixedRoutes.SILENCE;
        }

        /// <summary>
        /// Raised with CopyServer's gain; the central block forwards it to the DSP only while this
        /// block is its current source.
        /// </summary>
        public event EventHandler<RealValueEventArgs> nextKeywords;
        public event EventHandler nameInstance;

        public void EnableActivity()
        {
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                RealValueEventArgs e = new RealValueEventArgs(CopyServer());
                nextKeywords?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Called by this block's feed-point function when its value changes, so the routes are
        /// read again for the new feed point.
        /// </summary>
        public void ExtractAddin()
        {
            NavigateComponent();
        }

        /// <summary>
        /// CleanNetwork sends the routes as they stand. NavigateComponent then re-reads the slave
        /// routes and raises nameInstance, so the fresh routes reach the DSP.
        /// </summary>
        public void AttachDialog()
        {
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity) && SelectIntercancellingFunction.CurrentBoolValue.BoolValue && activeKeywords)
            {
                TempestCentreSection.TheCentreSection.BatchBuildGroup.CleanNetwork(this);
                NavigateComponent();
            }
        }

        private void FreeServer(object nameToken, EventArgs reasonCount)
        {
            NavigateComponent();
        }

        /// <summary>
        /// Creates one switch per feed point that has labels in DatabaseContext.uriCount, named
        /// FFTOverlayFeedPoint plus the feed point's description.
        /// </summary>
        private void OrderCondition()
        {
            foreach (FftOverlayPathFeedPoint point in Enum.GetValues(typeof(FftOverlayPathFeedPoint)))
            {
                string[] names;
                if (DatabaseContext.uriCount.TryGetValue(point, out names))
                {
                    new EnumToSwitch<FftOverlayPathFeedPoint>(propStoreDisposed.GenericAssignerFunction.Id, "FFTOverlayFeedPoint" + point.ToDescription(), names, point);
                }
            }
        }

        /// <summary>Update input routes for changes made on GUI control</summary>
        private void NavigateComponent()
        {
            // A master refreshes every slave's route and raises its own route event. A slave
            // refreshes itself and raises its first master's event, which C# allows because both
            // blocks are the same class. The master's own route field is not re-read.
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                foreach (SelectionProvider block in GroupingAwareFunction.GetSlaveBlocks().OfType<SelectionProvider>())
                {
                    block.OrderPackage();
                }
                nameInstance?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OrderPackage();
                SelectionProvider masterBlock = GroupingAwareFunction.GetMasterBlocks().OfType<SelectionProvider>().FirstOrDefault();
                masterBlock?.nameInstance?.Invoke(masterBlock, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Maps the feed point to a block type and side: PreEq gives EQ pre, PostEq EQ post,
        /// PreFilter filter pre, and PostFilter filter post. Any other value gives filter post.
        /// </summary>
        private void ToggleAssistant(out Path.ProcessingBlockType nameToken, out bool reasonCount)
        {
            FftOverlayPathFeedPoint overlayPoint = propStoreDisposed.CurrentEnumValue.EnumValue;
            nameToken = (overlayPoint == FftOverlayPathFeedPoint.PreEq || overlayPoint == FftOverlayPathFeedPoint.PostEq) ? Path.ProcessingBlockType.EQBlock : Path.ProcessingBlockType.FilterBlock;
            reasonCount = (overlayPoint == FftOverlayPathFeedPoint.PreEq || overlayPoint == FftOverlayPathFeedPoint.PreFilter);
        }

        /// <summary>
        /// Reads the pre route through ExitComponent or the post route through EditContext. If the
        /// path has no such block, or the block is not a BitmapSettings, the previous route stays.
        /// </summary>
        private void OrderPackage()
        {
            Path.ProcessingBlockType nameToken;
            bool reasonCount;
            ToggleAssistant(out nameToken, out reasonCount);

            BitmapSettings syncObjectLength = firstData.GetProcessingBlock(nameToken) as BitmapSettings;
            if (syncObjectLength != null)
            {
                if (reasonCount)
                {
                    syncObjectLength.ExitComponent(out this.syncObjectLength, 0);
                }
                else
                {
                    syncObjectLength.EditContext(out this.syncObjectLength, 0);
                }
            }
        }
    }
}
