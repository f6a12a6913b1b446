/*
 * A WPF control that shows assigned items in up to six groups, each a title label plus a raster
 * control, and sets the height of its list area from an expanded flag. Each list-changed handler
 * reads integer lists from its source element, collapses that group's title and raster when there
 * is nothing to show, and otherwise hands the lists to the raster. The expanded flag comes from
 * the auto-expand LED handler, and a second release within the double-click time presses the
 * toggle button. A visibility LED shows or hides the whole control.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.BrariTor.Views;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for VCAList.xaml
    /// </summary>
    public partial class VCAList : UserControl
    {
        /// <summary>
        /// Each list field holds the reference last read from its source element's IntList, so it
        /// can be null; every handler checks for null before using Count.
        /// </summary>
        private List<int> m_ChannelList = new List<int>();
        private List<int> m_DryChannelList = new List<int>();
        private List<int> m_AuxList = new List<int>();
        private List<int> m_DryAuxList = new List<int>();
        private List<int> m_StemList = new List<int>();
        private List<int> m_DryStemList = new List<int>();
        private List<int> m_MasterList = new List<int>();
        private List<int> m_DryMasterList = new List<int>();
        private List<int> m_TBList = new List<int>();
        private List<int> m_matrixChanList = new List<int>();
        /// <summary>
        /// Set only through SetExpanded and read by ResizePanels to choose between full height and
        /// one third.
        /// </summary>
        private bool m_expanded;
        /// <summary>
        /// Touch and mouse keep separate release timestamps, in Stopwatch ticks, but share
        /// m_canToggle.
        /// </summary>
        private long m_lastTouchUp;
        private long m_lastMouseUp;
        /// <summary>
        /// Cleared after a toggle, so a third quick release only re-arms instead of toggling again.
        /// </summary>
        private bool m_canToggle;

        public VCAList()
        {
            InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            ResizePanels();
        }

        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            // The limit converts the double-click time, taken as milliseconds, into ticks;
            // multiplying before dividing keeps integer precision. With a Frequency of 10,000,000
            // and 500 ms the limit is 5,000,000 ticks, half a second.
            if (m_canToggle &&
                Stopwatch.GetTimestamp() - m_lastTouchUp < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
            {
                m_canToggle = false;
                ToggleExpansion();
            }
            else
            {
                m_canToggle = true;
            }
            // Stamped on every release, including one that toggled, so each gap is measured from
            // the release just before it.
            m_lastTouchUp = Stopwatch.GetTimestamp();
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same rule as the touch handler, with its own timestamp, so a tap followed by a click
            // is not a double-click.
            if (m_canToggle &&
                Stopwatch.GetTimestamp() - m_lastMouseUp < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
            {
                m_canToggle = false;
                ToggleExpansion();
            }
            else
            {
                m_canToggle = true;
            }
            m_lastMouseUp = Stopwatch.GetTimestamp();
        }

        public void ToggleExpansion()
        {
            // m_expanded is not changed here; in the shown code it changes only when the
            // auto-expand LED handler calls SetExpanded.
            m_toggleExpansionButton.Press();
        }

        private void SetExpanded(bool expanded)
        {
            // Skips the resize when the state is unchanged.
            if (m_expanded != expanded)
            {
                m_expanded = expanded;
                ResizePanels();
            }
        }

        private void ResizePanels()
        {
            // ActualHeight is zero until layout has run, so this is repeated on Loaded and on
            // every render-size change to pick up the real height. With a 600-pixel grid, expanded
            // gives 600 and collapsed gives 200.
            if (m_expanded)
            {
                m_vcaList.Height = m_vcaListGrid.ActualHeight;
            }
            else
            {
                m_vcaList.Height = m_vcaListGrid.ActualHeight/3.0;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ResizePanels();
        }

        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the control's layout space, unlike the Collapsed used for the group
            // sections below.
            Visibility = ((LedView)m_VisibilityLed).LedState ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_VcaAutoExpandLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            SetExpanded(((LedView)m_VcaAutoExpandLed).LedState);
        }

        private void m_VCAChannelAssignedItems_IntListChanged(object sender, RoutedEventArgs e)
        {
            // The main list and the dry list are both read again, so the raster always gets the
            // pair as they are now.
            m_ChannelList = m_VCAChannelAssignedItems.IntList;
            m_DryChannelList = m_VCADryChannelAssignedItems.IntList;
            // The group is hidden only when both lists are null or empty; if either has items,
            // both are passed on, even when one is null or empty.
            if ((m_ChannelList == null || m_ChannelList.Count == 0) &&
                (m_DryChannelList == null || m_DryChannelList.Count == 0))
            {
                // Collapsed removes the section from layout, so the remaining groups move up.
                m_ChanneltitleLabel.Visibility = Visibility.Collapsed;
                m_channelGroupRasterControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_channelGroupRasterControl.SetValuesWithResize(-1, m_ChannelList, m_DryChannelList);
                m_ChanneltitleLabel.Visibility = Visibility.Visible;
                m_channelGroupRasterControl.Visibility = Visibility.Visible;
            }
        }

        private void m_VCAAuxAssignedItems_IntListChanged(object sender, RoutedEventArgs e)
        {
            m_AuxList = m_VCAAuxAssignedItems.IntList;
            m_DryAuxList = m_VCADryAuxAssignedItems.IntList;
            // Same null-or-empty rule as the channel group, applied to the aux lists.
            if ((m_AuxList == null || m_AuxList.Count == 0) && (m_DryAuxList == null || m_DryAuxList.Count == 0))
            {
                m_AuxtitleLabel.Visibility = Visibility.Collapsed;
                m_auxGroupRasterControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_auxGroupRasterControl.SetValuesWithResize(-1, m_AuxList, m_DryAuxList);
                m_AuxtitleLabel.Visibility = Visibility.Visible;
                m_auxGroupRasterControl.Visibility = Visibility.Visible;
            }
        }

        private void m_VCAStemAssignedItems_IntListChanged(object sender, RoutedEventArgs e)
        {
            m_StemList = m_VCAStemAssignedItems.IntList;
            m_DryStemList = m_VCADryStemAssignedItems.IntList;
            // Same rule, applied to the stem lists.
            if ((m_StemList == null || m_StemList.Count == 0) && (m_DryStemList == null || m_DryStemList.Count == 0))
            {
                m_StemtitleLabel.Visibility = Visibility.Collapsed;
                m_stemGroupRasterControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_stemGroupRasterControl.SetValuesWithResize(-1, m_StemList, m_DryStemList);
                m_StemtitleLabel.Visibility = Visibility.Visible;
                m_stemGroupRasterControl.Visibility = Visibility.Visible;
            }
        }

        private void m_VCAMasterAssignedItems_IntListChanged(object sender, RoutedEventArgs e)
        {
            m_MasterList = m_VCAMasterAssignedItems.IntList;
            m_DryMasterList = m_VCADryMasterAssignedItems.IntList;
            // Same rule, applied to the master lists.
            if ((m_MasterList == null || m_MasterList.Count == 0) &&
                (m_DryMasterList == null || m_DryMasterList.Count == 0))
            {
                m_MastertitleLabel.Visibility = Visibility.Collapsed;
                m_masterGroupRasterControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_masterGroupRasterControl.SetValuesWithResize(-1, m_MasterList, m_DryMasterList);
                m_MastertitleLabel.Visibility = Visibility.Visible;
                m_masterGroupRasterControl.Visibility = Visibility.Visible;
            }
        }

        private void m_VCATBAssignedItems_IntListChanged(object sender, RoutedEventArgs e)
        {
            m_TBList = m_VCATBAssignedItems.IntList;
            // This group has one list, so visibility depends on it alone and null is passed in
            // place of a dry list.
            if (m_TBList == null || m_TBList.Count == 0)
            {
                m_TBtitleLabel.Visibility = Visibility.Collapsed;
                m_tbGroupRasterControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_tbGroupRasterControl.SetValuesWithResize(-1, m_TBList, null);
                m_TBtitleLabel.Visibility = Visibility.Visible;
                m_tbGroupRasterControl.Visibility = Visibility.Visible;
            }
        }

        private void m_VCAMatrixChanAssignedItems_IntListChanged(object sender, RoutedEventArgs e)
        {
            m_matrixChanList = m_VCAMatrixChanAssignedItems.IntList;
            // Single-list group like TB: null as the second list, hidden when the list is null or
            // empty.
            if (m_matrixChanList == null || m_matrixChanList.Count == 0)
            {
                m_matrixChanTitleLabel.Visibility = Visibility.Collapsed;
                m_matrixChanGroupRasterControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_matrixChanGroupRasterControl.SetValuesWithResize(-1, m_matrixChanList, null);
                m_matrixChanTitleLabel.Visibility = Visibility.Visible;
                m_matrixChanGroupRasterControl.Visibility = Visibility.Visible;
            }
        }
    }
}
