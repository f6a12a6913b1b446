/*
 * Turns a fader's gain and mute state into a true or false event for this rule. DeleteSolution
 * checks with PathNumMapViewer that the configured regularity and control number still exist,
 * resetting them to Undefined and 0 if not. It then registers two private EventAssignerControls
 * with the Assigner, one for gain and one for mute. Their DisplayChanged handlers record the
 * latest gain level and mute state, and PrintVector combines these into OrderLine. OpenActivator
 * unhooks and destroys every assigner before each rewiring. A MapChanged subscription, held from
 * the constructor until FindMenu, rewires the rule when its area disappears from the map.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace EventManagement
{
    /// <summary>
    ///     See EventSourceHost
    ///     Supports an event that is triggered by the arrival of a fader ramp start event.
    /// </summary>
    internal class ConnectionSerializerRegistryTree : CommandFactoryRegistryTree
    {
        #region Private fields.

        /// <summary>
        /// Control name given to the gain assigner's ControlId.
        /// </summary>
        private const string categoryAvailable = "FaderStartEventSourceHost_Gain";
        /// <summary>
        /// Control name given to the mute assigner's ControlId.
        /// </summary>
        private const string timerPosition = "FaderStartEventSourceHost_Mute";

        /// <summary>
        /// Together with queryCache this is the fader location that the assigners are bound to.
        /// Undefined means no assigners are created.
        /// </summary>
        protected AssignerRegularity keywordsCount;
        protected int queryCache;
        /// <summary>
        /// Fader index that chooses the FunctionId name suffix. 0 means no suffix.
        /// </summary>
        protected int variableAvailable = 0;
        /// <summary>
        /// When true, a muted state does not block firing.
        /// </summary>
        protected bool queryCollection;

        /// <summary>
        /// OnStop inverts the computed result in PrintVector.
        /// </summary>
        protected FaderStartAction userDataInitialized;

        /// <summary>
        /// Gain assigners currently registered. OpenActivator empties the list, so after a
        /// DeleteSolution it holds at most one.
        /// </summary>
        protected List<EventAssignerControl> childCategory = new List<EventAssignerControl>();
        protected List<EventAssignerControl> urlInitialized = new List<EventAssignerControl>();
        /// <summary>
        /// Latest mute state reported by the mute assigner.
        /// </summary>
        private bool managerSet = false;
        /// <summary>
        /// Latest gain level. The value starts far below the -85 threshold, so the rule reads as
        /// not firing until a real level arrives.
        /// </summary>
        private double previousId = -10000.0;

        #endregion

        #region Class lifetime

        public ConnectionSerializerRegistryTree(int eventSource, int mnemonic, FaderStartAction parentVersion)
            : base(eventSource, mnemonic)
        {
            userDataInitialized = parentVersion;

            // Subscribed here and removed in FindMenu, so the viewer holds this rule only between
            // construction and disposal.
            PathNumMapViewer.TheViewer.MapChanged += RebuildToolbar;
        }

        #endregion

        public AssignerRegularity InsertMenuItem
        {
            get
            {
                return keywordsCount;
            }
        }

        public int DetachBitmap
        {
            get
            {
                return queryCache;
            }
        }

        public override void FindMenu()
        {
            base.FindMenu();

            PathNumMapViewer.TheViewer.MapChanged -= RebuildToolbar;
        }

        #region Private methods

        private bool ToggleConfig()
        {
            // True only when the viewer still knows the current regularity and control number.
            return PathNumMapViewer.TheViewer.GetRegular(keywordsCount, queryCache).HasValue;
        }
        
        private void RebuildToolbar(object sender, AssignerRegularityEventArgs e)
        {
            // Check that our Registry areas are still being monitored, otherwise rebind
            // Issue arises from deletion and plug back in of areas
            if (e.Regularity == keywordsCount && !ToggleConfig())
            {
                // Because the location is now missing, DeleteSolution resets it to Undefined and
                // creates no assigners.
                DeleteSolution();   
                // Then passes this rule's urlList and cancelInitialized to the EventManager so it
                // can act on the lost binding.
                Singleton<EventManager>.Instance.AttachTextFileAndTestStream(urlList, cancelInitialized);
            }
        }

        #endregion

        public override void DeleteSolution()
        {
            // Old assigners are unhooked and destroyed first, so handlers from an earlier binding
            // stop updating this rule's level and mute state.
            OpenActivator();

            base.DeleteSolution();

            // If the old is not found then revert back to undefined
            if (!ToggleConfig())
            {
                keywordsCount = AssignerRegularity.Undefined;
                queryCache = 0;
            }

            // Assigners are made only for a defined regularity whose control number is at least
            // that regularity's minimum. Anything else leaves the rule with no inputs.
            if (keywordsCount != AssignerRegularity.Undefined && queryCache >= AssignerRegularityHelper.Min(keywordsCount))
            {
                // The suffix is the fader index plus one, with none for index 0. For example,
                // index 0 gives "FaderGain", index 1 gives "FaderGain2", and index 2 gives
                // "FaderGain3".
                var gainFunctionId = new FunctionId("FaderGain" + (variableAvailable == 0 ? "" : (variableAvailable + 1).ToString()), keywordsCount, queryCache, 0);
                var gainControlId = new ControlId(categoryAvailable, AssignerRegularity.Fader, urlList, cancelInitialized);

                var gainAssigner = new EventAssignerControl(gainControlId);
                // The handler is attached before AssignById, so any display value the assigner
                // reports after the assignment reaches GenerateReference.
                gainAssigner.DisplayChanged += GenerateReference;
                Assigner.TheAssigner.AssignById(gainAssigner, gainFunctionId, AssignerFunctionLocation.Private);
                childCategory.Add(gainAssigner);

                // Uses the same suffix rule as the gain function, so the mute and gain names
                // always pair, such as "FaderMute2" with "FaderGain2".
                var muteFunctionId = new FunctionId("FaderMute" + (variableAvailable == 0 ? "" : (variableAvailable + 1).ToString()), keywordsCount, queryCache, 0);
                var muteControlId = new ControlId(timerPosition, AssignerRegularity.Fader, urlList, cancelInitialized);

                var muteAssigner = new EventAssignerControl(muteControlId);
                // Mute changes go to ClearNetwork, which updates managerSet.
                muteAssigner.DisplayChanged += ClearNetwork;
                Assigner.TheAssigner.AssignById(muteAssigner, muteFunctionId, AssignerFunctionLocation.Private);
                urlInitialized.Add(muteAssigner);
            }
        }

        public override void OpenActivator()
        {
            // Each handler is removed before PrepareForDestroy so a destroyed assigner cannot call
            // back into this rule.
            foreach (var assigner in childCategory)
            {
                assigner.DisplayChanged -= GenerateReference;
                assigner.PrepareForDestroy();
            }
            // The lists are cleared so the next DeleteSolution starts from empty and does not
            // destroy the same assigner twice.
            childCategory.Clear();

            foreach (var assigner in urlInitialized)
            {
                assigner.DisplayChanged -= ClearNetwork;
                assigner.PrepareForDestroy();
            }
            urlInitialized.Clear();

            base.OpenActivator();
        }

        private void PrintVector()
        {
            bool fire = false;

            // Firing needs the mute to be ignored or not active, and the gain at or above -85. For
            // example, at -90 nothing fires; at -80 while muted with IgnoreMute false nothing
            // fires; at -80 unmuted it fires.
            if (queryCollection || !managerSet)
            {
                if (previousId >= -85.0)
                    fire = true;
            }

            // Allows to invert the trigger
            if (userDataInitialized == FaderStartAction.OnStop)
                fire = !fire;

            // The result is set on every gain or mute change, even when it equals the previous
            // value.
            OrderLine = fire ? BoolValueEventArgs.True : BoolValueEventArgs.False;
        }

        private void GenerateReference(object sender, ValueEventArgs e)
        {
            var value = e as DisplayRealValueEventArgs;
            // Arguments of any other type keep the previous level, but the result is still
            // recomputed.
            if (value != null)
                previousId = value.EffectiveValue;

            PrintVector();
        }

        private void ClearNetwork(object sender, ValueEventArgs e)
        {
            // Only a switch value of On or Toggle, or an LED value of On, counts as muted.
            var value = e as SwitchValueEventArgs;
            var led = e as LedValueEventArgs;
            bool managed = false;
            if (value != null)
            {
                if (value.SwitchValue == SwitchEventType.On || value.SwitchValue == SwitchEventType.Toggle)
                    managed = true;
            }
            else if (led != null && led.LedStatus == LedStatus.On)
            {
                managed = true;
            }

            // Any other argument, including a switch Off or an unrelated type, clears the muted
            // state.
            managerSet = managed;

            PrintVector();
        }

        /// <summary>
        ///     Recreates this rule with a new chanel and Id.
        /// </summary>
        /// <param name="regularity">new chanel.</param>
        /// <param name="regular">new Id.</param>
        public void RebuildConfig(AssignerRegularity regularity, int regular)
        {
            // only rewire if a change occurs
            if (keywordsCount != regularity || queryCache != regular)
            {
                // change our store
                queryCache = regular;
                // Both fields are stored before DeleteSolution because it reads them to build the
                // ControlId and FunctionIds. If the new location is not in the map, DeleteSolution
                // then resets them to Undefined and 0.
                keywordsCount = regularity;

                // rewire with the change.
                DeleteSolution();
            }
        }

        /// <see cref="ProcessStreamRegistryTree.DetachAction" />
        public override void DetachAction(ProcessStreamRegistryTree.MenuItemAttributeRegistryTree eventSource, SymbolRegistryTree mnemonic)
        {
            var eventSourceParameters = eventSource as ConnectionSerializerRegistryTree.ConditionFactoryRegistryTree;
            if (eventSourceParameters != null)
            {
                // The fader index and the mute flag are stored before RebuildConfig. A change only
                // to the mute flag does not rewire; a change only to the fader index rewires here.
                bool faderOnlyChanged = variableAvailable != eventSourceParameters.ReplaceResource && keywordsCount == eventSourceParameters.FreeConfig && queryCache == eventSourceParameters.JoinComponent;
                variableAvailable = eventSourceParameters.ReplaceResource;
                // The mute-ignore flag needs no rewiring because PrintVector reads it on the next
                // gain or mute change.
                queryCollection = eventSourceParameters.SortTextFile;
                RebuildConfig(eventSourceParameters.FreeConfig, eventSourceParameters.JoinComponent);
                if (faderOnlyChanged)
                    DeleteSolution();
            }
        }

        /// <see cref="ProcessStreamRegistryTree.RegisterSymbol(PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs)" />
        public override void RegisterSymbol(EventModuleSettingsValueEventArgs MixEventParameters)
        {
            var eventSourceParameters = MixEventParameters as FaderStartEventSourceSettingsValueEventArgs;
            if (eventSourceParameters != null)
            {
                // Uses the same comparison as DetachAction, computed before the fader index is
                // overwritten.
                bool faderOnlyChanged = variableAvailable != eventSourceParameters.FaderIndex && keywordsCount == eventSourceParameters.Regularity && queryCache == eventSourceParameters.Regular;
                variableAvailable = eventSourceParameters.FaderIndex;
                queryCollection = eventSourceParameters.IgnoreMute;
                RebuildConfig(eventSourceParameters.Regularity, eventSourceParameters.Regular);
                if (faderOnlyChanged)
                    DeleteSolution();
            }
        }

        /// <see cref="ProcessStreamRegistryTree.UpdateStream()" />
        public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream()
        {
            // Builds the stored snapshot from the current regularity, control number, fader index
            // and mute-ignore flag.
            return new ConnectionSerializerRegistryTree.ConditionFactoryRegistryTree(urlList, cancelInitialized, keywordsCount, queryCache, variableAvailable, queryCollection);
        }

        public override EventModuleSettingsValueEventArgs SelectAction()
        {
            var eventSourceParametersValueEventArgs = new FaderStartEventSourceSettingsValueEventArgs(urlList,
                                                                                 cancelInitialized,
                                                                                 keywordsCount,
                                                                                 queryCache,
                                                                                 variableAvailable,
                                                                                 queryCollection);

            return eventSourceParametersValueEventArgs;
        }

        #region Nested classes

        /// <summary>
        ///     The Memento for FaderStartEventSource.
        /// </summary>
        //  N.B. Don' change the ProtoMember or Class names of this class since this will cause changes to PersistentStore attribute data.
        [ProtoContract]
        public class ConditionFactoryRegistryTree : CommandFactoryRegistryTree.DatabaseAttributeRegistryTree
        {
            #region Instance lifetime

            /// <summary>
            ///     Used by deserialiser, public for unit testing only.
            /// </summary>
            public ConditionFactoryRegistryTree()
            {
            }

            /// <see cref="ProcessStreamRegistryTree.MenuItemAttributeRegistryTree.#ctor(System.Int32,System.Int32)" />
            public ConditionFactoryRegistryTree(int eventSource, int mnemonic,
                                          AssignerRegularity parentVersion, int childUrl,
                                          int userDataID, bool categoryID)
                : base(eventSource, mnemonic)
            {
                // The four values map to ProtoMembers 1 to 4, in the order that DetachAction reads
                // them back.
                colorList = parentVersion;
                nextFont = childUrl;
                variableAvailable = userDataID;
                queryCollection = categoryID;
            }

            #endregion

            #region Instance state.

            /// <summary>
            ///     The Chanel (Local,Act0,Act1).
            /// </summary>
            [ProtoMember(1)]
            private readonly AssignerRegularity colorList;

            /// <summary>
            ///     The Control ID.
            /// </summary>
            [ProtoMember(2)]
            private readonly int nextFont;

            /// <summary>
            ///     The ID of the selected fader control
            /// </summary>
            [ProtoMember(3)]
            private readonly int variableAvailable;

            /// <summary>
            ///     Allows ramp events to occur while area is muted or away
            /// </summary>
            [ProtoMember(4)]
            private readonly bool queryCollection;

            #endregion

            public AssignerRegularity FreeConfig
            {
                get
                {
                    return colorList;
                }
            }

            public int JoinComponent
            {
                get
                {
                    return nextFont;
                }
            }

            public int ReplaceResource
            {
                get
                {
                    return variableAvailable;
                }
            }

            public bool SortTextFile
            {
                get
                {
                    return queryCollection;
                }
            }
        }

        #endregion
    }
}
