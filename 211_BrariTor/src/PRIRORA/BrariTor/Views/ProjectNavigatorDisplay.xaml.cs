/*
 * Code-behind for a project navigator view. The constructor creates a ProjectNavigatorViewModel as
 * the DataContext (skipped in design mode) before InitializeComponent, then registers a
 * "ShowfileSaveAs" assigner. Click, double-click, mouse and touch handlers pass user actions to
 * model methods, often only after checking the sender's type. The drive-list arrows scroll their
 * lists sideways, and several buttons open a virtual keyboard on a named field. The assigner
 * callback goes through the application dispatcher at Render priority before it shows the save-as
 * keyboard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel;
using PRIRORA.WpfCustomControls;
using PRIRORA.VirtualKeyboard;
using PRIRORA.AssignerLib;
using PRIRORA.ViewModel.Projects;
using PRIRORA.ViewModel.Projects.CommandsConfiguration;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for ProjectNavigatorDisplay.xaml
    /// </summary>
    public partial class ProjectNavigatorDisplay : GUIFramework.Assigner.AssignerControlView
    {
        /// <summary>
        /// Registered with a null default and no change callback, so setting HoldButtonStyle only
        /// stores the Style for bindings to read.
        /// </summary>
        public static readonly DependencyProperty HoldButtonStyleProperty = DependencyProperty.Register("HoldButtonStyle", typeof(Style), typeof(ProjectNavigatorDisplay), new PropertyMetadata(null));

        /// <summary>
        /// Stays null in design mode because the constructor creates it only at runtime; every
        /// handler below dereferences it without a check.
        /// </summary>
        private readonly ProjectNavigatorViewModel model;
        public Style HoldButtonStyle
        {
            get { return (Style)GetValue(HoldButtonStyleProperty); }
            set { SetValue(HoldButtonStyleProperty, value); }
        }
        private readonly AssignerLib.EventTriggerSwitchAssignerFunction FileSaveAdAssigner;
        public ProjectNavigatorDisplay()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Assigning DataContext before InitializeComponent means the XAML bindings resolve
                // against this model as soon as the elements are built.
                DataContext = model = new ProjectNavigatorViewModel();
            }
            // Creates the named elements (m_srcDriveList, m_projSaveAs and the others) that the
            // handlers below use, so no handler can run before this call.
            InitializeComponent();
            
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Registers the "ShowfileSaveAs" trigger; when it fires, CopyTeltanex opens the
                // save-as keyboard. The field keeps the assigner referenced for the view's
                // lifetime.
                FileSaveAdAssigner = new EventTriggerSwitchAssignerFunction("ShowfileSaveAs",
            AssignerRegularity.PriroraFeature, 0, 0, new string[] { "SvAs", "Showfile Save As" }, CopyTeltanex);
            }
        }

        private void CopyTeltanex()
        {
            // BeginInvoke queues DisposeResource on the application's dispatcher and returns
            // without waiting, so the keyboard opens on the UI thread whatever thread the trigger
            // fires on; the empty array passes no arguments.
            Application.Current.Dispatcher.BeginInvoke(new Action(DisposeResource), System.Windows.Threading.DispatcherPriority.Render, new object[] { });
        }

        #region Event Handling

        private void SrcBrowserItem_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            model.DescendSrcDir(sender);
            // Marking the event handled stops it from routing further, so an enclosing element's
            // handler does not react to the same double-click.
            e.Handled = true;
        }

        private void DestBrowserItem_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            model.DescendDestDir(sender);
            e.Handled = true;
        }

        private void MoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Move is given a one-entry extension list holding only ".show"; Copy below builds the
            // same list.
            List<string> fileExt = new List<string>();
            fileExt.Add(".show");
            model.Move(fileExt);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Delete is wired to a HoldButton's HoldReleased, so this check passes only if
            // HoldButton derives from PriroraButton; otherwise nothing is deleted.
            if (sender is PriroraButton)
            {
                model.Delete(sender);
            }
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            List<string> fileExt = new List<string>();
            fileExt.Add(".show");
            model.Copy(fileExt);
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // Edit, Up, Templates and Delete act only when the sender is a PriroraButton; Load and
            // Save accept any Button.
            if (sender is PriroraButton)
            {
                model.ToggleEdit();
            }
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button)
            {
                model.Load(sender);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button)
            {
                model.Save(sender);
            }
        }

        private void UpDestDir_Click(object sender, RoutedEventArgs e)
        {
            if (sender is PriroraButton)
            {
                model.AscendDestDir(sender);
            }
        }

        private void UpSrcDir_Click(object sender, RoutedEventArgs e)
        {
            if (sender is PriroraButton)
            {
                model.AscendSrcDir(sender);
            }
        }

        private void TemplatesButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is PriroraButton)
            {
                model.ToggleTemplateMode();
            }
        }

        private void SrcDriveLButton_Click(object sender, RoutedEventArgs e)
        {
            // LineLeft and LineRight scroll the drive list's ScrollViewer one line, so the arrows
            // page through drives wider than the list.
            m_srcDriveList.GetScrollViewer().LineLeft();
        }

        private void SrcDriveRButton_Click(object sender, RoutedEventArgs e)
        {
            m_srcDriveList.GetScrollViewer().LineRight();
        }

        private void DestDriveLButton_Click(object sender, RoutedEventArgs e)
        {
            m_destDriveList.GetScrollViewer().LineLeft();
        }

        private void DestDriveRButton_Click(object sender, RoutedEventArgs e)
        {
            m_destDriveList.GetScrollViewer().LineRight();
        }

        private void ReadOnlyButton_Click(object sender, RoutedEventArgs e)
        {
            model.ToggleReadOnly();
        }

        #endregion Event Handling
        private void m_projNotes_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Before the notes box takes the press, the selected item is copied into NotesTemp;
            // with no selection, NotesTemp keeps its previous value.
            if (model.SelectedInfo != null)
                model.NotesTemp = model.SelectedInfo;
        }

        private void m_projNotes_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // Touch gets the same NotesTemp copy as the mouse handler above, so both input kinds
            // select the notes target in the same way.
            if (model.SelectedInfo != null)
                model.NotesTemp = model.SelectedInfo;
        }

        private void m_currentProject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse and touch presses on the current-project element both call GoToCurrentProject.
            model.GoToCurrentProject();
        }

        private void m_currentProject_TouchDown(object sender, TouchEventArgs e)
        {
            model.GoToCurrentProject();
        }

        private void m_projNotes_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // PreviewTextInput fires before the new character is added, so the text passed here
            // is built from the current text with the keystroke in progress put in place of the selection.
            System.Windows.Controls.TextBox box = sender as System.Windows.Controls.TextBox;
            // Example: with the text "abcd", SelectionStart 1, SelectionLength 2 and the input
            // "X", Remove gives "ad" and Insert gives "aXd", which is what SetNotes receives.
            model.SetNotes(box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, e.Text));
        }

        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            // Stays null when there is no valid current project, so the keyboard then opens with
            // no initial text.
            string initText = null;
            if (model.CurrentProjectValid)
            {
                // A valid current project supplies its display name, so the save-as field starts
                // with the present name for editing.
                initText = model.CurrentProjectInfo.ItemDisplayName;
            }
            KeyboardWindow.ShowKeyboard(m_projSaveAs, initText, KeyboardWindow.VirtualKeyboardPositioningMode.RelativeToTouch);          
        }

        private void NewSourceFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // The new-folder and rename keyboards always open empty and are placed relative to the
            // touch point.
            KeyboardWindow.ShowKeyboard(m_newSrcDir, null, KeyboardWindow.VirtualKeyboardPositioningMode.RelativeToTouch);
        }

        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            KeyboardWindow.ShowKeyboard(m_rename, null, KeyboardWindow.VirtualKeyboardPositioningMode.RelativeToTouch);
        }

        private void NewDestFolderButton_Click(object sender, RoutedEventArgs e)
        {
            KeyboardWindow.ShowKeyboard(m_newDestDir, null, KeyboardWindow.VirtualKeyboardPositioningMode.RelativeToTouch);
        }

        void DisposeResource()
        {
            // Opens the same save-as keyboard as SaveAsButton_Click, but with no initial text
            // instead of the current project's name.
            KeyboardWindow.ShowKeyboard(m_projSaveAs, null, KeyboardWindow.VirtualKeyboardPositioningMode.RelativeToTouch);
        }
    }
}
