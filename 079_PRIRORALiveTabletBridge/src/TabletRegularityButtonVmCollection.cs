/*
 * Manages the path selection buttons for one target regularity. The constructor builds one button
 * per regular, up to that regularity's maximum. ActivePathRegulars holds the subset currently
 * visible, ordered by display number. Load fetches the formatted layer and subscribes to its
 * change event. Each change then grows or shrinks the visible subset to match the path number map.
 * If a selected button is removed, the default-selection callback is invoked with NotSet and 0.
 * Channel-priority and selection changes are passed to every visible button, and MakeSelection
 * presses one button's BusSelect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.LiveTabletBridge.MVVM;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge
{
    public class TabletRegularityButtonVmCollection : ContainerViewModel
    {
        public delegate void MakeDefaultSelectionDelegate(AssignerRegularity regularity, int regular);

        private readonly MakeDefaultSelectionDelegate m_onMakeDefaultSelection;

        /// <summary>
        /// Indexed by regular minus one, so regular 5 is at index 4; UpdatePaths relies on this for
        /// lookups.
        /// </summary>
        private readonly List<TabletRegularityButtonViewModel> m_allPathRegulars;

        public ObservableCollection<TabletRegularityButtonViewModel> ActivePathRegulars { get; private set; }

        private IAssignerLayer m_regularityLayer;

        public AssignerRegularity TargetContent { get; private set; }

        private int m_numActiveRegulars;
        public int NumActiveRegulars
        {
            get => m_numActiveRegulars;
            private set
            {
                if (Equals(value, m_numActiveRegulars)) return;
                m_numActiveRegulars = value;
                OnPropertyChanged("NumActiveRegulars");
            }
        }

        
        public TabletRegularityButtonVmCollection(string instPrefix, int numStrips,
            AssignerRegularity targetContent,
            ScreenQueryionControl.LayerMetadataChangeDelegate onNewAssignment,
            ScreenQueryionControl.ScreenQueryedDelegate onNewScreenQueryed,
            MakeDefaultSelectionDelegate onMakeDefaultSelection)
        {
            TargetContent = targetContent;
            m_allPathRegulars = new List<TabletRegularityButtonViewModel>();
            ActivePathRegulars = new ObservableCollection<TabletRegularityButtonViewModel>();

            m_onMakeDefaultSelection = onMakeDefaultSelection;

            NumActiveRegulars = 0;
            // Each button is created with regular i+1 and added as a child of this container.
            for (int i = 0; i < AssignerRegularityHelper.Max(targetContent); i++)
            {
                m_allPathRegulars.Add(new TabletRegularityButtonViewModel(instPrefix, new RegularAndRegularity(targetContent, i+1), numStrips, onNewAssignment, onNewScreenQueryed));
                this.AddChildren(m_allPathRegulars.Last());
            }
        }

        /// <summary>
        /// UpdatePaths needs m_regularityLayer, so the visible list stays empty until Load has run.
        /// </summary>
        public override void Load()
        {
            base.Load();
            m_regularityLayer = Singleton<LayerManager>.Instance.GetFormattedLayer(TargetContent);
            m_regularityLayer.OnLayerChanged += RegularityLayerOnLayerChanged;
            UpdatePaths();
        }

        private void RegularityLayerOnLayerChanged(int index1, int index2)
        {
            UpdatePaths();
        }

        /// <summary>
        /// Each call changes the list in only one direction. It adds missing visible regulars when
        /// fewer are shown than the layer has, and removes regulars no longer visible when more are
        /// shown. When the counts are equal, nothing changes, even if the members differ.
        /// </summary>
        private void UpdatePaths()
        {
            bool defaultUpdated = false;
            int currentShowing = ActivePathRegulars.Count;
            if (currentShowing < m_regularityLayer.GetNumberOfRegulars())
            {
                // Each missing regular goes before the first visible button with a greater display
                // number, or at the end. For example, with display numbers 1, 3 and 5 shown, a
                // missing 4 goes before 5. If either display number is null, the comparison is
                // false, so such entries are appended.
                IReadOnlyList<int> idealShowing = PathNumMapViewer.TheViewer.GetVisibleRegulars(TargetContent);
                foreach (var idealShow in idealShowing)
                {
                    bool found = false;
                    foreach (var regularButton in ActivePathRegulars)
                    {
                        if (regularButton.RegularityRegular.Regular == idealShow)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        //has to be added
                        int? displayNum = PathNumMapViewer.TheViewer.GetDisplayNumber(TargetContent, idealShow);
                        bool addedToList = false;
                        for (int i = 0; i < ActivePathRegulars.Count; i++)
                        {
                            var checkedItem = PathNumMapViewer.TheViewer.GetDisplayNumber(TargetContent,
                                ActivePathRegulars[i].RegularityRegular.Regular);
                            if (checkedItem > displayNum)
                            {
                                ActivePathRegulars.Insert(i, m_allPathRegulars[idealShow - 1]);
                                addedToList = true;
                                break;
                            }
                        }

                        if (!addedToList)
                        {
                            ActivePathRegulars.Add(m_allPathRegulars[idealShow - 1]);
                        }
                    }
                }
            }
            else if (currentShowing > m_regularityLayer.GetNumberOfRegulars())
            {
                IReadOnlyList<int> idealShowing = PathNumMapViewer.TheViewer.GetVisibleRegulars(TargetContent);
                int index = 0;
                // The index advances only when an entry is kept, because RemoveAt shifts the later
                // entries down into the current slot.
                while (index < ActivePathRegulars.Count)
                {
                    // The flag is true when the entry is still in the visible list; such entries
                    // are kept.
                    bool removed = false;
                    foreach (var idealShow in idealShowing)
                    {
                        if (idealShow == ActivePathRegulars[index].RegularityRegular.Regular)
                        {
                            removed = true;
                            break;
                        }
                    }

                    if (!removed)
                    {
                        // A removed button is deselected first. defaultUpdated records whether any
                        // removed button had been selected.
                        defaultUpdated |= ActivePathRegulars[index].BusSelect.Selected;
                        ActivePathRegulars[index].BusSelect.Selected = false;
                        ActivePathRegulars.RemoveAt(index);
                    }
                    else
                    {
                        index++;
                    }
                }
            }

            if (defaultUpdated)
            {
                // Invoked at most once per update, after all removals.
                m_onMakeDefaultSelection.Invoke(AssignerRegularity.NotSet, 0);
            }

            NumActiveRegulars = ActivePathRegulars.Count;
        }

        public void OnChannelPriorityChanged(bool channelsFirst)
        {
            foreach (var pathRegular in ActivePathRegulars)
            {
                pathRegular.OnChannelPriorityChanged(channelsFirst);
            }
        }


        public void SelectionChanged(AssignerRegularity regularity, int regular)
        {
            foreach (var pathRegular in ActivePathRegulars)
            {
                pathRegular.OnChangeOfSelection(regularity, regular);
            }
        }

        /// <summary>
        /// In admin mode, the first visible button is pressed whatever the regular. Otherwise, a
        /// negative regular is rejected and the first visible button with that regular is pressed.
        /// The method returns false when no button was pressed.
        /// </summary>
        public bool MakeSelection(int regular, bool bAdmin = false)
        {
            if (bAdmin)
            {
                if (ActivePathRegulars.Count > 0)
                {
                    ActivePathRegulars[0].BusSelect.SendPressRelease();
                    return true;
                }
            }
            else
            {
                if (regular < 0) return false;
                for (int i = 0; i < ActivePathRegulars.Count(); i++)
                {
                    if (ActivePathRegulars[i].RegularityRegular.Regular == regular)
                    {
                        ActivePathRegulars[i].BusSelect.SendPressRelease();
                        return true;
                    }
                }
            }

            return false;
        }

    }
}
