/*
 * Base class for a WPF navigator view that creates its own PresetsNavigatorViewModel, makes it the
 * DataContext and forwards UI events to it. Four dependency properties (path, effects type, preset
 * type, effects rack) copy each new value into the view model through static change callbacks.
 * Browser, load, save, move, copy, delete and toggle handlers each become one view model call.
 * After Loaded, two named list boxes are looked up in the visual tree so the drive arrow buttons
 * can scroll them. The notes box handlers send the view model the text as it will read once typed
 * input is applied.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.MeterSlots.ViewModel;
using PRIRORA.MeterSlots.ViewModel.Meter;
using PRIRORA.MeterSlots.ViewModel.ToggleStyle;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Meter;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.VirtualKeyboard.BitButtons;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Effects;
using PRIRORA.ViewModel.Presets;
using PRIRORA.WpfCustomControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PRIRORA.BrariTor.Views
{
    public class PresetsNavigatorBase : AssignerControlView
    {
        /// <summary>
        /// Outside design mode the view model is created once, kept in the readonly field and set
        /// as DataContext; in the designer the field stays null, so members that read _viewModel
        /// directly need a running application.
        /// </summary>
        public PresetsNavigatorBase()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.DataContext = _viewModel = new PresetsNavigatorViewModel();
            }
            // The drive lists can only be found once the visual tree is built, which is why the
            // lookup waits for Loaded rather than running here.
            this.Loaded += new RoutedEventHandler(PresetsNavigatorBase_Loaded);
        }

        /// <summary>
        /// Each property is registered with a change callback that casts the target to
        /// PresetsNavigatorBase and does nothing for any other object; callbacks run only on real
        /// changes, so the defaults given here never reach the view model on their own.
        /// </summary>
        public static readonly DependencyProperty SelectedPathProperty = DependencyProperty.Register("SelectedPath", typeof(RegularityRegularValueEventArgs), typeof(AssignerControlView), new UIPropertyMetadata(new RegularityRegularValueEventArgs(), new PropertyChangedCallback(OnSelectedPathChanged)));
        public static readonly DependencyProperty SelectedFXTypeProperty = DependencyProperty.Register("SelectedFXType", typeof(EffectsRackType), typeof(AssignerControlView), new UIPropertyMetadata(EffectsRackType.FXDEFAULT, new PropertyChangedCallback(OnSelectedFXTypeChanged)));
        public static readonly DependencyProperty PresetTypeProperty = DependencyProperty.Register("PresetType", typeof(PresetDataType), typeof(AssignerControlView), new UIPropertyMetadata(PresetDataType.PRE, new PropertyChangedCallback(OnPresetTypeChanged)));
        public static readonly DependencyProperty SelectedFXRackProperty = DependencyProperty.Register("SelectedFXRack", typeof(FXRackInfo), typeof(AssignerControlView), new UIPropertyMetadata(new FXRackInfo(1, 1), new PropertyChangedCallback(OnSelectedFXRackChanged)));
        private readonly PresetsNavigatorViewModel _viewModel;
        private PriroraListBox _srcDriveList;
        private PriroraListBox _destDriveList;

        /// <summary>
        /// Depth-first, pre-order search of the visual tree: each child is tested before its own
        /// descendants, and the first Control whose Name equals name wins. Elements that are not
        /// Controls are searched into but never matched. Returns null for a null root or when no
        /// match exists.
        /// </summary>
        private static Control FindControlByName(DependencyObject element, string name)
        {
            if (element == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = (DependencyObject)VisualTreeHelper.GetChild(element, i);

                Control control;
                if ((child is Control) && ((Control)child).Name == name)
                {
                    control = (Control)child;
                }
                else
                {
                    control = FindControlByName(child, name);
                }
                if (control != null)
                {
                    return control;
                }
            }

            return null;
        }

        /// <summary>
        /// The as casts give null when a name is missing or the control is not a PriroraListBox;
        /// the drive scroll handlers then throw instead of scrolling.
        /// </summary>
        void PresetsNavigatorBase_Loaded(object sender, RoutedEventArgs e)
        {
            _srcDriveList = FindControlByName(this, "m_srcDriveList") as PriroraListBox;
            _destDriveList = FindControlByName(this, "m_destDriveList") as PriroraListBox;
        }


        public RegularityRegularValueEventArgs SelectedPath
        {
            get { return (RegularityRegularValueEventArgs)GetValue(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }
        private static void OnSelectedPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PresetsNavigatorBase view = d as PresetsNavigatorBase;
            if (view != null)
            {
                view.UpdateCurrentPath(e);
            }
        }
        /// <summary>
        /// The design-mode guard keeps the designer from touching a view model that was never
        /// created.
        /// </summary>
        private void UpdateCurrentPath(DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // The value is forwarded only when ViewModel<PresetsNavigatorViewModel>() yields an
            // object; otherwise the change stays on the dependency property alone.
            if (ViewModel<PresetsNavigatorViewModel>() != null)
            {
                ViewModel<PresetsNavigatorViewModel>().CurrentPath = (RegularityRegularValueEventArgs)e.NewValue;
            }
        }


        public EffectsRackType SelectedFXType
        {
            get { return (EffectsRackType)GetValue(SelectedFXTypeProperty); }
            set { SetValue(SelectedFXTypeProperty, value); }
        }
        /// <summary>
        /// Both this callback and the preset type callback rerun UpdateEnabledState, because the
        /// enabled state depends on both properties together; neither recomputes it when
        /// ViewModel&lt;PresetsNavigatorViewModel&gt;() yields null.
        /// </summary>
        private static void OnSelectedFXTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PresetsNavigatorBase && (d as PresetsNavigatorBase).ViewModel<PresetsNavigatorViewModel>() != null)
            {
                (d as PresetsNavigatorBase).ViewModel<PresetsNavigatorViewModel>().FXDisplayFilterType = (EffectsRackType)e.NewValue;
                (d as PresetsNavigatorBase).UpdateEnabledState();
            }
        }

        public PresetDataType PresetType
        {
            get
            {
                return (PresetDataType)GetValue(PresetTypeProperty);
            }
            set { SetValue(PresetTypeProperty, value); }
        }
        private static void OnPresetTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PresetsNavigatorBase && (d as PresetsNavigatorBase).ViewModel<PresetsNavigatorViewModel>() != null)
            {
                (d as PresetsNavigatorBase).ViewModel<PresetsNavigatorViewModel>().PresetDisplayMode = (PresetDataType)e.NewValue;
                (d as PresetsNavigatorBase).UpdateEnabledState();
            }
        }
        /// <summary>
        /// The view is disabled only for FX presets with no effects type chosen. For example,
        /// PresetType FX with SelectedFXType FXDEFAULT gives false, FX with any other type gives
        /// true, and PRE gives true whatever the effects type.
        /// </summary>
        private void UpdateEnabledState()
        {
            this.IsEnabled = (this.PresetType != PresetDataType.FX || this.SelectedFXType != EffectsRackType.FXDEFAULT);
        }

        public FXRackInfo SelectedFXRack
        {
            get { return (FXRackInfo)GetValue(SelectedFXRackProperty); }
            set { SetValue(SelectedFXRackProperty, value); }
        }
        private static void OnSelectedFXRackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PresetsNavigatorBase view = d as PresetsNavigatorBase;
            if (view != null)
            {
                view.UpdateCurrentFXRack(e);
            }
        }
        private void UpdateCurrentFXRack(DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            if (ViewModel<PresetsNavigatorViewModel>() != null)
            {
                ViewModel<PresetsNavigatorViewModel>().CurrentFXRack = (FXRackInfo)e.NewValue;
            }
        }

        /// <summary>
        /// Unlike the dependency properties, this passes straight through to the view model's
        /// CurrentPresetUISections.
        /// </summary>
        public IEnumerable<PresetUISection> PathElems
        {
            get
            {
                return _viewModel.CurrentPresetUISections;
            }
            set
            {
                // Reference equality: assigning the same collection object again is skipped, while
                // a different object with equal contents is still assigned.
                if (value == _viewModel.CurrentPresetUISections)
                {
                    return;
                }

                _viewModel.CurrentPresetUISections = value;
            }
        }

        /// <summary>
        /// Precondition: the button's DataContext must be a PresetElemTypeSelection, since path is
        /// dereferenced without a null check.
        /// </summary>
        protected void m_pathElemButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var path = (sender as Button).DataContext as PresetElemTypeSelection;
                _viewModel.SelectNewPathElem(path.PathElem);
            }
        }

        /// <summary>
        /// Marking the routed event handled stops ancestor elements from also acting on the same
        /// double click.
        /// </summary>
        protected void SrcBrowserItem_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            _viewModel.DescendSrcDir(sender);
            e.Handled = true;
        }

        /// <summary>
        /// Same as the source handler, but descends in the destination browser.
        /// </summary>
        protected void DestBrowserItem_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            _viewModel.DescendDestDir(sender);
            e.Handled = true;
        }

        /// <summary>
        /// The clicked button is passed through as the sender argument. Clicks from anything other
        /// than a PriroraButton are ignored, and the same holds for the load, save, delete, edit
        /// and templates handlers.
        /// </summary>
        protected void UpSrcDir_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as PriroraButton;
            if (button != null)
            {
                _viewModel.AscendSrcDir(sender);
            }
        }

        protected void UpDestDir_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as PriroraButton;
            if (button != null)
            {
                _viewModel.AscendDestDir(sender);
            }
        }

        protected void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as PriroraButton;
            if (button != null)
            {
                _viewModel.Load(sender);
            }
        }

        protected void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as PriroraButton;
            if (button != null)
            {
                _viewModel.Save(sender);
            }
        }

        /// <summary>
        /// Unlike most other buttons, move and copy take no sender; they pass the three preset file
        /// extensions the operation works on.
        /// </summary>
        protected void MoveButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Move(new List<string> { ".pre", ".fxpre", ".fxrackpre" });
        }

        protected void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as PriroraButton;
            if (button != null)
            {
                _viewModel.Delete(sender);
            }
        }

        protected void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Copy(new List<string> { ".pre", ".fxpre", ".fxrackpre" });
        }

        protected void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as PriroraButton;
            if (button != null)
            {
                _viewModel.ToggleEdit();
            }
        }

        /// <summary>
        /// Like move and copy, this toggle is not restricted to PriroraButton senders.
        /// </summary>
        protected void ReadOnlyButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ToggleReadOnly();
        }

        protected void TemplatesButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as PriroraButton;
            if (button != null)
            {
                _viewModel.ToggleTemplateMode();
            }
        }
        /// <summary>
        /// Scrolls the source drive strip one line to the left; the throw means Loaded found no
        /// matching list under that name.
        /// </summary>
        protected void SrcDriveLButton_Click(object sender, RoutedEventArgs e)
        {
            if (_srcDriveList != null)
            {
                _srcDriveList.GetScrollViewer().LineLeft();
            }
            else
            {
                throw new ApplicationException("m_srcDriveList not found in the preset navigator");
            }
        }

        /// <summary>
        /// Same as the left button, scrolling the source drive strip one line to the right.
        /// </summary>
        protected void SrcDriveRButton_Click(object sender, RoutedEventArgs e)
        {
            if (_srcDriveList != null)
            {
                _srcDriveList.GetScrollViewer().LineRight();
            }
            else
            {
                throw new ApplicationException("m_srcDriveList not found in the preset navigator");
            }
        }

        /// <summary>
        /// Scrolls the destination drive strip one line to the left; throws when that list was not
        /// found at Loaded.
        /// </summary>
        protected void DestDriveLButton_Click(object sender, RoutedEventArgs e)
        {
            if (_destDriveList != null)
            {
                _destDriveList.GetScrollViewer().LineLeft();
            }
            else
            {
                throw new ApplicationException("m_destDriveList not found in the preset navigator");
            }
        }

        /// <summary>
        /// Same as the left button, scrolling the destination drive strip one line to the right.
        /// </summary>
        protected void DestDriveRButton_Click(object sender, RoutedEventArgs e)
        {
            if (_destDriveList != null)
            {
                _destDriveList.GetScrollViewer().LineRight();
            }
            else
            {
                throw new ApplicationException("m_destDriveList not found in the preset navigator");
            }
        }

        /// <summary>
        /// Preview events tunnel, so this runs before the notes box reacts to the press; the
        /// current selection is stored in NotesTemp first, and nothing is stored when no item is
        /// selected.
        /// </summary>
        protected void m_presetNotes_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_viewModel.SelectedInfo != null)
            {
                _viewModel.NotesTemp = _viewModel.SelectedInfo;
            }
        }

        /// <summary>
        /// Touch counterpart of the mouse handler, taking the same step for touch input.
        /// </summary>
        protected void m_presetNotes_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (_viewModel.SelectedInfo != null)
            {
                _viewModel.NotesTemp = _viewModel.SelectedInfo;
            }
        }

        /// <summary>
        /// PreviewTextInput fires before the TextBox applies the input, so tb.Text still holds the
        /// old text. The new text is rebuilt by removing the selected range and inserting the typed
        /// characters at the selection start: "abcd" with SelectionStart 1, SelectionLength 2 and
        /// input "X" becomes "ad", then "aXd". The event is not marked handled, so the box still
        /// shows the typed text.
        /// </summary>
        protected void m_presetNotes_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                _viewModel.SetNotes(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text));
            }
        }
    }
}
