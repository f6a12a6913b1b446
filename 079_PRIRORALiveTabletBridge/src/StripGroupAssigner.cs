/*
 * Keeps the layer and bank metadata for a set of tablet strips, and maps those strips onto console
 * function groups. The metadata the user is browsing (Displayed) is kept apart from the metadata
 * the strips are assigned from (Active). GoToBank, and through it RefreshActive, copies Displayed
 * into Active and signals a background thread. On each signal, that thread copies the 1-based
 * display layer and bank, the function-group postfix and the aux index under m_updateInfoLock. It
 * then asks GroupManager to assign every strip's control group and selection control group, or to
 * assign them no functions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.LiveTabletBridge
{
	public class StripGroupAssigner : PropertyChangedBase
	{
	    /// <summary>
	    /// The metadata currently being browsed. ShowMix_WithQueryLayers replaces it, and
	    /// LayerViewClosed points it back at the active list.
	    /// </summary>
	    public List<LayerData> DisplayedLayerMetaData { get; private set; }
		/// <summary>
		/// The metadata the assign thread reads. It is set to the same list as Displayed in
		/// GoToBank and UpdateMetaData.
		/// </summary>
		public List<LayerData> ActiveLayerMetaData { get; private set; }
	    /// <summary>
	    /// Six fixed slots. Layers beyond the sixth get no name here, and unused slots stay blank.
	    /// </summary>
	    public ObservableCollection<string> LayerNames { get; private set; }

		public static readonly SeverityTraceSource s_trace = new SeverityTraceSource("StripGroupAssigner");

		private readonly string m_controlGroupName;
		private readonly string m_functionGroupName;
		private readonly string m_stripSelectionControlGroupName;
		private readonly string m_stripSelectionFunctionGroupName;

		private readonly AssignerRegularity m_controlGroupRegularity;

		/// <summary>
		/// Appended to "FaderControlFunctions" to form the function group name. It holds the
		/// regularity's name when the data is from a mix, and is empty otherwise.
		/// </summary>
		private string m_functionGroupPostFix;

		private AssignerRegularity m_currentRegularity;
		private int m_indexOfAux;
		private bool m_shouldExit;
		private bool m_dataIsFromMix;
	    
		/// <summary>
		/// Holds a 1-based layer and bank pair. The instance in m_updateInfo backs DisplayLayer and
		/// DisplayBank. The assign thread copies it into its own instance under m_updateInfoLock
		/// before working.
		/// </summary>
		protected class UpdateInfo
		{
            public int m_layerIndex;
            public int m_bankIndex;
            public void Copy(UpdateInfo info)
            {
                m_layerIndex = info.m_layerIndex;
                m_bankIndex = info.m_bankIndex;
            }
        }

        private readonly UpdateInfo m_updateInfo;

        /// <summary>
        /// Each Set wakes the assign thread for one pass. Several Sets made before the thread runs
        /// result in a single pass that uses the latest values.
        /// </summary>
        protected readonly AutoResetEvent m_doAssignBankResetEvent = new AutoResetEvent(false);
		protected readonly object m_updateInfoLock = new object();

		#region Groups

		/// <summary>
		/// Group ID for the Stip controls.
		/// The first index is the index within the group, starting at 0
		/// </summary>
		private const int ControlGroupIndex = 0;

		/// <summary>
		/// Group ID for the Function.
		/// The first index is the index within the group, starting at 0
		/// </summary>
		protected const int FunctionGroupIndex = 0;

        #endregion

        /// <summary>
        /// Number of strips. The assign thread handles control regulars 1 through this value.
        /// </summary>
        private readonly int m_maxControlRegular;

		#region Properties

	    private int m_activeLayer;
	    public int ActiveLayer
	    {
	        get => m_activeLayer;
	        private set
	        {
	            m_activeLayer = value;
	            OnPropertyChanged("ActiveLayer");
	        }
	    }
        private int m_activeBank;
        public int ActiveBank
        {
            get => m_activeBank;
            private set
            {
                m_activeBank = value;
                OnPropertyChanged("ActiveBank");
            }
        }

        private string m_displayLayerAsString;
        /// <summary>
        /// Stored in m_updateInfo so that the assign thread sees it. Setting it also refreshes the
        /// text, so 3 becomes "Layer 3".
        /// </summary>
        public int DisplayLayer
	    {
	        get => m_updateInfo.m_layerIndex;
	        private set
	        {
	            m_updateInfo.m_layerIndex = value;
	            DisplayLayerAsString = "Layer " + m_updateInfo.m_layerIndex;
                OnPropertyChanged("DisplayLayer");
	        }
	    }
		public string DisplayLayerAsString
	    {
	        get => m_displayLayerAsString;
	        private set
	        {
	            m_displayLayerAsString = value;
	            OnPropertyChanged("DisplayLayerAsString");
	        }
	    }
        public int DisplayBank
        {
            get => m_updateInfo.m_bankIndex;
            private set
            {
                m_updateInfo.m_bankIndex = value;
                OnPropertyChanged("DisplayBank");
            }
        }

        private int m_numLayers;
        /// <summary>
        /// Notifies only when the count actually changes.
        /// </summary>
        public int NumLayers
	    {
	        get => m_numLayers;
	        private set
	        {
	            if (Equals(value, m_numLayers)) return;
	            m_numLayers = value;
	            OnPropertyChanged("NumLayers");
	        }
	    }

		public delegate void BankChangeDelegate(int bankStartIndex);

		#endregion

		/// <summary>
		/// The control and selection group names take the prefix, but the function group name is
		/// fixed. The thread starts at once and blocks until the event is first set.
		/// </summary>
		public StripGroupAssigner(string prefix, AssignerRegularity controlGroupRegularity, int numStrips)
		{
			m_updateInfo = new UpdateInfo();
            LayerNames = new ObservableCollection<string>(new string[] {"", "", "", "", "", ""});
            m_shouldExit = false;

		    m_controlGroupName = prefix + "StripControls";
			m_controlGroupRegularity = controlGroupRegularity;
			m_functionGroupName = "FaderControlFunctions";
			m_stripSelectionControlGroupName = prefix + "StripSelectionControls";
			m_stripSelectionFunctionGroupName = prefix + "StripSelectionFunctions";


			var assignThread = new Thread(DoAssignBankThread)
			{
				IsBackground = true,
				Name = String.Format("TileBankGroupAssigner {0} Assign Bank Thread", m_controlGroupName)
			};
			ThreadManager.Add(assignThread);
			assignThread.Start();

		    m_maxControlRegular = numStrips;
		}

		/// <summary>
		/// After each wake, the thread walks strips 1..m_maxControlRegular and reads each strip's
		/// function regular and regularity from the active metadata using 1-based indexes. For
		/// example, layer 2, bank 3 and strip 4 read ActiveLayerMetaData[1].Banks[2].Regulars[3].
		/// </summary>
		private void DoAssignBankThread()
		{
			ThreadManager.Add();
			var info = new UpdateInfo();
			while (m_doAssignBankResetEvent.WaitOne() && !m_shouldExit)
			{
				if (m_shouldExit)
				{
					return;
				}

				try
				{
					// Clears any signal that arrived since waking. The copy below is taken
					// afterwards, so it already includes the changes behind that signal.
					m_doAssignBankResetEvent.Reset();
					string postFix;
					int indexOfAux;
					lock (m_updateInfoLock)
					{
						info.Copy(m_updateInfo);
						postFix = m_functionGroupPostFix;
						indexOfAux = m_indexOfAux;
					}

					s_trace.TraceEvent(TraceEventType.Verbose, 0,
						"Updating assignments for sliders - reg {0}, index {1}, isMix {2}", m_currentRegularity, m_indexOfAux, m_dataIsFromMix);

					for (int i = 1; i <= m_maxControlRegular; i++)
					{
						var controlGroupId = new ControlGroupId(
							m_controlGroupName,
							m_controlGroupRegularity,
							i,
							ControlGroupIndex);

						FunctionGroupId functionGroupId;
						FunctionGroupId selectionFunctionGroupId;
						int regular = ActiveLayerMetaData[info.m_layerIndex-1].Banks[info.m_bankIndex - 1].Regulars[i - 1].Regular;

						AssignerRegularity functionRegularity =
							ActiveLayerMetaData[info.m_layerIndex - 1].Banks[info.m_bankIndex - 1].Regulars[i - 1].Regularity;

						// A NotSet regularity means the strip has no function. Both ids stay null,
						// and the strip's control and selection groups are each given
						// AssignNoFunctions.
						if (functionRegularity != AssignerRegularity.NotSet)
						{
							// The function group uses the aux index as its within-group index,
							// while the selection function group always uses FunctionGroupIndex.
							functionGroupId = new FunctionGroupId(
							m_functionGroupName + postFix,
							functionRegularity,
							regular,
							indexOfAux);

							selectionFunctionGroupId = new FunctionGroupId(
							m_stripSelectionFunctionGroupName,
							functionRegularity,
							regular,
							FunctionGroupIndex);
						}
						else
						{
							functionGroupId = null;
							selectionFunctionGroupId = null;
						}

						if (functionGroupId != null)
						{
							Singleton<GroupManager>.Instance.Assign(controlGroupId, functionGroupId);
						}
						else
						{
							Singleton<GroupManager>.Instance.AssignNoFunctions(controlGroupId);
						}

						var strip_selection_groupID = new ControlGroupId(
							m_stripSelectionControlGroupName,
							m_controlGroupRegularity,
							i,
							ControlGroupIndex);

						if (selectionFunctionGroupId != null)
						{
							Singleton<GroupManager>.Instance.Assign(strip_selection_groupID, selectionFunctionGroupId);
						}
						else
						{
							Singleton<GroupManager>.Instance.AssignNoFunctions(strip_selection_groupID);
						}
					}
				}
				catch (Exception e)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, e.Message);
				}
			}
		}

		/// <summary>
		/// Reports the current mix regularity and aux index, or NotSet with 0 when the current data
		/// is not from a mix.
		/// </summary>
		public RegularAndRegularity GetSelectedMixRegularityRegular()
		{
			if (!m_dataIsFromMix)
			{
				return new RegularAndRegularity(AssignerRegularity.NotSet, 0);
			}

			return new RegularAndRegularity(m_currentRegularity, m_indexOfAux);
		}

		/// <summary>
		/// Passes the current regularity and aux index back in. When bIsInMixView also matches the
		/// stored state, this takes the refresh path in ShowMix_WithQueryLayers.
		/// </summary>
		public void LoadMetaData(List<LayerData> metadata, bool bIsInMixView)
		{
			ShowMix_WithQueryLayers(metadata, m_currentRegularity, m_indexOfAux, bIsInMixView);
		}

        /// <summary>
        /// Applies only when the regularity and aux index match the current mix data; otherwise the
        /// call is ignored. On a match, the new metadata becomes both displayed and active, and the
        /// assign thread is signalled.
        /// </summary>
        public void UpdateMetaData(List<LayerData> metadata, AssignerRegularity functionRegularity, int indexOfAux, bool useRegularityPrefix)
		{
            if (m_indexOfAux == indexOfAux && m_currentRegularity == functionRegularity &&  m_dataIsFromMix)
			{
				ShowMix_WithQueryLayers(metadata, functionRegularity, indexOfAux, useRegularityPrefix);
                ActiveLayerMetaData = DisplayedLayerMetaData;
                m_doAssignBankResetEvent.Set();
            }
		}

        /// <summary>
        /// Reuses the already displayed metadata rather than taking new data. It refreshes the
        /// layer names and count, and signals the thread only when the regularity, aux index or mix
        /// flag differ from the stored ones. When the data is not from a mix, the aux index is
        /// stored as 0.
        /// </summary>
        public void ShowMix_WithUserLayers(AssignerRegularity functionRegularity, int indexOfAux, bool useRegularityPrefix)
        {
            if (DisplayedLayerMetaData != null)
            {
                NumLayers = DisplayedLayerMetaData.Count;
                for (int i = 0; i < LayerNames.Count; i++)
                {
                    LayerNames[i] = "";
                }
                for (int i = 0; i < DisplayedLayerMetaData.Count && i < LayerNames.Count; i++)
                {
                    LayerNames[i] = DisplayedLayerMetaData[i].LayerName;
                }

                if (m_indexOfAux != indexOfAux || m_currentRegularity != functionRegularity || useRegularityPrefix != m_dataIsFromMix)
                {
                    lock (m_updateInfoLock)
                    {
                        m_indexOfAux = useRegularityPrefix ? indexOfAux : 0;
                        m_currentRegularity = functionRegularity;
                        m_dataIsFromMix = useRegularityPrefix;
                        m_functionGroupPostFix = useRegularityPrefix ? m_currentRegularity.ToString() : "";
                    }

                    m_doAssignBankResetEvent.Set();
                }
            }
        }

        /// <summary>
        /// Replaces the displayed metadata; null stops here. If the mix settings change, they are
        /// stored under the lock but nothing is signalled. Otherwise, the display position is
        /// clamped and RefreshActive makes this metadata active and signals the thread.
        /// </summary>
        public void ShowMix_WithQueryLayers(List<LayerData> metadata, AssignerRegularity functionRegularity, int indexOfAux, bool useRegularityPrefix)
        {
            DisplayedLayerMetaData = metadata;
            if (DisplayedLayerMetaData != null)
            {
                for (int i = 0; i < LayerNames.Count; i++)
                {
                    LayerNames[i] = "";
                }
                for (int i = 0; i < DisplayedLayerMetaData.Count && i < LayerNames.Count; i++)
                {
                    LayerNames[i] = DisplayedLayerMetaData[i].LayerName;
                }
                NumLayers = DisplayedLayerMetaData.Count;

                if (m_indexOfAux != indexOfAux || m_currentRegularity != functionRegularity || useRegularityPrefix != m_dataIsFromMix)
                {
                    lock (m_updateInfoLock)
                    {
                        m_indexOfAux = useRegularityPrefix ? indexOfAux : 0;
                        m_currentRegularity = functionRegularity;
                        m_dataIsFromMix = useRegularityPrefix;
                        m_functionGroupPostFix = useRegularityPrefix ? m_currentRegularity.ToString() : "";
                    }
                }
                else
                {
                    m_dataIsFromMix = useRegularityPrefix;
                    // A display layer beyond the new layer count resets both layer and bank to 1.
                    if (DisplayLayer > metadata.Count)
                    {
                        DisplayLayer = 1;
                        DisplayBank = 1;
                    }

                    // Steps down past empty banks, but never below bank 1. For example, if bank 4
                    // is shown, banks 4 and 3 have no set regulars and bank 2 has one, bank 2 is
                    // shown. BankHasContent takes 0-based indexes, hence the minus one.
                    while (DisplayBank > 1 && !BankHasContent(DisplayLayer - 1, DisplayBank - 1))
                    {
                        DisplayBank--;
                    }

                    RefreshActive();
                }
            }
        }

        /// <summary>
        /// Only the metadata is switched back; DisplayLayer and DisplayBank keep whatever was
        /// browsed.
        /// </summary>
        public void LayerViewClosed()
        {
            DisplayedLayerMetaData = ActiveLayerMetaData;
        }

		/// <summary>
		/// Wraps around: with 3 layers, layer 3 goes to 1. Only the displayed layer moves; the bank
		/// stays the same and nothing is assigned.
		/// </summary>
		public void GoToNextLayer()
		{
			if (DisplayedLayerMetaData != null)
			{
			    DisplayLayer++;
                if (DisplayLayer > DisplayedLayerMetaData.Count)
				{
					DisplayLayer = 1;
				}
			}
		}

		/// <summary>
		/// Wraps from 1 to the last layer. With an empty list, it ends at 0.
		/// </summary>
		public void GoToPrevLayer()
		{
			if (DisplayedLayerMetaData != null)
			{
			    DisplayLayer--;
                if (DisplayLayer <= 0)
				{
					DisplayLayer = DisplayedLayerMetaData.Count;
				}
			}
		}

		/// <summary>
		/// The arguments are 0-based and are stored 1-based. A negative index still makes the
		/// displayed metadata active, but moves nothing and signals nothing. ActiveLayer and
		/// ActiveBank are updated after the thread is signalled.
		/// </summary>
		public void GoToBank(int layerIndex, int bankIndex)
		{
			if (DisplayedLayerMetaData != null)
			{
				ActiveLayerMetaData = DisplayedLayerMetaData;

				if (layerIndex >= 0 && bankIndex >= 0)
				{
                    DisplayLayer = layerIndex + 1;
                    DisplayBank = bankIndex + 1;

                    m_doAssignBankResetEvent.Set();

				    ActiveLayer = DisplayLayer;
                    ActiveBank = DisplayBank;
                }
			}
		}

        public void RefreshActive()
        {
            GoToBank(DisplayLayer - 1, DisplayBank - 1);
        }

		/// <summary>
		/// Bank regulars run across layers, five banks per layer. For example, regular 7 gives
		/// index 6, which is layer 1 and bank 1 (0-based), so the second layer's second bank.
		/// </summary>
		public bool BankHasContentByRegular(int bankRegular)
		{
			var bankIndex = bankRegular - 1;
			int layerIndex = bankIndex / 5;
			int bankSubIndex = bankIndex % 5;

			return BankHasContent(layerIndex, bankSubIndex);
		}

		/// <summary>
		/// Returns false for null metadata, a layer past the end, a bank of 5 or more, or a bank
		/// with no regulars. Otherwise it returns true as soon as any regular differs from NotSet.
		/// </summary>
		private bool BankHasContent(int currentLayer, int bankSubIndex)
		{
		    if (DisplayedLayerMetaData != null && currentLayer < DisplayedLayerMetaData.Count && bankSubIndex < 5 &&
		        DisplayedLayerMetaData[currentLayer].Banks[bankSubIndex].Regulars.Count > 0)
		    {
				foreach (var regular in DisplayedLayerMetaData[currentLayer].Banks[bankSubIndex].Regulars)
				{
					if (!regular.Equals(RegularAndRegularity.NotSet))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// A reference comparison: true only when both properties hold the same list object.
		/// </summary>
		public bool IsDisplayingActiveLayer()
		{
			return ActiveLayerMetaData == DisplayedLayerMetaData;
		}
	}

}
