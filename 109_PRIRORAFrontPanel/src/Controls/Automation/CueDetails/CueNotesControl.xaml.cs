/*
 * Keeps a notes text box in step with a SceneNotesViewModel. The control subscribes to the model's
 * SelectedCueNotesChanged event and copies SelectedCueNotes into the box, and edits in the box are
 * passed back through Apply. Subscription follows Loaded, Unloaded and DataContext changes, with
 * one tracked view model at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.Automation.CueDetails;

/// <summary>
/// Interaction logic for CueNotesControl.xaml
/// </summary>
public partial class CueNotesControl : UserControl
{
    /// <summary>
    /// The view model this control's handler is attached to, or null. It lets the handler be
    /// removed from the same instance even after DataContext has moved on.
    /// </summary>
    private SceneNotesViewModel m_subscribedViewModel;

    public CueNotesControl()
    {
        InitializeComponent();
    }

    private void SubscribeToDataContextIfNotSubscribed()
    {
        if (DataContext is SceneNotesViewModel sceneNotesViewModel)
        {
            if (m_subscribedViewModel == null)
            {
                sceneNotesViewModel.SelectedCueNotesChanged += OnSelectedCueNotesChanged;
                m_subscribedViewModel = sceneNotesViewModel;
                // Pushes the current notes into the box right away instead of waiting for the next
                // change.
                OnSelectedCueNotesChanged(this, null);
            }
        }
    }

    private void UnsubscribeFromSubscribedViewModel()
    {
        if (m_subscribedViewModel != null)
        {
            m_subscribedViewModel.SelectedCueNotesChanged -= OnSelectedCueNotesChanged;
            m_subscribedViewModel = null;
        }
    }

    private void OnSelectedCueNotesChanged(object sender, EventArgs eventArgs)
    {
        if (DataContext is SceneNotesViewModel viewModel)
        {
            NotesTextBox.Text = viewModel.SelectedCueNotes;
        }
    }

    private void TextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (DataContext is SceneNotesViewModel viewModel && sender is PriroraTextBox m_scenesNotesTextbox)
        {
            viewModel.Apply(m_scenesNotesTextbox.Text);
        }
    }

    private void SceneNotesView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
        // Unsubscribing first clears the field, so the new DataContext passes the null check and
        // gets hooked.
        UnsubscribeFromSubscribedViewModel();
        SubscribeToDataContextIfNotSubscribed();
    }

    private void SceneNotesView_OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        SubscribeToDataContextIfNotSubscribed();
    }

    private void SceneNotesView_OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
    {
        // Removing the handler on unload stops the view model's event from keeping this control
        // referenced.
        UnsubscribeFromSubscribedViewModel();
    }
}
