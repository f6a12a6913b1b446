/*
 * Tracks a spill on one channel strip: a window of spillWidth positions in a named layer, starting
 * at layerIndex, and whether the selected path falls inside it. JoinTreeNodeAndTestStream must run
 * first, because it creates spillEnabled and spillInfo, which every handler uses, and wires three
 * controls whose DisplayChanged events drive the class. Bank-to-screen picks the layer and start
 * index, the spill-enabled LED switches the spill, and selection changes are checked against the
 * window. Each change updates spillEnabled's input validity, sends a position or -1 through
 * spillInfo, and recomputes the flags on the strip functions.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using GraphicsAssigner;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
   public class BookmarkSetRegistryTree : Singleton<BookmarkSetRegistryTree>
   {
      public const int windowAvailable = 1;

      public static readonly SeverityTraceSource userDataID
         = new SeverityTraceSource("SpillManager", true);

   
      /// <summary>
      /// layerIndex starts at -1 until a bank-to-screen event supplies a real start position.
      /// </summary>
      public BookmarkSetRegistryTree()
      {
         spillActive = false;
         layerIndex = -1;
      }

      /// <summary>
      /// Builds the per-strip objects and assigns the controls. Handlers can fire once the Assign
      /// calls run, which is why spillInfo and spillEnabled are created before them.
      /// </summary>
      public void JoinTreeNodeAndTestStream( int index, int width )
      {
         stripIndex = index;
         spillWidth = width;

         spillInfo = new PartitionSetRegistryTree( stripIndex );

         spillEnabled = new CommandStreamRegistryTree( "SpillEnabled", 0, AssignerRegularity.ChannelStrip, index, false );

         AutoEventAssignerControl bankToScreenControl = new AutoEventAssignerControl( "ChanStripSpillManagerBankToScreenCtrl", AssignerRegularity.ChannelStrip, 0, stripIndex );
         bankToScreenControl.DisplayChanged += OnBankToScreenChanged;
       spillEnabledControl = new AutoEventAssignerControl("ChanStripSpillManagerSpillEnabledCtrl", AssignerRegularity.ChannelStrip, 0, stripIndex);
         spillEnabledControl.DisplayChanged += OnSpillEnabledChanged;
         selectedControl = new AutoEventAssignerControl("ChanStripSpillManagerSelectedCtrl", AssignerRegularity.ChannelStrip, 0, stripIndex);
         selectedControl.DisplayChanged += OnSelectedPathChanged;

         Assigner.TheAssigner.AssignByName( bankToScreenControl, "AssignBankToScreen", AssignerRegularity.ChannelStrip, 0, stripIndex, AssignerFunctionLocation.EmbeddedFunctions );
         Assigner.TheAssigner.Assign( spillEnabledControl, spillEnabled );
         // The selected-path control is assigned at regular 0, index 0 rather than at stripIndex,
         // so every instance follows the same selected path.
         Assigner.TheAssigner.AssignByName( selectedControl, "MasterSelectedPath", AssignerRegularity.ChannelStrip, 0, 0, AssignerFunctionLocation.EmbeddedFunctions );


      }

      /// <summary>
      /// The old context's events are detached before the new one is stored, so only the current
      /// context triggers flag updates. Passing null detaches without clearing stripFunctions.
      /// </summary>
      public void ShowReferenceAndTestStream( NetworkContextRegistryTree context,
                                            string functionName, int stripCount )
      {
         if ( networkContext != null )
         {
            networkContext.urlList -= OnContextChanged;
            networkContext.cancelInitialized -= OnContextRangeChanged;
         }

         networkContext = context;

         if ( networkContext != null )
         {
            networkContext.urlList += OnContextChanged;
            networkContext.cancelInitialized += OnContextRangeChanged;

            // Strips are numbered from 1 for the bank, while stripFunctions is indexed from 0.
            // Any strip functions from an earlier context are dropped before the new set is built.
            stripFunctions.Clear();
            for ( int strip = 1; strip <= stripCount; strip += 1 )
            {
               CommandStreamRegistryTree stripFunction = new CommandStreamRegistryTree( functionName, strip, AssignerRegularity.BankStrip, 0, false, false, LedColourType.X0A07 );
               stripFunction.SetInputValidity( InputValidity.InvalidInput, true );
               stripFunctions.Add( stripFunction );
            }
         }
      }

      /// <summary>
      /// List position strip is passed to the layer as a zero-based index, even though the
      /// functions were built with strip numbers from 1. A strip is flagged only while the spill is
      /// active, a layer is known, and either layer test holds for it.
      /// </summary>
      private void UpdateStripHighlights()
      {
         for ( int strip = 0; strip < stripFunctions.Count; strip += 1 )
         {
            CommandStreamRegistryTree stripFunction = stripFunctions[strip] as CommandStreamRegistryTree;
            if ( stripFunction != null )
            {
               bool highlighted = spillActive
                                   && layer != null
                                   && ( layer.InsertConfig( strip ) || layer.SearchComponent( strip ) );

               stripFunction.nodeHeaderAndchildUrl = highlighted;
            }
         }
      }

      private void OnContextChanged( int index )
      {
         UpdateStripHighlights();
      }

      private void OnContextRangeChanged( int first, int last )
      {
         UpdateStripHighlights();
      }

      /// <summary>
      /// Events that are not LayerPositionValueEventArgs are ignored. An active spill has its
      /// enabled flag cleared before the layer switch.
      /// </summary>
      private void OnBankToScreenChanged( object sender, ValueEventArgs e )
      {
         if ( !( e is LayerPositionValueEventArgs ev )) return;

         if ( spillActive )
         {
            spillEnabled.nodeHeaderAndchildUrl = false;
         }

         SelectLayer( ev.LayerName );

         layerIndex = ev.LayerIndex; 


         // For an unknown layer, SelectLayer has left layer null, so validity and flags are not
         // updated here.
         if ( layer == null )
            return;

         UpdateInputValidity( IsPathInSpill( selectedPath ) ? InputValidity.ValidInput : InputValidity.InvalidInput );
         UpdateStripHighlights();
      }

      /// <summary>
      /// The spill counts as on only when the LED status is Red.
      /// </summary>
      private void OnSpillEnabledChanged( object sender, ValueEventArgs e )
      {
         if ( e is LedValueEventArgs ev )
         {
            bool spillOn = ( ev.LedStatus == LedStatus.Red );

            // When the spill turns off and the selection was inside the layer, the layer's
            // OrderLine and SelectActivity are sent as the selected path. This happens only if
            // OrderLine is non-zero, and it runs before SetSpill(false).
            if ( !spillOn && selectedInLayer && layer != null && layer.OrderLine != 0 )
            {
                    selectedControl.Send( new RegularityRegularValueEventArgs( layer.OrderLine, layer.SelectActivity ) );
            }

            SetSpill( spillOn );
            UpdateStripHighlights();
         }
      }

        private void OnSelectedPathChanged(object sender, ValueEventArgs e)
        {
            if (!(e is RegularityRegularValueEventArgs ev)) return;

            selectedPath = new RegularAndRegularity(ev.Regularity, ev.Regular);

            if (spillActive && layer != null)
            {
                // layer can still be null while spillActive is true, so it is checked as well.
                selectedInLayer = layer.DisconnectImage.ContainsValue(selectedPath);
            }

            var inSpill = IsPathInSpill(selectedPath);

         // Forcing SetSpill with the current enabled state resends the position even if
         // spillActive is unchanged, so spillInfo follows the new selection.
         if ( selectedPath.Regularity != AssignerRegularity.Unknown
           && inSpill == true )
         {
            UpdateInputValidity( InputValidity.ValidInput );
            SetSpill( spillEnabled.nodeHeaderAndchildUrl, true );
         }
         else
         {
            UpdateInputValidity( InputValidity.InvalidInput );
         }
         UpdateStripHighlights();
        }

        /// <summary>
        /// Runs when the layer reports a change of positions first..last, and acts only if that
        /// range overlaps the spill window. A last of -1 means open-ended. With layerIndex 8 and
        /// spillWidth 4, first 10 and last 15 overlap, since 10 &lt;= 12 and 8 &lt;= 15. A first of
        /// 13 does not.
        /// </summary>
        private void OnLayerChanged(int first, int last)
        {
            if (layer == null)
                return;

            bool affectsSpill = ( first <= layerIndex + spillWidth ) && ( layerIndex <= last || last == -1 );
            if ( affectsSpill )
            {
                bool inSpill = IsPathInSpill(selectedPath);
                if (inSpill)
                {
                    UpdateInputValidity( InputValidity.ValidInput );
                    SetSpill( spillEnabled.nodeHeaderAndchildUrl, true );
                }
                else
                {
                    if (spillEnabled.nodeHeaderAndchildUrl)
                    {
                        spillEnabled.nodeHeaderAndchildUrl = false;
                    }
                    UpdateInputValidity( InputValidity.InvalidInput );
                }
                UpdateStripHighlights();
            }

        }

        /// <summary>
        /// The value DetachBuilder returns is made relative to the window start. With layerIndex 8
        /// and spillWidth 4, a result of 10 gives offset 2, which is inside. A result of 12 gives
        /// offset 4, which is outside. Without a layer the path is never in the spill.
        /// </summary>
        private bool IsPathInSpill(RegularAndRegularity path)
        {
            if (layer == null)
                return false;

            int offset = layer.DetachBuilder( layerIndex, path.Regular, path.Regularity ) - layerIndex;
            bool inRange = ( offset >= 0 && offset < spillWidth );
            return inRange;
        }

        /// <summary>
        /// Does nothing unless the active state changes or force is set. The position sent is
        /// layerIndex + offset only when the spill is active and the selection is in range,
        /// otherwise -1, and the same index is passed to layer.RebuildConfig. With layerIndex 8 and
        /// offset 2 the value sent is 10.
        /// </summary>
        private void SetSpill( bool active, bool force = false )
        {
            if ( ( spillActive != active ) || force )
            {
                spillActive = active;

                int offset = ( layer != null )
                                ? layer.DetachBuilder( layerIndex, selectedPath.Regular, selectedPath.Regularity ) - layerIndex
                                : -1;

                bool inRange = ( offset >= 0 && offset < spillWidth );

                LayerPositionValueEventArgs position = ( spillActive && inRange )
                                                      ? new LayerPositionValueEventArgs( layerName, layerIndex + offset )
                                                      : new LayerPositionValueEventArgs( layerName, -1 );


                if ( layer != null )
                {
                    layer.RebuildConfig( position.LayerIndex );
                }

                spillInfo.SendToDisplays( position );
            }
        }

        /// <summary>
        /// Clearing the flag happens before the validity is set, so spillEnabled never stays on
        /// while its input is invalid.
        /// </summary>
        private void UpdateInputValidity(InputValidity validity)
         {
         // reset spill on invalid input
         if (validity == InputValidity.InvalidInput && spillEnabled.nodeHeaderAndchildUrl)
         {
            spillEnabled.nodeHeaderAndchildUrl = false;
         }
         spillEnabled.SetInputValidity( validity, true );
        }

        /// <summary>
        /// Re-selecting the current name is a no-op, so the layer is not rebuilt on repeated bank
        /// events. The handler is detached from the old layer so only the current layer triggers
        /// OnLayerChanged. An unknown name leaves both layer and layerName null and is traced as an
        /// error.
        /// </summary>
        private void SelectLayer(string name)
        {
            if (layerName == name)
            {
                return;
            }

            if (layer != null)
            {
                layer.categoryEnabled -= OnLayerChanged;
            }

            DomainStreamRegistryTree layerDefinition = LineProviderRegistryTree.Instance.DisconnectTeltanexAndTestStream(name);
            if (layerDefinition != null)
            {
                layer = new SolutionCollectionRegistryTree(layerDefinition);
                layerName = name;
                layer.categoryEnabled += OnLayerChanged;

            }
            else
            {
                layer = null;
                layerName = null;
                userDataID.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                              "SpillManager - unknown layer {0}",
                                              name);
            }
        }

      #region member fields

        /// <summary>
        /// One function per bank strip, filled by ShowReferenceAndTestStream. UpdateStripHighlights
        /// skips entries that are not CommandStreamRegistryTree.
        /// </summary>
        List<AssignerFunction> stripFunctions
            = new List<AssignerFunction>();
      private int stripIndex;
      private int spillWidth;
      private string layerName;
      private bool selectedInLayer;
      private SolutionCollectionRegistryTree layer;
      private int layerIndex;
      private RegularAndRegularity selectedPath;
      private PartitionSetRegistryTree spillInfo;
      private AutoEventAssignerControl spillEnabledControl;
      private AutoEventAssignerControl selectedControl;
      private CommandStreamRegistryTree spillEnabled;
      private bool spillActive;
        private NetworkContextRegistryTree networkContext;

      #endregion
   }
}
