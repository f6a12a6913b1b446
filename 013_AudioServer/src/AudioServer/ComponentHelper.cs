/*
 * Connects one source section's send to one destination bus instance. The constructor creates
 * bypass, gain, feed and optional pan functions in the owning section and registers PathChanged
 * for the moment the destination regularity exists. Once the path is known, the summer inputs of
 * that path are recorded in m_Panners, the feed slot is routed into them and each input's gain is
 * written. The gain comes from the route state, the pre or post fader feed, the mute settings of
 * the bus summer block and the pan gain of whichever pan section PublishClient selects. Most event
 * handlers end by rerunning those same routing and gain steps. Defining TRACE keeps the
 * TraceSource calls compiled in, because TraceEvent is a conditional method.
 */
#define TRACE

namespace AudioServer
{
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.NetworkTypes;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using AssignableFunction = PRIRORA.AssignerLib.AssignableFunction;
    using AssignerFunction = PRIRORA.AssignerLib.AssignerFunction;
    using FixedRoutes = PRIRORA.AudioEngineLib.FixedRoutes;
    using GenericFunction = PRIRORA.GenericFunctionLib.GenericFunction;
    using InRegularsFunction = PRIRORA.AudioServer.ProcessingBlockLib.InRegularsFunction;
    using Path = PRIRORA.AudioServer.PathLib.Path;
    using SnapshotStorageGenericStorage = PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage;
    using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;

    /// <summary>
    /// Bus feed section for a particular bus onto a particular parameter
    /// </summary>
    internal class ComponentHelper : IHasConfigurableFeed, IPanningDest, AspectLayout
    {
        #region fields

        /// <summary>
        /// Owning section: every created function is stored in it, and the pan sections, the summer
        /// offset, the fallback gain and the fallback feed function are all read through it.
        /// </summary>
        private readonly DirectoryContext m_Section;
        /// <summary>
        /// Always created. Its PublishDevice result decides whether most handlers touch the routing
        /// at all.
        /// </summary>
        private readonly OptionsLayout m_BypassFunction;
        /// <summary>
        /// Null when showGain was false. PublishPlugin then takes the gain from
        /// m_Section.ReplaceStub instead.
        /// </summary>
        private readonly EditorTree m_GainFunction;
        /// <summary>
        /// Null when showFeed was false. ShowPackage then falls back to the owning section's feed
        /// function for the destination.
        /// </summary>
        private readonly DeploymentScope m_BusFeedFunction;
        private readonly InRegularsFunction m_InRegularNameChanger;
        /// <summary>
        /// Destination regularity and instance identify the bus being fed. They are used to look up
        /// the path and to compare against the section's RemoveVector in DeleteContext.
        /// </summary>
        private readonly AssignerRegularity m_DestRegularity;
        private readonly int m_DestInstance;
        /// <summary>
        /// Stays null until PathChanged runs, so FormatResource reports false and any path access
        /// must wait until then.
        /// </summary>
        private PathFormatter m_Path;
        private readonly AutoSection m_AutoSection;
        /// <summary>
        /// The five settings below are taken from the destination's bus summer block in
        /// PathChanged. Any of them may stay null, and the getters treat null as off.
        /// </summary>
        private BoolBusSettingFunction m_PanFollowFunction;
        private BoolBusSettingFunction m_MuteOnPathCutFunction;
        private BoolBusSettingFunction m_PreFaderMuteOnFaderOffFunction;
        private BoolBusSettingFunction m_PreFaderMuteOnFaderOnFunction;
        private BoolBusSettingFunction m_PerBusControlEnabledFunction;
        /// <summary>
        /// True when panning comes from this object's own m_PanSection rather than the section's
        /// pre or post fader pan. Only DeleteConfig changes it.
        /// </summary>
        private bool m_UsingPostFaderPan;
        private readonly PanSection m_PanSection;
        /// <summary>
        /// Maps each destination summer to the format component of its path input line. It is
        /// allocated only when DetachXmlFile was true at construction.
        /// </summary>
        private readonly Dictionary<ControlInvoker, FormatComponent> m_Panners;
        private readonly BusFeedPoint[] m_ValidFeedPoints;
        /// <summary>
        /// Slot routed into every recorded summer input. It stays SILENCE until UpdateFeedSource
        /// copies the feed function's RebuildStream.
        /// </summary>
        private int m_InRegular = FixedRoutes.SILENCE;
        /// <summary>
        /// Serialises the rebuild, routing and gain writes on m_Panners so they do not interleave.
        /// </summary>
        private readonly object m_SummerSync = new object();

        #endregion

        #region construction

        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentHelper(AssignerRegularity sourceRegularity, int sourceInstance, AssignerRegularity destRegularity, int destInstance,
                               DirectoryContext section, BusFeedPoint? defaultFeedPoint, BusFeedPoint[] validFeedPoints, bool showPan, bool showGain, bool showFeed,
                               bool perBusControlAvailable, bool showBypass, RealValueEventArgs initialGain, AutoSection autoSection,
                               LedColourType initialColorState = LedColourType.NotSet, InRegularsFunction inRegularNameChanger = null)
        {
            m_AutoSection = autoSection;
            m_DestRegularity = destRegularity;
            m_DestInstance = destInstance;
            m_Path = null;
            m_ValidFeedPoints = validFeedPoints;
            m_InRegularNameChanger = inRegularNameChanger;
            m_UsingPostFaderPan = false;

            // Prefix for the function names, e.g. the bypass function is named the destination
            // regularity's text followed by "RouteIn".
            string func_range = destRegularity.ToString();
            m_Section = section;

            // The dictionary exists only if routing was enabled when the object was built. Every
            // later loop over it is guarded by DetachXmlFile.
            if (DetachXmlFile)
            {
                m_Panners = new Dictionary<ControlInvoker, FormatComponent>();
            }
            else
            {
                m_Panners = null;
            }

            //
            //  Add a bypass function
            //
            m_Section.StoreFunction(m_BypassFunction = new OptionsLayout( func_range + "RouteIn", sourceRegularity, sourceInstance, destInstance, this, perBusControlAvailable, showBypass ), null);

            //
            //  Add a volume function (and as a BusRatios functions)
            //
            if (showGain)
            {
                // A gain function is created only when shown, and it receives the initial gain.
                m_Section.StoreFunction(m_GainFunction = new DialogSettings( func_range + "RouteGain", sourceRegularity, sourceInstance, destInstance, initialGain, this ), null);
            }

            //
            //  add a bus feed function
            //
            if (showFeed)
            {
                // When showFeed is true, defaultFeedPoint must have a value, since Value on an
                // empty nullable throws InvalidOperationException.
                m_BusFeedFunction = new DeploymentScope( func_range + "RouteFeed", sourceRegularity, sourceInstance, destInstance, defaultFeedPoint.Value, m_Section.ListAssembly, this);

                // The stored function is the feed point function inside the DeploymentScope.
                // Subscribing to it lets DetachPane reapply the pre fader mutes when the feed
                // moves between pre and post fader.
                PathBusFeedPointFunction bus_feed_point_function = m_BusFeedFunction.PublishVector;
                m_Section.StoreFunction( bus_feed_point_function, null);
                // track changes to the feed function
                bus_feed_point_function.FeedRelativeToFaderChanged += DetachPane;
            }

            if (showPan)
            {
                // Own pan section for this bus. The copy-from-main-pan function is added only when
                // the owning section has a pre fader pan section to copy from.
                m_PanSection = new PanSection(sourceRegularity, sourceInstance, m_Section, func_range, destInstance, autoSection, null, true, false, false, false, true, false, false, false, false, false);
                // Add a copy function back to the owning panner.
                if (AttachBitmap != null)
                {
                    m_Section.StoreFunction(new XmlFileContext(func_range + "CopyMainPanToSendPan", sourceRegularity, sourceInstance, destInstance, this), null);
                }
            }

            // PathChanged runs once the destination regularity exists. Until then m_Path is null
            // and no summers are known.
            DiskLoader.IncreaseProject.CallWhenRegularityCreated(destRegularity, PathChanged);

            if (initialColorState != LedColourType.NotSet)
            {
                // The colour is applied only when a state was given. NotSet leaves the functions'
                // colours unchanged.
                PublishControl(initialColorState);
            }

            // Slave source regularities skip the parent-set bookkeeping, so their validity,
            // snapshot playout and pan registration are not refreshed here.
            if (!AssignerRegularityHelper.IsSlaveRegularity(sourceRegularity))
            {
                UpdateLMCInstanceManagerEntry();
            }

            // Routes m_InRegular into any summers already recorded in m_Panners. With an empty
            // dictionary this does nothing.
            UnregisterDockingPane();
        }

        #endregion

        #region Summer Tracking

        /// <summary>
        /// Shared by all instances. The lock guards only bs_Parents, which holds the instances
        /// whose DeleteContext was true at their last UpdateLMCInstanceManagerEntry call.
        /// </summary>
        private static readonly object bs_LockObject = new object();
        private static readonly HashSet<ComponentHelper> bs_Parents = new HashSet<ComponentHelper>();

        /// <summary>
        /// Static, so every subscriber receives the route-state changes of every instance, with the
        /// instance as sender.
        /// </summary>
        public static event EventHandler<ReferenceSerializer> currentCategory;

        #endregion

        private void TriggerFeedChangedEvent()
        {
            // Copying the handler to a local means an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            var handler = currentCategory;
            if (handler != null)
            {
                // RouteState is the bypass function's current boolean value, read at the moment
                // the event is raised.
                var args = new ReferenceSerializer(m_Section.Regularity, m_Section.Regular, m_DestRegularity, m_DestInstance, m_BypassFunction.CurrentBoolValue.BoolValue);

                handler(this, args);
            }
        }

        #region Public Properties
        /// <summary>
        /// Get the owning section
        /// </summary>
        internal DirectoryContext FindStore
        {
            get { return m_Section; }
        }

        /// <summary>
        /// The gain function
        /// </summary>
        public GenericFunction GainFunction
        {
            get { return m_GainFunction; }
        }

        /// <summary>
        /// The check box function
        /// </summary>
        public GenericFunction ResolvePath
        {
            get { return m_BypassFunction; }
        }

        /// <summary>
        /// Get the processing block type of the receiver
        /// </summary>
        public AssignerRegularity DisableProject
        {
            get { return m_DestRegularity; }
        }

        /// <summary>
        /// Return the panner
        /// </summary>
        public PanSection FindDialog
        {
            get { return m_PanSection; }
        }

        /// <summary>
        /// Returns the allowable values for the send path configurable feed
        /// </summary>
        public IReadOnlyList<BusFeedPoint> ValidFeedPoints
        {
            get { return m_ValidFeedPoints; }
        }

        /// <summary>
        /// The automation section of this bus feed
        /// </summary>
        public AutoSection AutoSection
        {
            get { return m_AutoSection; }
        }

        /// <summary>
        /// The storage category of the configurable feed
        /// </summary>
        FileStorageCategory IHasConfigurableFeed.FileStorageCategory
        {
            get { return FileStorageCategory.BusRouting; }
        }

        /// <summary>
        /// True if the destination path exists and the owning section is not being deleted
        /// </summary>
        public bool FormatResource
        {
            // False before PathChanged has set m_Path, when the path has no format, and while
            // DeleteContext is true. AttachAssembly uses it to invalidate every function.
            get { return m_Path != null && m_Path.SearchDatabase() != null && !DeleteContext(); }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Returns the prefader pan ewection
        /// </summary>
        private PanSection AttachBitmap
        {
            get { return m_Section.AttachBitmap; }
        }

        /// <summary>
        /// Returns the postfader pan section
        /// </summary>
        private PanSection FormatServer
        {
            get { return m_Section.ReduceCondition(m_DestRegularity); }
        }

        /// <summary>
        /// True if the owning section should pan post fader
        /// </summary>
        private bool DisablePlugin
        {
            get { return m_Section.InsertToolbox(m_DestRegularity); }
        }

        /// <summary>
        /// True if the area should be routed to busses and sends
        /// </summary>
        private bool DetachXmlFile
        {
            get { return m_Section.JoinVector(); }
        }

        /// <summary>
        /// Input offset on the summers for the owning section
        /// </summary>
        private int AllocateConfig
        {
            // Base input index of this section on each summer. The input actually used is this
            // value plus the summer's AttachFile, e.g. 4 + 2 gives input 6.
            get { return m_Section.DeployBuilder; }
        }

        /// <summary>
        /// True if the per bus controls are enabled
        /// </summary>
        private bool PerBusControlEnabled { get; set; } = true;

        #endregion

        #region Public methods

        /// <summary>
        /// Set the colour state of all function in this object
        /// </summary>
        public void PublishControl(LedColourType colourType)
        {
            // Covers the bypass, gain and feed functions from CheckPlugin, then any pan functions.
            // Each assigner function is cast to AssignerFunction.
            foreach (GenericFunction gf in CheckPlugin())
            {
                ((AssignerFunction) gf.GenericAssignerFunction).SetBaseColour(colourType, true);
            }

            if (m_PanSection != null)
            {
                foreach ( GenericFunction genericFunction in m_PanSection.AllGenericFunctions )
                {
                    ((AssignerFunction)genericFunction.GenericAssignerFunction).SetBaseColour(colourType, true);
                }
            }
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// get all assigner functions
        /// </summary>
        private IEnumerable<GenericFunction> CheckPlugin()
        {
            // Lazy sequence that rereads the fields on each enumeration. The bypass function is
            // always yielded, and the gain and feed functions only when they were created.
            yield return m_BypassFunction;

            if (m_GainFunction != null)
            {
                yield return m_GainFunction;
            }

            if (m_BusFeedFunction != null)
            {
                yield return m_BusFeedFunction.PublishVector;
            }
        }

        /// <summary>
        /// returns if a particular assigner function is supported by this object
        /// </summary>
        private bool IncreaseDatabase(GenericFunction function)
        {
            // True only while per bus control is disabled and the function is the gain function or
            // the feed point function. Those two are then made invalid, and the gain is taken from
            // the section. The bypass function never matches.
            return PerBusControlEnabled
                       ? false
                       : function == m_GainFunction ||
                         function == m_BusFeedFunction?.PublishVector;
        }

        /// <summary>
        /// Updates m_PanSource to point to the currently used panner
        /// </summary>
        private PanSection PublishClient()
        {
            // Chooses the pan source: the own pan section when m_UsingPostFaderPan is set,
            // otherwise the section's pre fader pan when DisablePlugin is false, otherwise the
            // post fader pan for the destination. Any of the three may be null.
            if (!m_UsingPostFaderPan)
            {
                if (!DisablePlugin)
                {
                    return AttachBitmap; // pre fader
                }
                return FormatServer; // post fader
            }

            // panning from the bus
            return m_PanSection;
        }


        /// <summary>
        /// Return the bypass function ( called externally )
        /// </summary>
        public OptionsLayout ReplaceDomain()
        {
            return m_BypassFunction;
        }

        /// <summary>
        /// Returns the bus feed function if it has one, otherwise returns the
        /// owning routing section's bus feed function
        /// </summary>
        private DeploymentScope ShowPackage()
        {
            // When no own feed function exists, the owning section's feed function for the
            // destination is used instead.
            DeploymentScope result = (m_BusFeedFunction != null)
                                         ? m_BusFeedFunction
                                         : m_Section.FreeDomain(m_DestRegularity);

            // A missing feed function is traced and asserted, but null is still returned, so every
            // caller checks for it.
            if (result == null)
            {
                string feed_function_message = $"BusRoutingSection.GetBusFeedToUse() Failed to find feed point for {m_Section.Regularity} {m_Section.Regular} onto {m_DestRegularity}";
                ((TraceSource)DirectoryContext.TraceSource).TraceEvent(TraceEventType.Error, 0, feed_function_message);
                PriroraAssert.Assert(false);
            }

            return result;
        }


        /// <summary>
        /// Notify preserver of change in desired interconnect slot
        /// </summary>
        private void UpdateLMCInstanceManagerEntry()
        {
            bool added;
            // When DeleteContext is true, Add returns true only on first insertion. When it is
            // false, Remove returns true only if the instance was present. So added is true on
            // each change of membership, not on repeats: a first true call refreshes, a second
            // true call skips, and a later false call refreshes again.
            lock (bs_LockObject)
            {
                added = (DeleteContext() ? bs_Parents.Add(this) : bs_Parents.Remove(this));
            }

            // The refresh runs outside the lock and updates validity, snapshot playout and pan
            // destination registration in that order.
            if (added)
            {
                // we are a parent
                AttachAssembly();

                RebuildPackage();

                ResolveMenu();
            }
        }


        /// <summary>
        /// return if the owning section has been deleted
        /// </summary>
        private bool DeleteContext()
        {
            bool found = false;

            // True only when the section's RemoveVector is non-null and names exactly this
            // destination regularity and instance. A null RemoveVector gives false.
            SelectionResolver where = m_Section.RemoveVector;
            if (where != null)
            {
                found = (where.Regularity == m_DestRegularity && where.Regular == m_DestInstance);
            }

            return found;
        }

        /// <summary>
        /// Turn the bypass function into a boolean
        /// </summary>
        private bool UnregisterAspect(bool bypassGangEnabled = false)
        {
            // With the gang flag the route state comes from SelectCondition, otherwise from
            // PublishDevice. Either way it is false while DeleteContext is true.
            return (bypassGangEnabled ? m_BypassFunction.SelectCondition() : m_BypassFunction.PublishDevice()) && !DeleteContext();
        }

        /// <summary>
        /// Return if the processing is pre or post fader
        /// </summary>
        private bool UpdateActivity()
        {
            // True only when the feed function places the feed BeforeFader. A missing feed
            // function is traced a second time here and treated as post fader.
            DeploymentScope send_feed_function = ShowPackage();
            if (send_feed_function != null)
            {
                return send_feed_function.PublishVector.GetFeedRelativeToFader() == BusFeedRelativeToFader.BeforeFader;
            }

            ((TraceSource)DirectoryContext.TraceSource).TraceEvent(TraceEventType.Error, 0,
            $"BusRoutingSection.SectionIsPreFader() Failed to get bus feed for {m_Section.Regularity} {m_Section.Regular} onto {m_DestRegularity}");
            return false;
        }


        /// <summary>
        /// Return if the MuteOnPathCutFunction is set
        /// </summary>
        private bool AddEditor()
        {
            // A setting that was never obtained from the summer block counts as off. The two
            // getters below follow the same rule.
            return m_MuteOnPathCutFunction != null && m_MuteOnPathCutFunction.CurrentBoolValue.BoolValue;
        }

        /// <summary>
        /// Return if the PreFaderMuteOnFaderOffFunction is set
        /// </summary>
        private bool DisableToolbar()
        {
            return m_PreFaderMuteOnFaderOffFunction != null && m_PreFaderMuteOnFaderOffFunction.CurrentBoolValue.BoolValue;
        }

        /// <summary>
        /// Return if the PreFaderMuteOnFaderOnFunction is set
        /// </summary>
        private bool DeletePackage()
        {
            return m_PreFaderMuteOnFaderOnFunction != null && m_PreFaderMuteOnFaderOnFunction.CurrentBoolValue.BoolValue;
        }

        /// <summary>
        /// Called when the destination regularity has been created
        /// </summary>
        private void PathChanged(AssignerRegularity regularity)
        {
            // The path must be fetched before calling PathChaged, because that method dereferences
            // m_Path.
            PriroraAssert.Assert(regularity == m_DestRegularity);

            m_Path = DiskLoader.IncreaseProject.ConnectPath(m_DestRegularity, m_DestInstance);
            PriroraAssert.Assert(m_Path != null);

            // Subscribes to format changes and then runs the Init pass at once. Init is not
            // ReFormat, so it skips the function reset and only rebuilds summers, routing, gain
            // and validity.
            m_Path.UpdateWindow.FormatChangedEvent += PathChaged;

            PathChaged(FormatChangeType.Init); // do the first fill

            // When the summer block is missing or is not a PathCollection, none of the settings
            // below are taken, and mutes, pan follow and per bus control keep their defaults.
            PathCollection collection = m_Path.UpdateWindow.GetProcessingBlock(Path.ProcessingBlockType.BusSummerBlock) as PathCollection;

            if (collection != null)
            {
                // Each mute setting is adopted only if the owning section allows it for this
                // destination.
                if (m_Section.DetachForm(m_DestRegularity))
                {
                    m_MuteOnPathCutFunction = collection.MuteOnPathCutFunction;
                }

                if (m_Section.SplitFile(m_DestRegularity))
                {
                    m_PreFaderMuteOnFaderOffFunction = collection.PreFadeMuteOnFaderOffFunction;
                }

                if (m_Section.EditLine(m_DestRegularity))
                {
                    m_PreFaderMuteOnFaderOnFunction = collection.PreFadeMuteOnFaderOnFunction;
                }

                if (m_MuteOnPathCutFunction != null)
                {
                    m_MuteOnPathCutFunction.SettingChanged += MuteOnPathCutFunctionChanged;
                }

                if (m_PreFaderMuteOnFaderOffFunction != null)
                {
                    // Both pre fader mute settings share ProcessingSwitchHandler, which acts only
                    // while the feed is pre fader.
                    m_PreFaderMuteOnFaderOffFunction.SettingChanged += ProcessingSwitchHandler;
                }

                if (m_PreFaderMuteOnFaderOnFunction != null)
                {
                    m_PreFaderMuteOnFaderOnFunction.SettingChanged += ProcessingSwitchHandler;
                }

                if (m_PanSection != null)
                {
                    m_PanFollowFunction = collection.PanFollowFunction;
                    // Without a pan follow setting the bus always pans from its own pan section.
                    // With one, the handler is subscribed and called once to apply the current
                    // value.
                    if (m_PanFollowFunction == null)
                    {
                        DeleteConfig(true);
                    }
                    else
                    {
                        m_PanFollowFunction.SettingChanged += PanFollowFunctionChanged;
                        PanFollowFunctionChanged(this, EventArgs.Empty);
                    }
                }

                if (m_Section.FindOutline(m_DestRegularity))
                {
                    m_PerBusControlEnabledFunction = collection.PerBusControlEnableFunction;
                    if (m_PerBusControlEnabledFunction != null)
                    {
                        m_PerBusControlEnabledFunction.SettingChanged += PerBusControlEnabledFunctionChanged;
                        // Called once right after subscribing, so the override and gain enable
                        // state match the current setting.
                        PerBusControlEnabledFunctionChanged(this, EventArgs.Empty);
                    }
                }

                if (m_BusFeedFunction != null)
                {
                    // The default feed point function is linked only when PreFader is an allowed
                    // feed point. If the block lacks that function, an error is traced and the
                    // link is skipped.
                    if(m_ValidFeedPoints.Any(fp => fp == BusFeedPoint.PreFader))
                    {
                        var defaultFeedFunc = collection.CloseBuilder;
                        if (defaultFeedFunc != null)
                        {
                            m_BusFeedFunction.PublishVector.SetDefaultFeedPointFunction(defaultFeedFunc);
                        }
                        else
                            ((TraceSource)DirectoryContext.TraceSource).TraceEvent(TraceEventType.Error, 0, $"BusRoutingSection.DestPathCreated() failed to find BusDefaultFeedPointFunction for {m_DestRegularity} {m_DestInstance}.");
                    }
                }
            }
        }


        /// <summary>
        /// Delete all control synthesiser inputs for the owning faderstrip
        /// </summary>
        private void UncheckComponent()
        {
            // Rebuilds the summer map from the current path: inputs already in use are released,
            // then one summer per path input line is recorded. m_Path must already be set.
            lock (m_SummerSync)
            {
                if (DetachXmlFile)
                {
                    PriroraAssert.Assert(m_Panners != null);
                    foreach (KeyValuePair<ControlInvoker, FormatComponent> item in m_Panners)
                    {
                        ControlInvoker controlSummer = item.Key;
                        int destInput = AllocateConfig + controlSummer.AttachFile;
                        // Only inputs inside the summer's range are reset to SILENCE and zero
                        // gain. The check compares against NumInputs, the same bound used when
                        // connecting.
                        if ( destInput < controlSummer.NumInputs )
                        {
                            controlSummer.ToggleConnection(FixedRoutes.SILENCE, AllocateConfig + controlSummer.AttachFile);
                            controlSummer.ViewEditor(AllocateConfig + controlSummer.AttachFile, 0);
                        }
                    }

                    m_Panners.Clear();

                    // Each input line of the path contributes its summer of the section's required
                    // block type together with its format component. Lines without such a block
                    // are traced and skipped. If two lines return the same summer, Add throws
                    // ArgumentException.
                    foreach (var pathInputLine in m_Path.InsertPath)
                    {
                        var summer = pathInputLine.GetProcessingBlock(m_Section.ResolveCondition) as ControlInvoker;
                        if (summer == null)
                        {
                            ((TraceSource)DirectoryContext.TraceSource).TraceEvent(TraceEventType.Error, 0, $"Failed to obtain the summing block to feed (required type {m_Section.ResolveCondition})");
                        }
                        else
                        {
                            m_Panners.Add(summer, pathInputLine.GetFormatComponent());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the gain
        /// </summary>
        public void PublishPlugin()
        {
            // Writes one gain per recorded summer input. The value is 0 (silence) unless the
            // section's path is in use, the route is on, DSP is enabled and no mute applies. A
            // real value is a linear gain converted from the function's dB value.
            lock (m_SummerSync)
            {
                if (DetachXmlFile)
                {
                    // Set Gain
                    double db = 0.0;
                    if (m_Section.ListAssembly.InUse && UnregisterAspect() && !m_Section.DspProcessingDisabled)
                    {
                        // A path cut mute applies when that setting is on and the section's
                        // ProcessProject reports SelectPartition.
                        bool muted = AddEditor() && m_Section.ProcessProject.SelectPartition;

                        // The pre fader mutes are checked only for a pre fader feed that is not
                        // already muted. With DeployBitmap true, an active off-mute mutes.
                        // Otherwise an active on-mute mutes exactly when DeployBitmap is false.
                        // For example, with only the on-mute set, DeployBitmap false mutes and
                        // true lets the signal through.
                        if (UpdateActivity())
                        {
                            if (!muted)
                            {
                                if (DisableToolbar() && m_Section.ProcessProject.DeployBitmap)
                                {
                                    // pre fader mute
                                    muted = true;
                                }
                                else
                                {
                                    if (DeletePackage())
                                    {
                                        muted = !m_Section.ProcessProject.DeployBitmap;
                                    }
                                }
                            }
                        }

                        if (!muted)
                        {
                            // The own gain is used unless there is none or per bus control is
                            // disabled. In those cases the section's ReplaceStub value for the
                            // destination is used.
                            if(m_GainFunction != null && !IncreaseDatabase(m_GainFunction))
                            {
                                db = ProcessingBlockUtils.DBToGain(m_GainFunction.CurrentRealValue.RealValue);
                            }
                            else
                            {
                                db = m_Section.ReplaceStub(m_DestRegularity);
                            }
                        }
                    }

                    // set post pan (for positional gain)
                    foreach (KeyValuePair<ControlInvoker, FormatComponent> item in m_Panners)
                    {
                        ControlInvoker summer = item.Key;
                        double gain = db;
                        // A zero gain skips the pan lookup. Otherwise it is scaled by the pan gain
                        // of the current pan source, or by 1.0 when the source or panner is
                        // missing, e.g. 0.5 × 0.7 writes 0.35.
                        if (gain != 0)
                        {
                            FormatComponent panner = item.Value;
                            double multiplier = 1.0;

                            var panSource = PublishClient();
                            if (panSource != null && panner != null)
                            {
                                multiplier = panSource.GetPanGain(panner, 0);
                            }

                            gain *= multiplier;
                        }
                        // Checking the switch first avoids building the verbose message when
                        // verbose tracing is off.
                        if (((TraceSource)DirectoryContext.TraceSource).Switch.ShouldTrace(TraceEventType.Verbose))
                        {
                            ((TraceSource)DirectoryContext.TraceSource).TraceEvent(TraceEventType.Verbose, 0, "About to set bus gain to {0} for {1} {2} onto {3} {4} ({5})", gain, FindStore.Regularity, FindStore.Regular, m_DestRegularity, m_DestInstance, item.Value);
                        }
                        // A failed write is traced, and the loop still goes on to the remaining
                        // summers.
                        if (!summer.ViewEditor(AllocateConfig + summer.AttachFile, gain))
                        {
                            ((TraceSource)DirectoryContext.TraceSource).TraceEvent(TraceEventType.Error, 0, $"Failed to set gain for input {AllocateConfig + summer.AttachFile} from {m_Section.Regularity} {m_Section.Regular}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Allocate to summers
        /// </summary>
        public void RegisterAssistant()
        {
            // Gains are rewritten only while the route is on. When it is off, the inputs keep
            // their last written gain.
            if (m_BypassFunction.PublishDevice())
            {
                PublishPlugin();
            }
        }

        /// <summary>
        /// Set the input selectors
        /// </summary>
        private void UnregisterDockingPane()
        {
            // Connects m_InRegular to each summer's input at the section offset. A summer with no
            // inputs is noted at verbose level, and an index at or past NumInputs is traced as a
            // failure without connecting.
            lock (m_SummerSync)
            {
                if (DetachXmlFile)
                {
                    foreach (KeyValuePair<ControlInvoker, FormatComponent> item in m_Panners)
                    {
                        ControlInvoker controlSummer = item.Key;
                        int destInput = AllocateConfig + controlSummer.AttachFile;
                        if (controlSummer.NumInputs == 0)
                        {
                            ((TraceSource)DirectoryContext.TraceSource).TraceEvent(TraceEventType.Verbose, 0, $"Summer has no inputs routing slot {m_InRegular} to input {destInput} from {m_Section.Regularity} {m_Section.Regular}");
                        }
                        else
                        {
                            bool connected = false;
                            if (destInput < controlSummer.NumInputs)
                            {
                                connected = controlSummer.ToggleConnection(m_InRegular, AllocateConfig + controlSummer.AttachFile);
                            }
                            if (connected)
                            {
                                ((TraceSource)DirectoryContext.TraceSource).TraceEvent(TraceEventType.Verbose, 0, $"Summer for Path {m_Section.ListAssembly} set route for input {destInput} to {m_InRegular}");
                            }
                            else
                            {
                                ((TraceSource)DirectoryContext.TraceSource).TraceEvent(TraceEventType.Error, 0, $"Failed to set input slot {m_InRegular} for input {destInput} (NumInputs {controlSummer.NumInputs}) from {m_Section.Regularity} {m_Section.Regular}");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update all assigner functions validity
        /// </summary>
        private void AttachAssembly()
        {
            bool routingAvailable = FormatResource;

            foreach (GenericFunction func in CheckPlugin())
            {
                // A function is valid only when routing is available and it is supported under the
                // current per bus control state.
                bool makeFunctionValid = routingAvailable && !IncreaseDatabase(func);
                GenericFunctionValidityApplier.SetValidity(func, makeFunctionValid);
            }
        }

        /// <summary>
        /// Sets the playout state of snapshot functions for all functions owned by this object's parent
        /// </summary>
        private void RebuildPackage()
        {
            // Snapshot playout is blocked while DeleteContext is true. This covers the bypass,
            // gain, feed and pan functions, but only those whose storage is a
            // SnapshotStorageGenericStorage.
            bool playoutState = DeleteContext();

            var functions = CheckPlugin();
            if (FindDialog != null)
            {
                functions = functions.Concat(FindDialog.AllGenericFunctions);
            }
            foreach (var function in functions.Select(f => f.GenericStorage).OfType<SnapshotStorageGenericStorage>())
            {
                function.SetBlockPlayout(playoutState);
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Update the feed point for the current bus without changing  to path
        /// </summary>
        public void ChangeToolbar()
        {
            // Inputs are rerouted first, then the parent set and dest registration are refreshed,
            // then the gains are written for the new slot.
            UnregisterDockingPane();
            UpdateLMCInstanceManagerEntry();
            RegisterAssistant();
        }

        #endregion

        #region Summer interface implementation

        private void PathChaged(FormatChangeType formatChangeType)
        {
            // Only a real reformat, with both the destination path and the section's path in use,
            // resets every function, including pan functions, and pushes each snapshot store.
            if (formatChangeType == FormatChangeType.ReFormat)
            {
                if (m_Path.UpdateWindow.InUse && m_Section.ListAssembly.InUse)
                {
                    bool controlMasterRoute = AssignerRegularityHelper.IsSlaveRegularity(m_Section.ListAssembly.Regularity);

                    IEnumerable<GenericFunction> functionsToReset = (m_PanSection == null)
                                                                        ? CheckPlugin()
                                                                        : CheckPlugin().Concat(
                                                                            m_PanSection.AllGenericFunctions);

                    foreach (var function in functionsToReset)
                    {
                        function.Reset();

                        SnapshotStorageGenericStorage snapshotStore = function.GenericStorage as SnapshotStorageGenericStorage;
                        if (snapshotStore != null)
                        {
                            // The side chain command is added only when the section's path
                            // regularity is not a slave.
                            if (!controlMasterRoute)
                            {
                                // make sure the side chain is updated when this storage is reset
                                AssemblyType.AddCommand(snapshotStore);
                            }
                            AssemblyType.CheckComponent(snapshotStore);
                        }
                    }
                }
            }

            // Notifies the chosen pan source of the new format while routed, refreshes the dest
            // registration, then rebuilds the summer map before routing and gain. Routing and gain
            // loop over the rebuilt map, so this order matters.
            if (DetachXmlFile)
            {
                var panner = PublishClient();
                if (panner != null)
                {
                    if (m_BypassFunction.PublishDevice())
                    {
                        if (m_Path.UpdateWindow.InUse)
                        {
                            panner.DestFormatChanged(this);
                        }
                        UnregisterDeployment();
                    }
                }
                UncheckComponent();
                UnregisterDockingPane();
                PublishPlugin();
            }
            // Validity is refreshed on every call, routing enabled or not.
            AttachAssembly();
        }

        /// <summary>
        /// With a null pan source nothing happens, so the absent pre or post fader sections are
        /// skipped.
        /// </summary>
        private void PrintFile(PanSection panSource, bool follow)
        {
            if (panSource != null)
            {
                if (follow)
                {
                    panSource.AddPanningDest(this);
                }
                else
                {
                    panSource.RemovePanningDest(this);
                }
            }
        }

        /// <summary>
        /// Update the fan tracing
        /// </summary>
        private void UnregisterDeployment()
        {
            if (DetachXmlFile)
            {
                bool onPath;
                lock (m_SummerSync)
                {
                    // onPath is read under the summer lock so it is consistent with a concurrent
                    // rebuild or gain write.
                    onPath = m_Path.UpdateWindow.InUse && UnregisterAspect();
                }

                // Exactly one of the three flags is true, so at most one pan section holds this
                // object as a destination and the other two are told to drop it. For example, own
                // pan off and DisablePlugin true selects the post fader section. All three drop it
                // when the path is off.
                bool usePostFader = m_UsingPostFaderPan;
                bool pretoolbar = !usePostFader && DisablePlugin;
                bool prePan = !(usePostFader | pretoolbar);

                PrintFile(m_PanSection, onPath && usePostFader);
                PrintFile(FormatServer, onPath && pretoolbar);
                PrintFile(AttachBitmap, onPath && prePan);
            }
        }

        /// <summary>
        /// Route changed handler
        /// </summary>
        public void ResolveMenu()
        {
            // When the route is off, the pan destination registrations are left as they were.
            if (m_BypassFunction.PublishDevice())
            {
                UnregisterDeployment();
            }
        }

        /// <summary>
        /// Update the input slot from the feed point in case it has changed
        /// </summary>
        public void UpdateFeedSource()
        {
            DeploymentScope send_feed_function = ShowPackage();
            if (send_feed_function != null)
            {
                // Routing is redone only when the feed function's slot differs from the one in
                // use.
                if (send_feed_function.RebuildStream != m_InRegular)
                {
                    m_InRegular = send_feed_function.RebuildStream;
                    UnregisterDockingPane();
                }
            }
            else
            {
                ((TraceSource)DirectoryContext.TraceSource).TraceEvent(TraceEventType.Error, 0,
                $"BusRoutingSection.UpdateFeedSlot() Failed to get bus feed for {m_Section.Regularity} {m_Section.Regular} onto {m_DestRegularity}");
            }
        }

#region IPanningDest Implementation

        /// <summary>
        /// Handler for when the gains have been changed for one or more parameter on this destination
        /// </summary>
        public void PanGainsChanged()
        {
            // Called by the pan section this object is registered with, and recomputes every
            // summer gain using the new pan gains.
            PublishPlugin();
        }

        #endregion

        /// <summary>
        /// The path has been changed and the object needs to know about it
        /// </summary>
        public void ListDeployment()
        {
            // After a route change, the pan registration and gains are updated first, then the
            // name changer receives the gang-aware route state for the bypass index, then
            // listeners are told and the live path is optionally updated.
            UnregisterDeployment();
            PublishPlugin();

            if (m_InRegularNameChanger != null)
            {
                m_InRegularNameChanger.SetRegular(((AssignableFunction)m_BypassFunction.GenericAssignerFunction).Index, UnregisterAspect(true));
            }

            TriggerFeedChangedEvent();

            if (m_Section.UpdatePathLiveOnRouteChanged && XmlFileDesigner.DisposeGroup(m_DestRegularity))
            {
                XmlFileDesigner.ReplacePage(FindStore.Regularity, m_DestRegularity);
            }
        }

        /// <summary>
        /// Sets the feed point control enabled
        /// </summary>
        public void DeleteConfig(bool controlEnabled)
        {
            // Does nothing when the mode is unchanged. Otherwise it moves the pan registration to
            // the new source and rewrites the gains.
            if (controlEnabled != m_UsingPostFaderPan)
            {
                m_UsingPostFaderPan = controlEnabled;
                ResolveMenu();
                RegisterAssistant();
            }
        }

#endregion

#region Event Handlers

        /// <summary>
        /// Callback for when panner mode has changed
        /// </summary>
        private void PanFollowFunctionChanged(object sender, EventArgs e)
        {
            if (m_PanFollowFunction != null)
            {
                // Follow on means panning from the section's pan, so the own pan section is used
                // only when follow is off.
                DeleteConfig(!m_PanFollowFunction.CurrentBoolValue.BoolValue);
            }
        }

        /// <summary>
        /// Handler fot  to path cut mute
        /// </summary>
        private void MuteOnPathCutFunctionChanged(object sender, EventArgs e)
        {
            RegisterAssistant();
        }

        /// <summary>
        /// Handler for pre fader processing on/off switch functions
        /// </summary>
        private void ProcessingSwitchHandler(object sender, EventArgs e)
        {
            if (UpdateActivity())
            {
                RegisterAssistant();
            }
        }

        /// <summary>
        /// Handles when per bus control enabled changes
        /// </summary>
        private void PerBusControlEnabledFunctionChanged(object sender, EventArgs e)
        {
            // A missing setting counts as enabled. When disabled, the feed point is forced to its
            // initial value and the gain function is passed true. When enabled, the override is
            // cleared and the gain function is passed false.
            PerBusControlEnabled = m_PerBusControlEnabledFunction == null || m_PerBusControlEnabledFunction.CurrentBoolValue.BoolValue;
            //
            // Update everything according to this state changing
            //
            if (m_BusFeedFunction != null)
            {
                var busFeedFunction = m_BusFeedFunction.PublishVector;
                busFeedFunction.SetBusFeedPointOverride(!PerBusControlEnabled ? (BusFeedPoint?)busFeedFunction.InitFeedPoint : null);
            }
            if (m_GainFunction != null)
            {
                m_GainFunction.BuildPartition(!PerBusControlEnabled);
            }
            // Gains and validity are refreshed last, after the override has been applied.
            RegisterAssistant();
            AttachAssembly();
        }

        /// <summary>
        /// Handes when the feed function changes, and the outputs need to be re-panned
        /// </summary>
        public void DetachPane(object sender, EventArgs e)
        {
            // Only a route that is on and has a pre fader mute setting active needs its gain
            // recomputed when the feed moves.
            if (m_BypassFunction.PublishDevice())
            {
                if (DisableToolbar() || // by pre fader mute set
                                        // or set to pre fader with pre fader mute set as well
                    DeletePackage())
                {
                    PublishPlugin(); // update so the mute has effect
                }
            }
        }

        /// <summary>
        /// Update the routing parameters when the follow state changes
        /// </summary>
        public void UpdateOptions()
        {
            // The gain is rewritten only when the path cut mute is active, because no other gain
            // term depends on this event.
            if (AddEditor())
            {
                RegisterAssistant();
            }
        }

        /// <summary>
        /// Event handler for pre fader mute control change for the feed function on/off
        /// </summary>
        public void SaveBitmap()
        {
            // Only a pre fader feed with a pre fader mute setting active and the route on needs
            // new gains.
            if (m_BypassFunction.PublishDevice())
            {
                if (DisableToolbar() || DeletePackage())
                {
                    if (UpdateActivity())
                    {
                        PublishPlugin();
                    }
                }
            }
        }

        /// <summary>
        /// Update the receiving routing sections when the bypass function is changed.
        /// </summary>
        public void HideDrive()
        {
            // Same as RegisterAssistant, so nothing changes while the route is off.
            RegisterAssistant();
        }

#endregion

#region IPannable Implementation

        /// <summary>
        /// Returns the source data metadata
        /// </summary>
        public void GetDestFormats(out Format format, out Format[] formats)
        {
            // Requires m_Path to be set. The format list is always null.
            format = m_Path.SearchDatabase();
            formats = null;
        }
#endregion

        public void AttachDirectory(ComponentHelper source)
        {
            // Nothing is copied while DeleteContext is true. Bypass, gain and pan values are
            // copied only where both objects have them, and the feed point is not copied.
            if(DeleteContext() == false)  // we're not being deleted
            {
                if (m_BypassFunction != null && source.m_BypassFunction != null)
                {
                    m_BypassFunction.CopyUngroupedValueFromFunction(source.m_BypassFunction);
                }

                if (m_GainFunction != null && source.m_GainFunction != null)
                {
                    m_GainFunction.CopyUngroupedValueFromFunction(source.m_GainFunction);
                }

                if (m_PanSection != null && source.m_PanSection != null)
                {
                    m_PanSection.CopyParametersFromPanSection(source.m_PanSection);
                }
            }
        }

        /// <summary>
        /// Copy the owning section's pan settings onto this bus
        /// </summary>
        /// <returns>true if succesful, false otherwise</returns>
        public bool EnableDevice()
        {
            // Copies from the section's pre fader pan section into this bus's own pan section. It
            // returns false and copies nothing when either is missing.
            PanSection owningPanSource = AttachBitmap;
            PanSection busPanSource = m_PanSection;

            if (owningPanSource != null && busPanSource != null)
            {
                busPanSource.CopyParametersFromPanSection(owningPanSource);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Event args for when the route state of a bus feed changes
        /// </summary>
        public class ReferenceSerializer : EventArgs
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public ReferenceSerializer(AssignerRegularity sourceRegularity, int sourceRegular, AssignerRegularity destRegularity, int destRegular, bool routeState)
            {
                SourceRegularity = sourceRegularity;
                SourceRegular = sourceRegular;
                DestRegularity = destRegularity;
                DestRegular = destRegular;
                RouteState = routeState;
            }

            /// <summary>
            /// Set once in the constructor. Private setters keep the values fixed for the lifetime
            /// of the arguments.
            /// </summary>
            public AssignerRegularity SourceRegularity { get; private set; }
            public int SourceRegular { get; private set; }
            public AssignerRegularity DestRegularity { get; private set; }
            public int DestRegular { get; private set; }
            public bool RouteState { get; private set; }
        }
    }
}
