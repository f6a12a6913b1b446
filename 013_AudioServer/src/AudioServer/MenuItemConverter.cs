/*
 * Runs an FFT overlay controller in which a master block is grouped with one or two slave blocks.
 * The master takes an Id from the centre section's SaveConnection and follows the path's in-use
 * changes. Each slave registers with the same connection and follows pre and post route changes on
 * its path. Every slave turns the chosen feed point into an input route, and the master passes the
 * first two slave routes on as left and right inputs. Route and offset changes are announced
 * through two events, which MenuSerializer subscribes to while this controller is active.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using ProcessingBlockType = PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType;

namespace AudioServer
{
    internal class MenuItemConverter : ProcessingBlock, ActivatorProvider, EditorLayout
    {
        private const int ChannelCount = 2;
        /// <summary>
        /// This is true only when the master sees one or two slave MenuItemConverter blocks. It
        /// controls the validity of the select, feed point, offset and meter graph functions, and
        /// it decides whether BuildEmulator returns real routes.
        /// </summary>
        private bool validGroup = false;
        /// <summary>
        /// Holds the route read from this block's path at the chosen feed point. It stays SILENCE
        /// until UpdateInputRoute finds a ControlInfo block.
        /// </summary>
        private int inputRoute = FixedRoutes.SILENCE;
        private readonly QueueSettings path;
        private readonly FileTree feedPointFunction;
        private readonly DirectoryStack offsetFunction;
        private readonly TreeNodeEventArgs meterGraphFunction;
        private readonly ReadonlyIntAssignerFunction idFunction;
        private int id;
        private readonly FftOverlayControllerType controllerType;
        private readonly TeltanexTable selectFunction;

        public MenuItemConverter(
            AssignerRegularity regularity, int regular, AutoSection autoSection,
            QueueSettings path)
            : base(regularity, regular, autoSection, LedColourType.PostBlue, false, false)
        {
            // The Id must be zero before ExtractGroup runs, because ExtractGroup only assigns a
            // new Id to a controller whose Id is zero.
            Id = 0;
            controllerType = FftOverlayControllerType.Group;
            StoreFunction(offsetFunction = new DirectoryStack("FFTOverlayOffset", regularity, regular, 0, this, Type, AutoSection.None));
            StoreFunction(feedPointFunction = new FileTree("FFTOverlayFeedPoint", regularity, regular, 0, this));
            // Only a master's select switch joins the contenders set; a slave passes null instead.
            StoreFunction(selectFunction = new TeltanexTable("FFTOverlaySelect", regularity, regular, 0,
                AssignerRegularityHelper.IsMasterRegularity(Regularity) ? TempestCentreSection.EarlyAccess.SaveConnection.FftOverlayContendersSet : null, this));
            AddGroupAwareFunction();
            StoreAssignerFunction(meterGraphFunction = new TreeNodeEventArgs("FFTOverlayMeterGraph", regularity, regular, 0, this, 0, DisplayAs.Graph));
            
            CreateFeedPointSwitches();
            this.path = path;
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                TempestCentreSection.EarlyAccess.SaveConnection.ExtractGroup(this);
                this.path.InUseChanged += OnInUseChanged;
            }
            else if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
            {
                TempestCentreSection.EarlyAccess.SaveConnection.RebuildVector(this);                
                this.path.syncObjectCollection += OnPreRouteChanged;
                this.path.versionInitialized += OnPostRouteChanged;
            }

            // This is created after registration. On a master, its starting value is therefore the
            // Id that ExtractGroup just assigned. A slave starts at zero until
            // OnSlaveGroupsChanged copies the master's Id.
            StoreAssignerFunction(idFunction = new ReadonlyIntAssignerFunction("FFTOverlayId", regularity, regular, 0, Id));
            GroupingAwareFunction.SlaveGroupsChangedEvent += OnSlaveGroupsChanged;
        }

        private void OnPostRouteChanged(QueueSettings sender, ProcessingBlockType blockType, int route)
        {
            HandleRouteChanged(blockType, false);
        }

        private void OnPreRouteChanged(QueueSettings sender, ProcessingBlockType blockType, int route)
        {
            HandleRouteChanged(blockType, true);            
        }

        /// <summary>
        /// Routes are refreshed only while the select switch is on and the changed block and side
        /// match the current feed point. For example, PosE means the EQ block's post side. A post
        /// route change on the EQ block then refreshes, while a pre change or any filter block
        /// change is ignored.
        /// </summary>
        private void HandleRouteChanged(ProcessingBlockType changedBlockType, bool changedIsPre)
        {
            if(SelectIntercancellingFunction.CurrentBoolValue.BoolValue)
            {
                GetFeedPoint(out var blockType, out var isPre);
                if (blockType == changedBlockType && changedIsPre == isPre)
                {
                    RefreshRoutes();
                }
            }
        }

        /// <summary>
        /// Rebuilds group validity from the slave converters. Two slaves make validGroup true,
        /// while none or three make it false. This block pushes the result, the function validities
        /// and its own Id to every slave, and each block sends the Id to its read-only Id display.
        /// </summary>
        private void OnSlaveGroupsChanged(object sender, EventArgs e)
        {
            var slaveBlocks = GroupingAwareFunction.GetSlaveBlocks().OfType<MenuItemConverter>().ToArray();
            validGroup = slaveBlocks.Length is 1 or 2;
            UpdateValidity();
            idFunction.SendValue(Id);
            foreach (var menuItemConverter in slaveBlocks)
            {
                menuItemConverter.validGroup = validGroup;
                menuItemConverter.UpdateValidity();
                menuItemConverter.Id = this.Id;
                menuItemConverter.idFunction.SendValue(Id);
            }
        }

        private void UpdateValidity()
        {
            SelectIntercancellingFunction.AttachPackage(validGroup);
            feedPointFunction.GenericAssignerFunction.SetValidity(validGroup);
            offsetFunction.GenericAssignerFunction.SetValidity(validGroup);
            meterGraphFunction.SetValidity(validGroup);
        }

        public int Id
        {
            get => id;
            set => id = value;
        }

        public FftOverlayControllerType Type => controllerType;

        public TeltanexTable SelectIntercancellingFunction => selectFunction;

        /// <summary>
        /// Returns the offset function's current value passed through DBToGain, as a float.
        /// AllocateFile and MenuSerializer.FreeSymbol both use it as the overlay offset.
        /// </summary>
        public float HideToolbox()
        {
            return (float)offsetFunction.CurrentRealValue.RealValue.DBToGain();
        }
        
        /// <summary>
        /// A master with a valid group takes its left route from the first slave and its right
        /// route from the second. With only one slave, the right side is SILENCE. Any other case,
        /// including every slave block, gives SILENCE on both sides.
        /// </summary>
        public void BuildEmulator(out int inputRouteL, out int inputRouteR)
        {
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity) && validGroup)
            {
                var slaveBlocks = GroupingAwareFunction.GetSlaveBlocks().OfType<MenuItemConverter>().ToArray();
                inputRouteL = slaveBlocks.Length > 0 ? slaveBlocks[0].inputRoute : FixedRoutes.SILENCE;
                inputRouteR = slaveBlocks.Length == 2 ? slaveBlocks[1].inputRoute : FixedRoutes.SILENCE;
                return;
            }
            inputRouteL = inputRouteR = FixedRoutes.SILENCE;
        }

        public event EventHandler<RealValueEventArgs> childKeywords;

        /// <summary>
        /// Raised after routes are recomputed so that MenuSerializer rebuilds its input routes.
        /// Slaves raise this event on their master.
        /// </summary>
        public event EventHandler previousCategory;

        /// <summary>
        /// Only a master announces the offset, so a slave's offset never reaches the overlay.
        /// </summary>
        public void AllocateFile()
        {
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                var e = new RealValueEventArgs(HideToolbox());
                childKeywords?.Invoke(this, e);
            }
        }

        public void UncheckAction()
        {
            RefreshRoutes();
        }
        
        /// <summary>
        /// Makes this master the active overlay controller when its select switch is on and its
        /// group is valid. FreeSymbol must run first so that the serializer is already subscribed
        /// when RefreshRoutes raises previousCategory with the recomputed slave routes.
        /// </summary>
        public void UnregisterMethod()
        {
            if (SelectIntercancellingFunction.CurrentBoolValue.BoolValue  && validGroup && AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                TempestCentreSection.TheCentreSection.ProcessSymbol.FreeSymbol(this);
                RefreshRoutes();
            }
        }

        private void OnInUseChanged(object sender, EventArgs e)
        {
            RefreshRoutes();
        }

        /// <summary>
        /// Builds one switch for each feed point that has legends in FileTree.urlPosition. Each
        /// switch is named FFTOverlayFeedPoint followed by the value's description.
        /// </summary>
        private void CreateFeedPointSwitches()
        {
            foreach (FftOverlayPathFeedPoint value in Enum.GetValues(typeof(FftOverlayPathFeedPoint)))
            {
                if (FileTree.urlPosition.TryGetValue(value, out var legends))
                    new EnumToSwitch<FftOverlayPathFeedPoint>(feedPointFunction.GenericAssignerFunction.Id,
                        "FFTOverlayFeedPoint" + value.ToDescription(), legends, value);
            }
        }

        /// <summary>
        /// A master recomputes every slave's route and then raises its own previousCategory once. A
        /// slave recomputes only its own route and then raises the event on its first master, with
        /// that master as the sender. The sender matters because MenuSerializer ignores events from
        /// any controller that isn't active.
        /// </summary>
        private void RefreshRoutes()
        {
            if(AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                foreach (MenuItemConverter menuItemConverter in GroupingAwareFunction.GetSlaveBlocks().OfType<MenuItemConverter>())
                {
                    menuItemConverter.UpdateInputRoute();
                }
                previousCategory?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                UpdateInputRoute();
                var menuItemConverter = GroupingAwareFunction.GetMasterBlocks().OfType<MenuItemConverter>().FirstOrDefault();
                if (menuItemConverter != null)
                {
                    menuItemConverter.previousCategory?.Invoke(menuItemConverter, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// PreE and PosE select the EQ block, and PreF and PosF select the filter block. PreE and
        /// PreF are the pre side. Any other value falls through to the filter block's post side.
        /// </summary>
        private void GetFeedPoint(out ProcessingBlockType blockType, out bool isPre)
        {
            var feedPoint = feedPointFunction.CurrentEnumValue.EnumValue;
            blockType =
                (feedPoint == FftOverlayPathFeedPoint.PreE || feedPoint == FftOverlayPathFeedPoint.PosE) ? ProcessingBlockType.EQBlock : ProcessingBlockType.FilterBlock;
            isPre = (feedPoint == FftOverlayPathFeedPoint.PreE || feedPoint == FftOverlayPathFeedPoint.PreF) ;
        }
        

        /// <summary>
        /// The pre side is read with ToggleTextFile and the post side with ChangeNetwork, both at
        /// index 0. If the path's block isn't a ControlInfo, inputRoute keeps its last value.
        /// </summary>
        private void UpdateInputRoute()
        {
            GetFeedPoint(out var blockType, out var isPre);
            if (path.GetProcessingBlock(blockType) is ControlInfo controlInfo)
            {
                if (isPre)
                    controlInfo.ToggleTextFile(out inputRoute, 0);
                else
                    controlInfo.ChangeNetwork(out inputRoute, 0);
            }
        }
    }
}
