/*
 * Boolean solo master function that links a set of sources to the centre-section items that
 * LoadTextFile returns for its regularities. A hardware update attaches or detaches sources only
 * when the value changes. While the master is locally on, the update also clears the solos that
 * other sources hold on matching items. It updates solo priority registration when a level is set.
 * The other public methods walk the same item and source pairs for attach, replace and publish
 * steps.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// Represents the solo master function.
    /// </summary>
    internal class PluginDictionary : BoolGenericFunction
    {
        #region Private & Protected Static Fields

        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        /// <summary>
        /// Default and off values are both False, so a new function starts off and
        /// NavigateActivator returns it to that state.
        /// </summary>
        private static readonly BoolValueEventArgs offValue = BoolValueEventArgs.False;
        private static readonly string[] defaultLegends = new string[] { "Solo" };
        /// <summary>
        /// Resolved once, when the type is initialised. It is null when HasSoloPriority is off,
        /// which makes UpdateHardware skip priority registration.
        /// </summary>
        private static readonly NetworkType soloPriority = Options.Options.HasSoloPriority ? TempestCentreSection.EarlyAccess.DisposeStream : null;

        #endregion Private & Protected Static Fields

        #region Private Fields

        private readonly TeltanexHelper[] sources;
        /// <summary>
        /// Last value applied in UpdateHardware. It is compared with the current value so that
        /// sources are attached or detached only on a change, and it gates PublishConnection.
        /// </summary>
        private bool soloActive;
        private readonly AssignerRegularity[] regularities;
        private readonly NetworkType.SoloPriorityLevel? soloPriorityLevel;

        #endregion Private Fields

        #region Public events

        /// <summary>
        /// Raised only by AttachStub, after every source has been applied to the items.
        /// </summary>
        public event EventHandler urlInitializedAndreasonCount;

        #endregion Public events

        #region Public Constructors

        /// <summary>
        /// Wraps a single source in a one-element array.
        /// </summary>
        public PluginDictionary(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TeltanexHelper activeNames, string[] colorEnabled = null, AssignerRegularity[] reasonInstance = null, NetworkType.SoloPriorityLevel? keywords = null, bool firstId = false) : this(nameToken, reasonCount, syncObjectLength, activeKeywords, new TeltanexHelper[] { activeNames }, colorEnabled, reasonInstance, keywords, firstId) { }

        public PluginDictionary(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, IEnumerable<TeltanexHelper> activeNames, string[] colorEnabled = null, AssignerRegularity[] reasonInstance = null, NetworkType.SoloPriorityLevel? keywords = null, bool firstId = false) : base(defaultValue, firstId)
        {
            sources = activeNames.ToArray();
            regularities = reasonInstance;
            soloPriorityLevel = keywords;

            // Null legends fall back to a single Solo legend. Storage is clear-only showfile
            // storage and grouping is relative master-slave.
            SetFunctions(new ResourceContext(nameToken, reasonCount, syncObjectLength, activeKeywords, colorEnabled ?? defaultLegends, this), new ClearOnlyShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo), new BoolRelativeMasterSlaveGenericGrouping(this));
        }

        #endregion Public Constructors

        #region Public Properties

        public NetworkType.SoloPriorityLevel? SoloPriorityLevel { get { return soloPriorityLevel; } }

        #endregion Public Properties

        #region Private Methods

        private void OnSoloApplied()
        {
            // Copies the delegate first so that a handler removed between the null check and the
            // call cannot cause a call through null.
            EventHandler handler = urlInitializedAndreasonCount;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public SymbolDesigner BuildMenu(string nameToken, string[] reasonCount)
        {
            ResourceContext smaf = GenericAssignerFunction as ResourceContext;
            // The new SymbolDesigner shares the assigner's regularity, regular and index and wraps
            // the assigner, which is taken to be a ResourceContext.
            return new SymbolDesigner(nameToken, smaf.Regularity, smaf.Regular, smaf.Index, reasonCount, smaf);
        }

        private void ClearOtherSolos()
        {
            // An item qualifies when some source both matches its regularity and regular and
            // passes OrderPartition; the first such source ends the search.
            foreach (OptionsEventArgs item in TempestCentreSection.TheCentreSection.LoadTextFile(regularities))
            {
                bool found = false;

                foreach (TeltanexHelper dpssi in sources)
                {
                    if (dpssi.OrderDeployment(item.Regularity, item.Regular) && item.OrderPartition(dpssi))
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    // IsNotOwnSource is passed as the filter, so the call is limited to sources
                    // that this function does not hold.
                    item.BatchBuildAddin(IsNotOwnSource);
                }
            }
        }

        public void AttachStub()
        {
            foreach (OptionsEventArgs item in TempestCentreSection.TheCentreSection.LoadTextFile(regularities))
            {
                AssignerRegularity r = item.Regularity;
                int reg = item.Regular;
                foreach (TeltanexHelper dpssi in sources)
                {
                    // Only sources that match the item's regularity and regular are applied
                    // through PrintDevice.
                    if (dpssi.OrderDeployment(r, reg))
                    {
                        item.PrintDevice(dpssi);
                    }
                }
            }

            OnSoloApplied();
        }

        public void ReplaceDockingPane()
        {
            foreach (OptionsEventArgs item in TempestCentreSection.TheCentreSection.LoadTextFile(regularities))
            {
                foreach (TeltanexHelper dpssi in sources)
                {
                    // Unlike the other loops, every source is passed to every item without a match
                    // check.
                    item.OrderDomain(dpssi);
                }
            }
        }

        #endregion Private Methods

        #region Protected Overrides

        protected override void UpdateHardware()
        {
            bool log = CurrentBoolValue.BoolValue;

            // Example: with value True and soloActive False, NavigateProcess is called for
            // matching pairs and soloActive becomes True. A second update with True then does
            // nothing here.
            if (log != soloActive)
            {
                foreach (OptionsEventArgs item in TempestCentreSection.TheCentreSection.LoadTextFile(regularities))
                {
                    AssignerRegularity r = item.Regularity;
                    int reg = item.Regular;

                    foreach (TeltanexHelper dpssi in sources)
                    {
                        if (log)
                        {
                            if (dpssi.OrderDeployment(r, reg))
                            {
                                item.NavigateProcess(dpssi);
                            }
                        }
                        else
                        {
                            // Turning off calls ViewMemory for every pair, matched or not.
                            item.ViewMemory(dpssi);
                        }
                    }
                }

                soloActive = log;
            }

            // Priority registration runs on every update, not only on a change, and passes whether
            // the function is locally on without grouping.
            if (soloPriority != null)
            {
                if (SoloPriorityLevel != null)
                {
                    soloPriority.UnregisterProject(this, LocallyOnWithoutGrouping);
                }
            }

            // Clearing other solos also runs on every update while the function is locally on.
            if (LocallyOnWithoutGrouping)
            {
                ClearOtherSolos();
            }
        }

        #endregion Protected Overrides

        #region Public Methods

        public void NavigateActivator()
        {
            SetValue(offValue);
        }

        public void PublishConnection(bool nameToken = false)
        {
            // Does nothing unless the last transition applied in UpdateHardware turned sources on.
            if (soloActive)
            {
                foreach (OptionsEventArgs item in TempestCentreSection.TheCentreSection.LoadTextFile(regularities))
                {
                    foreach (TeltanexHelper dpssi in sources)
                    {
                        item.DisposeClient(dpssi);

                        if (nameToken)
                        {
                            // With nameToken true, each DisposeClient is followed by PublishPlugin
                            // on the same pair.
                            item.PublishPlugin(dpssi);
                        }
                    }
                }
            }
        }

        public void ConnectBuilder(SwitchGenericAssignerFunction.LedValue nameToken)
        {
            ResourceContext smafc = GenericAssignerFunction as ResourceContext;
            // Does nothing when the assigner is not a ResourceContext.
            if (smafc != null)
            {
                smafc.SortStub(nameToken);
            }
        }

        private bool IsNotOwnSource(TeltanexHelper source)
        {
            // Uses the default equality of the source type.
            return !sources.Contains(source);
        }

        #endregion Public Methods

    }
}
