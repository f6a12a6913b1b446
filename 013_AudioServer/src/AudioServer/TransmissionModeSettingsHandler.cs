/*
 * Applies per-transmission-mode inhibit settings to bus paths (tone, ident and talkback) and to
 * path inputs (input tone). Each handler builds one settings block per mode and hands them to a
 * TransmissionModeSettingsSwitcher, which keys them by mode. It also listens to each block's four
 * inhibit functions, while every inhibit query reads the block for the current mode. A PathLive
 * system must be registered before any inhibit can be pushed, because every update checks for it
 * and otherwise only logs. Updates go through four static appliers shared by all handlers, each
 * paired with a static Apply method that changes one path's processing or input block.
 */
namespace AudioServer
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.AudioServer.CentreSectionLib;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    
    /// <summary>
    /// The protected constructor and protected members let a derived type supply its own settings
    /// block creator and read the current block.
    /// </summary>
    internal class TransmissionModeSettingsHandler
    {
        #region Constructor

        /// <summary>
        /// Uses the default creator that builds a ComponentDesigner with AutoSection.PathLive
        /// for each mode.
        /// </summary>
        public TransmissionModeSettingsHandler(AssignerRegularity regularity, int regular) : this(regularity, regular, (mode, settingsRegularity, settingsRegular) => new ComponentDesigner(mode, settingsRegularity, settingsRegular, AutoSection.PathLive))
        {
            // busPaths is static, so the first handler built through this constructor fills it and
            // later handlers reuse that set. This runs after the chained constructor has already
            // created and subscribed the blocks. Handlers built only through the protected
            // constructor never fill it.
            if (busPaths == null)
            {
                busPaths = FindBusPaths();
            }
        }

        /// <summary>
        /// Creates one settings block per transmission mode with the given creator.
        /// </summary>
        protected TransmissionModeSettingsHandler(AssignerRegularity regularity, int regular, System.Func<TransmissionMode, AssignerRegularity, int, ComponentDesigner> settingsBlockCreator)
        {
            // The switcher must exist before the loop, since every block is added to it and
            // SettingSwitcher has no other setter outside this type.
            SettingSwitcher = new TransmissionModeSettingsSwitcher(regularity, regular);

            foreach (TransmissionMode mode in TransmissionModes)
            {
                // The switcher keys each block by the block's own FreeTemplate using
                // Dictionary.Add, so a creator returning two blocks with the same mode throws
                // here.
                ComponentDesigner stub = settingsBlockCreator(mode, regularity, regular);
                SettingSwitcher.AddSettingsBlock(stub);
                SubscribeToSettingsBlock(stub);
            }
        }

        #endregion
        

        #region Public methods
        
        public void RegisterPathLiveSystem(StreamSet pathLive)
        {
            // Only the first PathLive system is accepted; a later call keeps the first system, its
            // blocks' link and its subscription, and only logs.
            if (pathLiveSystem == null)
            {
                pathLiveSystem = pathLive;

                // Every block gets the system before the event subscription, so blocks are linked
                // before any reapply can run.
                foreach (ComponentDesigner stub in SettingSwitcher.SettingsBlocks)
                {
                    stub.CloseControl(pathLive);
                }
                
                // On each lastFilter event, the bus inhibits that are currently on are pushed
                // again.
                pathLive.lastFilter += OnPathLiveSystemEvent;
            }
            else
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "Request to register PathLive system but one is already registered.");
            }
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// The order is fixed as Off, Rehearsal, OnAir, so the constructor builds exactly three
        /// blocks per handler.
        /// </summary>
        protected IEnumerable<TransmissionMode> TransmissionModes
        {
            get
            {
                yield return TransmissionMode.Off;
                yield return TransmissionMode.Rehearsal;
                yield return TransmissionMode.OnAir;
            }
        }

        protected TransmissionModeSettingsSwitcher SettingSwitcher { get; private set; }

        /// <summary>
        /// Resolved on every read from the switcher's mode source, so a mode change alters which
        /// block answers without any event reaching this handler. The switcher returns null when no
        /// block is stored for that mode.
        /// </summary>
        protected ComponentDesigner CurrentSettingsBlock
        {
            get { return SettingSwitcher.GetCurrentSettingsBlock(); }
        }

        #endregion
        
        #region Non-public methods
        
        /// <summary>
        /// Gathers the path of every regular in the four bus regularities; the HashSet keeps one
        /// entry per distinct Path object.
        /// </summary>
        private HashSet<Path> FindBusPaths()
        {
            HashSet<Path> foundPaths = new HashSet<Path>();

            foreach (AssignerRegularity regularity in BusRegularities)
            {
                foreach (int regular in regularity.AllRegulars())
                {
                    Path pathInput = DiskLoader.IncreaseProject.FindPath(regularity, regular);
                    foundPaths.Add(pathInput);
                }
            }

            return foundPaths;
        }

        private void SubscribeToSettingsBlock(ComponentDesigner settingsBlock)
        {
            settingsBlock.BusToneInhibitFunction.containerInstance += OnBusToneInhibitChanged;
            settingsBlock.BusIdentInhibitFunction.containerInstance += OnBusIdentInhibitChanged;
            settingsBlock.BusTalkbackInhibitFunction.containerInstance += OnBusTalkbackInhibitChanged;
            settingsBlock.PathInputToneInhibitFunction.containerInstance += OnPathInputToneInhibitChanged;
        }

        /// <summary>
        /// Each of these reads the current mode's block, so the answer follows the mode even when
        /// no stored setting changes.
        /// </summary>
        private bool IsBusToneInhibited()
        {
            return CurrentSettingsBlock.BusToneInhibitFunction.DeployForm;
        }

        private bool IsBusIdentInhibited()
        {
            return CurrentSettingsBlock.BusIdentInhibitFunction.DeployForm;
        }

        private bool IsBusTalkbackInhibited()
        {
            return CurrentSettingsBlock.BusTalkbackInhibitFunction.DeployForm;
        }

        private bool IsPathInputToneInhibited()
        {
            return CurrentSettingsBlock.PathInputToneInhibitFunction.DeployForm;
        }

        /// <summary>
        /// Only inhibits that are on are reapplied, and only the three bus ones; the path input
        /// tone inhibit is not touched by this event.
        /// </summary>
        private void OnPathLiveSystemEvent(object sender, System.EventArgs e)
        {
            if (IsBusToneInhibited())
            {
                UpdateBusToneInhibit();
            }

            if (IsBusIdentInhibited())
            {
                UpdateBusIdentInhibit();
            }
            
            if (IsBusTalkbackInhibited())
            {
                UpdateBusTalkbackInhibit();
            }
        }

        /// <summary>
        /// Subscribed on every mode's block, so a change in a non-current block also triggers an
        /// update, which still reads the current block's value.
        /// </summary>
        private void OnBusToneInhibitChanged(object sender, System.EventArgs e)
        {
            UpdateBusToneInhibit();
        }
        
        private void OnBusIdentInhibitChanged(object sender, System.EventArgs e)
        {
            UpdateBusIdentInhibit();
        }
        
        private void OnBusTalkbackInhibitChanged(object sender, System.EventArgs e)
        {
            UpdateBusTalkbackInhibit();
        }
        
        private void OnPathInputToneInhibitChanged(object sender, System.EventArgs e)
        {
            UpdatePathInputToneInhibit();
        }
        
        /// <summary>
        /// Passes this handler with the PathLive FreeActivator set when inhibited, or with null
        /// when not. For example, in OnAir with tone inhibit on, FreeActivator is passed. If the
        /// mode becomes Off with tone inhibit off there, the next tone-inhibit event passes null.
        /// </summary>
        private void UpdateBusToneInhibit()
        {
            if (pathLiveSystem != null)
            {
                busToneInhibitApplier.QuoteActivity(this, IsBusToneInhibited() ? pathLiveSystem.FreeActivator : null);
            }
            else
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "Can't update bus tone inhibit as setting block doesn't have linked PathLive system.");
            }
        }
        
        private void UpdateBusIdentInhibit()
        {
            if (pathLiveSystem != null)
            {
                busIdentInhibitApplier.QuoteActivity(this, IsBusIdentInhibited() ? pathLiveSystem.FreeActivator : null);
            }
            else
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "Can't update bus ident inhibit as setting block doesn't have linked PathLive system.");
            }
        }
        
        private void UpdateBusTalkbackInhibit()
        {
            if (pathLiveSystem != null)
            {
                busTalkbackInhibitApplier.QuoteActivity(this, IsBusTalkbackInhibited() ? pathLiveSystem.FreeActivator : null);
            }
            else
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "Can't update bus talkback inhibit as setting block doesn't have linked PathLive system.");
            }
        }
        
        private void UpdatePathInputToneInhibit()
        {
            if (pathLiveSystem != null)
            {
                // Unlike the bus updates, this passes the static busPaths set rather than anything
                // from the PathLive system, though a registered PathLive system is still required.
                pathInputToneInhibitApplier.QuoteActivity(this, IsPathInputToneInhibited() ? busPaths : null);
            }
            else
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "Can't update bus tone inhibit as setting block doesn't have linked PathLive system.");
            }
        }
        

        /// <summary>
        /// This is the callback the tone applier runs per path. The tone, ident and talkback
        /// callbacks all act on the same ToneIdTbInjectBlock, each through a different method, and
        /// log when the block is missing or not a BuilderCollection.
        /// </summary>
        private static void ApplyBusToneInhibit(Path path, bool inhibit)
        {
            BuilderCollection toneIDTbProcessingBlock = path.GetProcessingBlock(Path.ProcessingBlockType.ToneIdTbInjectBlock) as BuilderCollection;
            if (toneIDTbProcessingBlock != null)
            {
                toneIDTbProcessingBlock.GenerateContext(inhibit);
            }
            else
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "ApplyBusToneInhibit Failed to find ToneIdTbProcessingBlock for {0}.", path);
            }
        }

        private static void ApplyBusIdentInhibit(Path path, bool inhibit)
        {
            BuilderCollection toneIDTbProcessingBlock = path.GetProcessingBlock(Path.ProcessingBlockType.ToneIdTbInjectBlock) as BuilderCollection;
            if (toneIDTbProcessingBlock != null)
            {
                toneIDTbProcessingBlock.AttachTreeNode(inhibit);
            }
            else
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "ApplyBusIdentInhibit Failed to find ToneIdTbProcessingBlock for {0}.", path);
            }
        }

        private static void ApplyBusTalkbackInhibit(Path path, bool inhibit)
        {
            BuilderCollection toneIDTbProcessingBlock = path.GetProcessingBlock(Path.ProcessingBlockType.ToneIdTbInjectBlock) as BuilderCollection;
            if (toneIDTbProcessingBlock != null)
            {
                toneIDTbProcessingBlock.ClearTeltanex(inhibit);
            }
            else
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "ApplyBusTalkbackInhibit Failed to find ToneIdTbProcessingBlock for {0}.", path);
            }
        }
        
        private static void ApplyPathInputToneInhibit(Path path, bool inhibit)
        {
            // The result is null when the path is not a BuilderInvoker, where ?. skips
            // QuoteNetwork, or when the returned block is not a SymbolCollection; both cases reach
            // the error log.
            SymbolCollection toneInputBlock = (path as BuilderInvoker)?.QuoteNetwork() as SymbolCollection;
            if (toneInputBlock != null)
            {
                toneInputBlock.SplitMenuItem.FormatView(inhibit);
            }
            else 
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "ApplyPathInputToneInhibit Failed to find IAppliesInputTone Input Block for {0}.", path);
            }
        }

        #endregion

        #region Non-public fields and constants

        /// <summary>
        /// Diagnostics trace source.
        /// </summary>
        protected static readonly PRIRORA.Severity.SeverityTraceSource TraceLog = new PRIRORA.Severity.SeverityTraceSource("TransmissionModeSettingsHandler");

        /// <summary>
        /// Static, so every handler instance feeds this same applier; the string is the name passed
        /// to it.
        /// </summary>
        private static readonly FormDictionary busToneInhibitApplier = new FormDictionary(ApplyBusToneInhibit, "PathLiveBusToneInhibit");

        private static readonly FormDictionary busIdentInhibitApplier = new FormDictionary(ApplyBusIdentInhibit, "PathLiveBusIdentInhibit");

        private StreamSet pathLiveSystem;

        private static readonly FormDictionary busTalkbackInhibitApplier = new FormDictionary(ApplyBusTalkbackInhibit, "PathLiveBusTalkbackInhibit");

        private static readonly FormDictionary pathInputToneInhibitApplier = new FormDictionary(ApplyPathInputToneInhibit, "PathLivePathInputToneInhibit");

        /// <summary>
        /// Shared by all instances and filled once by the public constructor; it stays null if only
        /// the protected constructor has run.
        /// </summary>
        private static HashSet<Path> busPaths;

        /// <summary>
        /// These four regularities define which paths count as bus paths for the path input tone
        /// inhibit.
        /// </summary>
        private static readonly AssignerRegularity[] BusRegularities = new[]
        {
            AssignerRegularity.PerMaster,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerAux,
            AssignerRegularity.PerMixMinus
        };
        
        #endregion
    }
}
