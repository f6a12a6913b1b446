/*
 * Shows one cue as a row of cells and keeps each cell in step with that cue's properties: ID,
 * scene name, fade time, trigger and transition timecodes, group colour, hotkey LED, input and
 * output action icons, and two progress bars. Each dependency property callback writes its value
 * into the child of cueGrid whose CueParamBorder.BorderType matches, using SetElementText, the
 * highlight helpers or UpdateGroupColour. Highlights are blurred rounded Rectangles placed in a
 * cell's inner Grid, and a disabled cell gets a dimming Border in that Grid; the remove helpers
 * strip every Rectangle or every Border child. UpdateParams reads the static state in
 * CueParamsCheckedList (bypassed columns, checked params, progress values) and redraws every cell
 * from it. The frame rate is read on Loaded, and each later change to it reformats both timecodes
 * until Unloaded detaches the handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Globalization;
using System.Windows.Threading;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.BrariTor.CustomControls;
using PRIRORA.BrariTor.Helper;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.DisplayUtils;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.ViewModel.CueAutomation;
using ColorConverter = PRIRORA.GUIUtils.ColorConverter;

namespace PRIRORA.BrariTor.HelperUserControls
{
   public partial class CueParams : UserControl
   {
      /// <summary>
      /// Picks the fill brush in SetTriggerLed: Armed uses LedOnGreenBrush, Off uses LedOffBrush
      /// and Fired uses LedOnRedBrush.
      /// </summary>
      private enum TriggerLedState
      {
         Armed,
         Off,
         Fired
      }


      /// <summary>
      /// Used until UserControl_Loaded reads the system setting; it formats both timecodes and
      /// picks ';' or ':' before the frames in the zero placeholder.
      /// </summary>
      private CFrameRate frameRate = CFrameRate.DefaultFrameRate;
      /// <summary>
      /// Combined with editInhibited by both setters below: the hotkey LED and border take clicks
      /// only when editOn is true and editInhibited is false.
      /// </summary>
      private bool editOn;
      private bool editInhibited;
      private string notes;
      /// <summary>
      /// Kept so CueParams_Unloaded can detach the handler from the same viewer instance it was
      /// attached to.
      /// </summary>
      private ReceivedFrameRateSettingViewer frameRateViewer;
      /// <summary>
      /// Keyed by MIDI command name, "Gpio", or either one with "-Armed" appended; the
      /// Update*ActionImages methods build the same keys to look icons up.
      /// </summary>
      private readonly Dictionary<string, BitmapImage> actionImages;
      /// <summary>
      /// Fixed slots in display order; InputActions[0] goes to inputActionImage1, and actions past
      /// the third have no slot and are not shown.
      /// </summary>
      private readonly List<Image> inputActionImages;
      /// <summary>
      /// Nine output slots, filled the same way as the three input slots.
      /// </summary>
      private readonly List<Image> outputActionImages;
      /// <summary>
      /// Cue id from the last UpdateCrossfadeProgress call; UpdateParams passes it back in so a
      /// redraw keeps the bar on the same cue.
      /// </summary>
      private int progressCueId;
      /// <summary>
      /// Cue id from the last UpdateAutoTransitionProgress call, passed back in by UpdateParams the
      /// same way.
      /// </summary>
      private int autoTransitionProgressCueId;
      /// <summary>
      /// Read by UpdateInputActionImages, which the property setter calls each time a new array is
      /// assigned.
      /// </summary>
      private InputActionEventArgs[] inputActions;
      private OutputActionEventArgs[] outputActions;


      /// <summary>
      /// In the designer only InitializeComponent runs, so both image lists and the dictionary stay
      /// null and no Unloaded handler is attached.
      /// </summary>
      public CueParams()
      {
         // Must come first because the lists below hold the named Image elements that
         // InitializeComponent creates.
         InitializeComponent();

         

         // Only initialise view elements if not in design mode
         if (!DesignerProperties.GetIsInDesignMode(this))
         {
            // List order sets slot order, so reordering these entries changes which icon shows
            // which action.
            inputActionImages = new List<Image> { inputActionImage1, inputActionImage2, inputActionImage3 };
            outputActionImages = new List<Image> { outputActionImage1, outputActionImage2, outputActionImage3, outputActionImage4, outputActionImage5, outputActionImage6, outputActionImage7, outputActionImage8, outputActionImage9 };
            actionImages = new Dictionary<string, BitmapImage>();

            // Runs once per instance right after the dictionary is created; Dictionary.Add throws
            // on a duplicate key, so a second call on the same dictionary would fail.
            LoadActionImages();

            Unloaded += CueParams_Unloaded;
         }
      }


      /// <summary>
      /// Registers eight icons, a plain and an armed one each for NoteOn, NoteOff, ProgramChange
      /// and GPIO. MIDI keys come from the enum's ToString, for example "NoteOn" and
      /// "NoteOn-Armed". These match the strings built from GetCommand().ToString() when actions
      /// are drawn, and a MIDI command with no entry here shows no icon.
      /// </summary>
      private void LoadActionImages()
      {
         BitmapImage image = GetAutomationImage("pack://application:,,,/FrontPanel;component/Images/Automation/NOTE.png");
         actionImages.Add(MidiMessage.Command.NoteOn.ToString(), image);

         image = GetAutomationImage("pack://application:,,,/FrontPanel;component/Images/Automation/NOTE-Off.png");
         actionImages.Add(MidiMessage.Command.NoteOff.ToString(), image);

         image = GetAutomationImage("pack://application:,,,/FrontPanel;component/Images/Automation/PRG.png");
         actionImages.Add(MidiMessage.Command.ProgramChange.ToString(), image);

         image = GetAutomationImage("pack://application:,,,/FrontPanel;component/Images/Automation/GPIO.png");
         actionImages.Add("Gpio", image);

         image = GetAutomationImage("pack://application:,,,/FrontPanel;component/Images/Automation/NOTE-Armed.png");
         actionImages.Add(MidiMessage.Command.NoteOn.ToString() + "-Armed", image);

         image = GetAutomationImage("pack://application:,,,/FrontPanel;component/Images/Automation/NOTE-Off-Armed.png");
         actionImages.Add(MidiMessage.Command.NoteOff.ToString() + "-Armed", image);

         image = GetAutomationImage("pack://application:,,,/FrontPanel;component/Images/Automation/PRG-Armed.png");
         actionImages.Add(MidiMessage.Command.ProgramChange.ToString() + "-Armed", image);

         image = GetAutomationImage("pack://application:,,,/FrontPanel;component/Images/Automation/GPIO-Armed.png");
         actionImages.Add("Gpio-Armed", image);
      }

      /// <summary>
      /// Fetches the bitmap by pack URI from the shared CategoryStorage singleton, under its
      /// AutomationImagesKey category.
      /// </summary>
      private static BitmapImage GetAutomationImage(string uri)        
      {
         return Singleton<CategoryStorage>.Instance.GetImage(CategoryStorage.AutomationImagesKey, uri);
      }

      /// <summary>
      /// Reads the current frame rate and hooks its change event, then fills the text cells from
      /// the current FadeTime, ID and SceneName. The trigger and transition cells get a zero
      /// placeholder, which replaces any timecode already shown there. A real time shows again when
      /// TriggerTime or TransitionTime changes, when the frame rate changes, or when the queued
      /// DropFrame write changes the flag.
      /// </summary>
      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
         if (!DesignerProperties.GetIsInDesignMode(this))
         {
            // The next two lines remove the handler before adding it, so a control that is loaded
            // again does not end up with the handler registered twice.
            frameRateViewer = SystemSettingsViewer.TheSettingsViewer.CurrentFrameRate;
            frameRate = frameRateViewer.GetFrameRate();
            // The setter queues this write on the dispatcher, and OnDropFrameProperty then runs
            // only if the value differs from the current one, which starts as true.
            DropFrame = frameRate.IsDropFrame;
            ((FunctionViewerControl)frameRateViewer).ValueChanged -= m_frameRateViewer_ValueChanged;
            ((FunctionViewerControl)frameRateViewer).ValueChanged += m_frameRateViewer_ValueChanged;

            SetElementText(FadeTime, CueElements.Fade);
            SetElementText(ID, CueElements.CueId);
            SetElementText(SceneName, CueElements.SceneName);

            // Drop-frame timecode marks the frame field with ';' and non-drop with ':', the same
            // choice UpdateTriggerTime and UpdateTransitionTime make when no value is set.
            if (frameRate.IsDropFrame)
            {
               SetElementText("00:00:00;00", CueElements.Trigger);
               SetElementText("00:00:00;00", CueElements.Transition);
            }
            else
            {
               SetElementText("00:00:00:00", CueElements.Trigger);
               SetElementText("00:00:00:00", CueElements.Transition);
            }
         }
      }

      /// <summary>
      /// Only detaches the frame-rate handler; frameRateViewer is still null if Loaded never ran,
      /// so the check avoids a null cast.
      /// </summary>
      private void CueParams_Unloaded(object sender, RoutedEventArgs e)
      {
         if (frameRateViewer != null)
         {
            ((FunctionViewerControl)frameRateViewer).ValueChanged -= m_frameRateViewer_ValueChanged;
         }
      }

      private void m_frameRateViewer_ValueChanged(object sender, EventArgs e)
      {
         // Each frame-rate change reformats both timecodes on the dispatcher, because the DropFrame
         // property callback fires only when the flag itself changes.
         frameRate = frameRateViewer.GetFrameRate();
         // The frameRate field is already updated at this point, so the lambda formats with the
         // new rate. Both the DropFrame write and the lambda are posted at the dispatcher's
         // default priority and run in the order they were queued.
         DropFrame = frameRate.IsDropFrame;
         Dispatcher.BeginInvoke(new Action(() =>
         {
            UpdateTriggerTime(TriggerTime);
            UpdateTransitionTime(TransitionTime);
         }));
      }

      /// <summary>
      /// Write-only. Each assignment recomputes whether the hotkey takes clicks and then redraws
      /// every cell through UpdateParams. For example, EditOn = true with the inhibit cleared makes
      /// the hotkey clickable, and any other combination turns hit-testing off.
      /// </summary>
      public bool EditOn
      {
         set
         {
            editOn = value;
            if (editOn && !editInhibited)
            {
               hotkeyLed.IsHitTestVisible = true;
               hotkeyBorder.IsHitTestVisible = true;
            }
            else
            {
               hotkeyLed.IsHitTestVisible = false;
               hotkeyBorder.IsHitTestVisible = false;
            }

            UpdateParams();
         }
      }

      /// <summary>
      /// Unlike EditOn this does not call UpdateParams, so the hotkey LED keeps whatever fill the
      /// last redraw gave it.
      /// </summary>
      public bool EditIsInhibited
      {
         set
         {
            // Clearing the inhibit makes the hotkey clickable only while editing is on.
            editInhibited = value;
            if (editInhibited || !editOn)
            {
               hotkeyLed.IsHitTestVisible = false;
               hotkeyBorder.IsHitTestVisible = false;
            }
            else
            {
               hotkeyLed.IsHitTestVisible = true;
               hotkeyBorder.IsHitTestVisible = true;
            }
         }
      }

      public string Notes
      {
         get { return notes; }
         set { notes = value; }
      }

      /// <summary>
      /// There is no equality check, so assigning an array, even the same one, redraws the input
      /// icons.
      /// </summary>
      public InputActionEventArgs[] InputActions
      {
         get { return inputActions; }
         set
         {
            inputActions = value;
            UpdateInputActionImages();
         }
      }

      /// <summary>
      /// Assigning redraws the nine output icon slots from the new array.
      /// </summary>
      public OutputActionEventArgs[] OutputActions
      {
         get { return outputActions; }
         set
         {
            outputActions = value;
            UpdateOutputActionImages();
         }
      }


      #region DependencyProperties

      /// <summary>
      /// Defaults to true; WPF calls OnDropFrameProperty only when the stored value actually
      /// changes, and it reformats both timecodes.
      /// </summary>
      public static readonly DependencyProperty DropFrameProperty = DependencyProperty.Register("DropFrame", typeof(bool), typeof(CueParams),
         new FrameworkPropertyMetadata(true, OnDropFrameProperty));

      private static void OnDropFrameProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         CueParams.UpdateTriggerTime(CueParams.TriggerTime);
         CueParams.UpdateTransitionTime(CueParams.TransitionTime);
      }

      /// <summary>
      /// The getter blocks on Dispatcher.Invoke, so any thread can read it. The setter only queues
      /// the write, so reading it right after setting it can still return the old value until
      /// DropFrameSetter.Apply runs.
      /// </summary>
      public bool DropFrame
      {
         // The property passed as the callback argument is ignored; GetDropFrameValue reads
         // DropFrameProperty directly.
         get { return (bool)Dispatcher.Invoke(new DispatcherOperationCallback(GetDropFrameValue), new object[] { DropFrameProperty }); }
         set
         {
            var setter = new DropFrameSetter
            {
               value = value,
               owner = this
            };

            // setter.value is passed as the callback state, but Apply writes its own captured
            // field and does not use that state.
            Dispatcher.BeginInvoke(new SendOrPostCallback(setter.Apply), setter.value);
         }
      }

      private object GetDropFrameValue(object property)
      {
         return (bool)GetValue(DropFrameProperty);
      }

      public static readonly DependencyProperty SelectedCueIDProperty = DependencyProperty.Register("SelectedCueID", typeof(int), typeof(CueParams),
         new FrameworkPropertyMetadata(0, OnSelectedCueIDProperty));

      /// <summary>
      /// If the newly selected id is this cue, the outer border gets HighlightBrush and
      /// SelectedCueChanged bubbles up. The event's source is the cell found for
      /// CueParamsCheckedList.LastChecked, so the parent can restore which cell was in use. Any
      /// other cue clears its border to transparent.
      /// </summary>
      private static void OnSelectedCueIDProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;

         if (CueParams.SelectedCueID == CueParams.UniqueCueID)
         {
            // Use brush from resources to highlight
            CueParams.highlightBorder.BorderBrush = (SolidColorBrush)Application.Current.FindResource("HighlightBrush");

            // fire event to tell parent control to re-set grid values.
            CueParams.RaiseSelectedCueChanged(CueParams.GetBorderByType(CueParamsCheckedList.LastChecked));
         }
         else
         {
            // Hide highlight by setting border to Transparent
            CueParams.highlightBorder.BorderBrush = Brushes.Transparent;
         }
      }

      // Number of Currently selected cue
      public int SelectedCueID
      {
         get { return (int)GetValue(SelectedCueIDProperty); }
         set { SetValue(SelectedCueIDProperty, value); }
      }

      /// <summary>
      /// Compared with UniqueCueID; a match marks this row as the cue now fading.
      /// </summary>
      public static readonly DependencyProperty CurrentCueIDProperty = DependencyProperty.Register("CurrentCueID", typeof(int), typeof(CueParams),
         new FrameworkPropertyMetadata(0, OnCurrentCueIDProperty));

      /// <summary>
      /// Toggles the Id cell highlight and records or clears the Id entry for this cue in
      /// CueParamsCheckedList. The change marker is not touched here; the UniqueCueID and
      /// CueChanges callbacks handle it.
      /// </summary>
      private static void OnCurrentCueIDProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         if (CueParams.CurrentCueID == CueParams.UniqueCueID)
         {
            CueParams.AddHighlight(CueParams.idBorder);
            CueParamsCheckedList.CheckCueParam(CueParams.UniqueCueID, CueElements.Id);
         }
         else
         {
            CueParams.RemoveHighlight(CueParams.idBorder);
            CueParamsCheckedList.UncheckCueParam(CueParams.UniqueCueID, CueElements.Id);
         }
      }

      // Number of Currently fading cue
      public int CurrentCueID
      {
         get { return (int)GetValue(CurrentCueIDProperty); }
         set { SetValue(CurrentCueIDProperty, value); }
      }

      public static readonly DependencyProperty UniqueCueIDProperty = DependencyProperty.Register("UniqueCueID", typeof(int), typeof(CueParams),
         new FrameworkPropertyMetadata(0, OnUniqueCueIDProperty));

      /// <summary>
      /// Changing this cue's own id means both comparisons have to be made again: against
      /// CurrentCueID for the Id highlight and change marker, and against SelectedCueID for the
      /// outer border. Unlike the CurrentCueID callback it does not update CueParamsCheckedList.
      /// </summary>
      private static void OnUniqueCueIDProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         if (CueParams.UniqueCueID == CueParams.CurrentCueID)
         {
            CueParams.AddHighlight(CueParams.idBorder);

            if (CueParams.CueChanges)
            {
               // The marker is appended to whatever text changesText already holds rather than
               // assigned.
               CueParams.changesText.Text += Char.ConvertFromUtf32(9830); //"♦"
            }
            else
            {
               CueParams.changesText.Text = "";
            }

         }
         else
         {
            CueParams.RemoveHighlight(CueParams.idBorder);
            CueParams.changesText.Text = "";
         }

         if (CueParams.UniqueCueID == CueParams.SelectedCueID)
         {
            // Use brush from resources to highlight
            // Brush extracted form App resouces
            CueParams.highlightBorder.BorderBrush = (SolidColorBrush)Application.Current.FindResource("HighlightBrush");
         }
         else
         {
            // Hide highlight by setting border to Transparent
            CueParams.highlightBorder.BorderBrush = Brushes.Transparent;
         }
      }

      // Unique ID of this cue (cannot be changed)
      public int UniqueCueID
      {
         get { return (int)GetValue(UniqueCueIDProperty); }
         set { SetValue(UniqueCueIDProperty, value); }
      }

      /// <summary>
      /// Defaults to false, so no marker shows until a change is flagged.
      /// </summary>
      public static readonly DependencyProperty CueChangesProperty = DependencyProperty.Register("CueChanges", typeof(bool), typeof(CueParams),
         new FrameworkPropertyMetadata(false, OnCueChangesProperty));

      /// <summary>
      /// The marker shows only when the flag is true and this cue is the current cue. Clearing the
      /// flag, or setting it on another cue, empties the text.
      /// </summary>
      private static void OnCueChangesProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;

         if (CueParams.CueChanges && CueParams.CurrentCueID == CueParams.UniqueCueID)
         {
            // Append with '♦' if changes have been made to the parameters since last assigned
            CueParams.changesText.Text += Char.ConvertFromUtf32(9830); //"♦"
         }
         else
         {
            CueParams.changesText.Text = "";
         }
      }

      // Flag set true if any parameters have changed since last assigned
      public bool CueChanges
      {
         get { return (bool)GetValue(CueChangesProperty); }
         set { SetValue(CueChangesProperty, value); }
      }

      /// <summary>
      /// Group, GroupActive, AllGroup and CurrentCuesGroupActive all send their current values to
      /// UpdateGroupColour, so a change to any one of them redraws the colour from all four.
      /// </summary>
      public static readonly DependencyProperty GroupActiveProperty = DependencyProperty.Register("GroupActive", typeof(bool), typeof(CueParams),
         new FrameworkPropertyMetadata(false, OnGroupActiveProperty));

      private static void OnGroupActiveProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         CueParams.UpdateGroupColour(CueParams.Group, CueParams.GroupActive, CueParams.AllGroup, CueParams.CurrentCuesGroupActive);
      }

      // Group active flag
      public bool GroupActive
      {
         get { return (bool)GetValue(GroupActiveProperty); }
         set { SetValue(GroupActiveProperty, value); }
      }

      public static readonly DependencyProperty SkipProperty = DependencyProperty.Register("Skip", typeof(bool), typeof(CueParams),
         new FrameworkPropertyMetadata(false, OnSkipProperty));

      /// <summary>
      /// Uses e.NewValue to highlight the Skip cell and record it in CueParamsCheckedList under
      /// CueElements.Skip, or to remove both.
      /// </summary>
      private static void OnSkipProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         if ((bool)e.NewValue)
         {
            CueParams.AddHighlight(CueParams.skipBorder);
            CueParamsCheckedList.CheckCueParam(CueParams.UniqueCueID, CueElements.Skip);
         }

         else
         {
            CueParams.RemoveHighlight(CueParams.skipBorder);
            CueParamsCheckedList.UncheckCueParam(CueParams.UniqueCueID, CueElements.Skip);
         }
      }

      // Flag set that indicates this cue cannot be played from front panel GO button
      public bool Skip
      {
         get { return (bool)GetValue(SkipProperty); }
         set { SetValue(SkipProperty, value); }
      }

      /// <summary>
      /// No default value is given, so it starts null and UpdateTriggerTime shows the zero
      /// placeholder with the LED off.
      /// </summary>
      public static readonly DependencyProperty TriggerTimeProperty = DependencyProperty.Register("TriggerTime", typeof(TimecodeInputActionEventArgs), typeof(CueParams),
         new FrameworkPropertyMetadata(OnTriggerTimeProperty));

      private static void OnTriggerTimeProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         CueParams.UpdateTriggerTime(CueParams.TriggerTime);
      }

      // Timecode Trigger Time string presented in font GUI
      public TimecodeInputActionEventArgs TriggerTime
      {
         get { return (TimecodeInputActionEventArgs)GetValue(TriggerTimeProperty); }
         set { SetValue(TriggerTimeProperty, value); }
      }

      /// <summary>
      /// Shown exactly as given; "000.00" stays on screen until a value is set, and no formatting
      /// is applied.
      /// </summary>
      public static readonly DependencyProperty FadeTimeProperty = DependencyProperty.Register("FadeTime", typeof(string), typeof(CueParams),
         new FrameworkPropertyMetadata("000.00", OnFadeTimeProperty));

      private static void OnFadeTimeProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         CueParams.SetElementText(CueParams.FadeTime, CueElements.Fade);
      }

      // Fade time string presented in font GUI
      public string FadeTime
      {
         get { return (string)GetValue(FadeTimeProperty); }
         set { SetValue(FadeTimeProperty, value); }
      }

      /// <summary>
      /// Shown exactly as given in the CueId cell; the default is "001.01".
      /// </summary>
      public static readonly DependencyProperty IDProperty = DependencyProperty.Register("ID", typeof(string), typeof(CueParams),
         new FrameworkPropertyMetadata("001.01", OnIDProperty));

      private static void OnIDProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         CueParams.SetElementText(CueParams.ID, CueElements.CueId);
      }

      // Cue ID string presented in font GUI
      public string ID
      {
         get { return (string)GetValue(IDProperty); }
         set { SetValue(IDProperty, value); }
      }

      /// <summary>
      /// Written into the SceneName cell; "Name" shows until a value is set.
      /// </summary>
      public static readonly DependencyProperty SceneNameProperty = DependencyProperty.Register("SceneName", typeof(string), typeof(CueParams),
         new FrameworkPropertyMetadata("Name", OnSceneNameProperty));

      private static void OnSceneNameProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         CueParams.SetElementText(CueParams.SceneName, CueElements.SceneName);
      }

      // Scene Name string presented in font GUI
      public string SceneName
      {
         get { return (string)GetValue(SceneNameProperty); }
         set { SetValue(SceneNameProperty, value); }
      }

      /// <summary>
      /// Starts null, which UpdateTransitionTime shows as the zero placeholder for the current
      /// frame rate.
      /// </summary>
      public static readonly DependencyProperty TransitionTimeProperty = DependencyProperty.Register("TransitionTime", typeof(Timecode), typeof(CueParams),
         new FrameworkPropertyMetadata(OnTransitionTimeProperty));

      private static void OnTransitionTimeProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         CueParams.UpdateTransitionTime(CueParams.TransitionTime);
      }

      // Timecode Auto Transition Time string presented in font GUI
      public Timecode TransitionTime
      {
         get { return (Timecode)GetValue(TransitionTimeProperty); }
         set { SetValue(TransitionTimeProperty, value); }
      }

      /// <summary>
      /// When true, UpdateGroupColour uses the blue "all group" colour and ignores Group and
      /// GroupActive.
      /// </summary>
      public static readonly DependencyProperty AllGroupProperty = DependencyProperty.Register("AllGroup", typeof(bool), typeof(CueParams),
         new FrameworkPropertyMetadata(false, OnAllGroupProperty));

      private static void OnAllGroupProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         CueParams.UpdateGroupColour(CueParams.Group, CueParams.GroupActive, CueParams.AllGroup, CueParams.CurrentCuesGroupActive);
      }

      // All Group flag
      public bool AllGroup
      {
         get { return (bool)GetValue(AllGroupProperty); }
         set { SetValue(AllGroupProperty, value); }
      }

      /// <summary>
      /// Only used while AllGroup is true, where it decides whether the group element is Selected.
      /// </summary>
      public static readonly DependencyProperty CurrentCuesGroupActiveProperty = DependencyProperty.Register("CurrentCuesGroupActive", typeof(bool), typeof(CueParams),
         new FrameworkPropertyMetadata(false, OnCurrentCuesGroupActiveProperty));

      private static void OnCurrentCuesGroupActiveProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         CueParams.UpdateGroupColour(CueParams.Group, CueParams.GroupActive, CueParams.AllGroup, CueParams.CurrentCuesGroupActive);
      }

      // Current Cues Group Active flag
      public bool CurrentCuesGroupActive
      {
         get { return (bool)GetValue(CurrentCuesGroupActiveProperty); }
         set { SetValue(CurrentCuesGroupActiveProperty, value); }
      }

      /// <summary>
      /// Index into ColourConstants.EditGroupLedColours; 0 or any index at or past the table's end
      /// shows the neutral colour.
      /// </summary>
      public static readonly DependencyProperty GroupProperty = DependencyProperty.Register("Group", typeof(int), typeof(CueParams),
         new FrameworkPropertyMetadata(0, OnGroupProperty));

      private static void OnGroupProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var CueParams = (CueParams)source;
         CueParams.UpdateGroupColour(CueParams.Group, CueParams.GroupActive, CueParams.AllGroup, CueParams.CurrentCuesGroupActive);
      }

      // Groups colour index from GroupCuesDialog
      public int Group
      {
         get { return (int)GetValue(GroupProperty); }
         set { SetValue(GroupProperty, value); }
      }


      // Create routed event for when new cue item is selected
      public static readonly RoutedEvent SelectedCueChangedEvent = EventManager.RegisterRoutedEvent("SelectedCueChanged", RoutingStrategy.Bubble,
         typeof(RoutedEventHandler), typeof(CueParams));

      /// <summary>
      /// A bubbling routed event, so an ancestor can handle SelectedCueChanged for every row in one
      /// place.
      /// </summary>
      public event RoutedEventHandler SelectedCueChanged
      {
         add { AddHandler(SelectedCueChangedEvent, value); }
         remove { RemoveHandler(SelectedCueChangedEvent, value); }
      }

      /// <summary>
      /// Sets Source to the cell passed in, which the handler can compare with the element a mouse
      /// click came from.
      /// </summary>
      private void RaiseSelectedCueChanged(object source)
      {
         var routedEvent = new RoutedEventArgs(SelectedCueChangedEvent)
                              {
                                 Source = source
                              };
         RaiseEvent(routedEvent);
      }
      #endregion

      #region ProjectMethods

      /// <summary>
      /// Redraws every cell from CueParamsCheckedList. Each cell except Id loses its covers and
      /// gets covers again for each bypass rule it falls under. It is then highlighted if it is the
      /// checked column or a checked param of this cue, and reset otherwise. A cell can pick up
      /// more than one cover; FadeTime gets two when both CrossFadeParams and FadeTime are
      /// bypassed. The next pass clears every cover because RemoveDisabledCover removes all Border
      /// children. The Id cell is skipped, so its current-cue highlight survives a redraw.
      /// </summary>
      public void UpdateParams()
      {
         //Look at current cue and its parameters
         //Change cueListView to reflect these parameters

         foreach (UIElement childElement in cueGrid.Children)
         {
            // Children that are not CueParamBorder cells, other than FilterBaseElement, are left
            // alone.
            var cueParam = childElement as CueParamBorder;
            if (cueParam != null && cueParam.BorderType != CueElements.Id)
            {
               // Always restore cue access
               RemoveDisabledCover((Border)childElement);

               // Always restore skip-button access
               if (cueParam.BorderType == CueElements.Skip)
               {
                  ((Border)childElement).IsHitTestVisible = true;
               }

               // categories yet to be restored
               if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.ActionParams))
               {
                  // A bypass on ActionParams covers the input actions, output actions and notes
                  // cells together.
                  if (cueParam.BorderType == CueElements.InputActions || cueParam.BorderType == CueElements.OutputActions || cueParam.BorderType == CueElements.Notes)
                  {
                     AddDisabledCover((Border)childElement);
                  }
               }

               if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.CrossFadeParams))
               {
                  // A bypass on CrossFadeParams covers the nine fade, crossfade and
                  // auto-transition cells listed here.
                  if (cueParam.BorderType == CueElements.FadeTime || cueParam.BorderType == CueElements.AutoTransitionFade || cueParam.BorderType == CueElements.CrossFadeFade || cueParam.BorderType == CueElements.CrossfadeTransition ||
                     cueParam.BorderType == CueElements.CrossFadePostDelay || cueParam.BorderType == CueElements.CrossFadeTrigger || cueParam.BorderType == CueElements.CrossFadeTriggerTime ||
                     cueParam.BorderType == CueElements.AutoTransitionTrigger || cueParam.BorderType == CueElements.AutoTransitionTriggerTime)
                  {
                     AddDisabledCover((Border)childElement);
                  }
               }

               // Other single categories still to be restored
               if (CueParamsCheckedList.BypassOnColumns.Contains(cueParam.BorderType))
               {
                  // A bypass on a cell's own type covers it. For Skip the cell also stops taking
                  // clicks, which undoes the hit-test enable set earlier in this pass.
                  AddDisabledCover((Border)childElement);

                  // Ensure that skip button always non-active
                  if (cueParam.BorderType == CueElements.Skip && CueParamsCheckedList.BypassOnColumns.Contains(CueElements.Skip))
                  {
                     ((Border)childElement).IsHitTestVisible = false;
                  }
               }

               // Catch hard-coded
               if (cueParam.BorderType == CueElements.Trigger && CueParamsCheckedList.BypassOnColumns.Contains(CueElements.Trigger))
               {
                  // The general rule above has already covered a bypassed Trigger cell, so this
                  // adds a second cover to it.
                  AddDisabledCover((Border)childElement);
               }

               // RemoveHighlight runs before each AddHighlight so repeated redraws do not pile up
               // stripes in one cell.
               if (CueParamsCheckedList.CheckedColumn == cueParam.BorderType)
               {
                  // Highlight the checked category
                  RemoveHighlight((Border) childElement);
                  AddHighlight((Border) childElement);
               }
               else if (CueParamsCheckedList.GetCheckedParam(UniqueCueID, cueParam.BorderType))
               {
                  // Highlight other flagged categories
                  RemoveHighlight((Border) childElement);
                  AddHighlight((Border) childElement);
               }
               else
               {
                  // Restore highlight
                  RemoveHighlight((Border) childElement);
                  // The Skip cell gets its default brushes set directly here as well;
                  // RemoveHighlight sets them only when the cell's child is a Grid.
                  if (cueParam.BorderType == CueElements.Skip)
                  {
                     ((Border)childElement).Background = (Brush)TryFindResource("CueBackgroundBrush");
                     ((Border)childElement).BorderBrush = (Brush)TryFindResource("CueBorderBrush");
                  }
               }
            }
            // A FilterBaseElement gets Row and Column 0 when EnableGain is bypassed, and otherwise
            // AssignerRegularity.Fifth and AutoSection.Seventh.
            if (childElement is FilterBaseElement)
            {
               // Gain category still to be restored
               if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.EnableGain))
               {
                  ((FilterBaseElement) childElement).Row = 0;
                  ((FilterBaseElement) childElement).Column = 0;
               }
               else
               {
                  ((FilterBaseElement) childElement).Row = PRIRORA.NetworkTypes.AssignerRegularity.Fifth;
                  ((FilterBaseElement) childElement).Column = PRIRORA.NetworkTypes.AutoSection.Seventh;
               }
            }
         }

         // Outside edit mode the LED is clear. In edit mode it is red when HotkeyList is bypassed
         // or is checked for this cue, and clear otherwise.
         if (editOn)
         {
            if (CueParamsCheckedList.BypassOnColumns.Contains(CueElements.HotkeyList))
            {
               hotkeyLed.Fill = (Brush)TryFindResource("LedOnRedBrush");
            }
            else if (CueParamsCheckedList.GetCheckedParam(UniqueCueID, CueElements.HotkeyList))
            {
               hotkeyLed.Fill = (Brush)TryFindResource("LedOnRedBrush");
            }
            else
            {
               hotkeyLed.Fill = Brushes.Transparent;
            }
         }
         else
         {
               hotkeyLed.Fill = Brushes.Transparent;
         }

         // Each progress cue id is the one stored by the last update of that bar, so the bars stay
         // consistent after a redraw.
         UpdateAutoTransitionProgress(autoTransitionProgressCueId);
         UpdateCrossfadeProgress(progressCueId);
         // The group colour is drawn again because the cover and highlight passes above do not
         // touch groupElement.
         UpdateGroupColour(Group, GroupActive, AllGroup, CurrentCuesGroupActive);

      }

      // return the cue param object as result of a search
      // (to be compared to mouse click source)
      public object GetBorderByType(CueElements borderType)      
      {
         Border result = null;
         foreach (UIElement childElement in cueGrid.Children)
         {
            if (childElement is CueParamBorder && ((CueParamBorder)childElement).BorderType == borderType)
            {
               return childElement;
            }
            if (childElement is FilterBaseElement && borderType == CueElements.EnableGain)
            {
               return childElement;
            }
         }
         return result;
      }

      /// <summary>
      /// Writes into the first TextBlock of the first cell of that type and stops. If no cell has
      /// the type, nothing changes.
      /// </summary>
      private void SetElementText(string text, CueElements element)
      {
         Grid grid = null;

         foreach (UIElement childElement in cueGrid.Children)
         {
            if (childElement is CueParamBorder && ((CueParamBorder)childElement).BorderType == element)
            {
               if (((CueParamBorder)childElement).Child is Grid)
               {
                  grid = ((CueParamBorder)childElement).Child as Grid;
               }

               // Received from Cuestore in form of HH:mm:ss:ff
               foreach (UIElement childSubElement in grid.Children)
               {
                  if (childSubElement is TextBlock)
                  {
                     // Get text element which dispays xx:xx:xx:xx
                     ((TextBlock)childSubElement).Text = text;
                     break;
                  }
               }
               break;
            }
         }
      }

      /// <summary>
      /// Removes all covers first. Only when enabled is requested and the element is not bypassed
      /// does the cell stay uncovered; otherwise one fresh cover is added.
      /// </summary>
      private void SetElementEnabled(CueElements element, bool enabled)
      {
         foreach (UIElement childElement in cueGrid.Children)
         {
            if (childElement is CueParamBorder && ((CueParamBorder)childElement).BorderType == element)
            {
               if (enabled && !CueParamsCheckedList.BypassOnColumns.Contains(element))
               {
                  RemoveDisabledCover((Border)childElement);
                  break;
               }

               // Hide element with shader and remove highight
               RemoveDisabledCover((Border)childElement);
               AddDisabledCover((Border)childElement);
               break;
            }
         }
      }

      /// <summary>
      /// Sets the state brush on every Ellipse inside the first Trigger cell's Grid.
      /// TryFindResource returns null for a missing key, which leaves the Ellipse with no fill.
      /// </summary>
      private void SetTriggerLed(TriggerLedState state)
      {
         Grid grid = null;

         foreach (UIElement childElement in cueGrid.Children)
         {
            if (childElement is CueParamBorder && ((CueParamBorder)childElement).BorderType == CueElements.Trigger)
            {
               // Received from Cuestore in form of Timecode
               if (((CueParamBorder)childElement).Child is Grid)
               {
                  grid = ((CueParamBorder)childElement).Child as Grid;
               }

               foreach (UIElement childSubElement in grid.Children)
               {
                  if (childSubElement is Ellipse)
                  {
                     switch (state)
                     {
                        case TriggerLedState.Armed:
                        {
                           ((Ellipse)childSubElement).Fill = (Brush)TryFindResource("LedOnGreenBrush");
                           break;
                        }

                        case TriggerLedState.Off:
                        {
                           ((Ellipse)childSubElement).Fill = (Brush)TryFindResource("LedOffBrush");
                           break;
                        }

                        case TriggerLedState.Fired:
                        {
                           ((Ellipse)childSubElement).Fill = (Brush)TryFindResource("LedOnRedBrush");
                           break;
                        }
                     }
                  }
               }
               break;
            }
         }
      }

      /// <summary>
      /// Formats the trigger timecode with the current frameRate and sets the LED. Armed takes
      /// priority and shows green; red is only for a one-shot trigger that has fired, and anything
      /// else is off. Armed and HasFired both true gives green.
      /// </summary>
      private void UpdateTriggerTime(TimecodeInputActionEventArgs trigger)
      {
         if (trigger != null)
         {
            // Calculate Timecode interms of framerate and send to GUI
            string stringTime = new TimeFromTimecode(frameRate, trigger.Timecode).ToString();

            SetElementText(stringTime, CueElements.Trigger);

            if (trigger.Armed)
            {
               SetTriggerLed(TriggerLedState.Armed);
            }
            else if (trigger.OneShot && trigger.HasFired)
            {
               SetTriggerLed(TriggerLedState.Fired);
            }
            else
            {
               SetTriggerLed(TriggerLedState.Off);
            }
         }
         else
         {
            if (frameRate.IsDropFrame)
            {
               SetElementText("00:00:00;00", CueElements.Trigger);
            }
            else
            {
               SetElementText("00:00:00:00", CueElements.Trigger);
            }

            SetTriggerLed(TriggerLedState.Off);
         }

      }

      // TimeCode time is a Timecode value(not a String rep)
      private void UpdateTransitionTime(Timecode time)   
      {
         if (time != null)
         {
            // Calculate Timecode interms of framerate and send to GUI
            string stringTime = new TimeFromTimecode(frameRate, time).ToString();

            SetElementText(stringTime, CueElements.Transition);
         }
         else
         {
            if (frameRate.IsDropFrame)
            {
               SetElementText("00:00:00;00", CueElements.Transition);
            }
            else
            {
               SetElementText("00:00:00:00", CueElements.Transition);
            }
         }
      }


      //Even if child is not in edit mode,change of group colour orders may need to be displayed
      //Change off colour behind Name and show whether active
      private void UpdateGroupColour(int group, bool groupActive, bool allGroup, bool currentCuesGroupActive)
      {
         // If All Group
         if (allGroup)
         {
            // AllGroup shows blue for both the normal and the checked brush, whatever Group is set
            // to.
            groupElement.ElementBrush = (SolidColorBrush)ColorConverter.Instance.Convert(LedColourType.LedOnBlue, typeof(SolidColorBrush), "SATURATED", CultureInfo.CurrentCulture);
            groupElement.ElementCheckedBrush = (SolidColorBrush)ColorConverter.Instance.Convert(LedColourType.LedOnBlue, typeof(SolidColorBrush), "SATURATED", CultureInfo.CurrentCulture);

            if (currentCuesGroupActive)
            {
               groupElement.State = BaseElementStates.Selected;
            }
            else
            {
               groupElement.State = BaseElementStates.Unselected;
            }
         }
         else
         {
            if (group == 0)
            {
               // Group 0 = white, and behaves as no group colour
               groupElement.ElementBrush = new SolidColorBrush(Colors.Gainsboro);
               groupElement.ElementCheckedBrush = new SolidColorBrush(Colors.Gainsboro);

               groupElement.State = BaseElementStates.Unselected; // anything except Selected, means stays unselected
            }
            else if(group < ColourConstants.EditGroupLedColours.Count)
            {
               LedColourType groupColour = ColourConstants.EditGroupLedColours[group];
               groupElement.ElementBrush = (SolidColorBrush)ColorConverter.Instance.Convert(groupColour, typeof(SolidColorBrush), "SATURATED", CultureInfo.CurrentCulture);
               groupElement.ElementCheckedBrush = (SolidColorBrush)ColorConverter.Instance.Convert(groupColour, typeof(SolidColorBrush), "SATURATED", CultureInfo.CurrentCulture);

               if (groupActive)
               {
                  groupElement.State = BaseElementStates.Selected;
               }
               else
               {
                  groupElement.State = BaseElementStates.Unselected;
               }
            }
            else
            {
               // Group 0 = white, and behaves as no group colour
               groupElement.ElementBrush = new SolidColorBrush(Colors.Gainsboro);
               groupElement.ElementCheckedBrush = new SolidColorBrush(Colors.Gainsboro);

               groupElement.State = BaseElementStates.Unselected; // anything except Selected, means stays unselected
            }
         }
      }

      /// <summary>
      /// Fills the three input slots in order from InputActions. For a MIDI action the key is the
      /// command name, with "-Armed" added when armed, looked up with TryGetValue so a command with
      /// no icon gives an empty slot. GPIO keys are among the ones LoadActionImages adds, so the
      /// indexer finds them. For example, [armed NoteOn, Gpio] gives "NoteOn-Armed", "Gpio" and an
      /// empty third slot.
      /// </summary>
      private void UpdateInputActionImages()
      {
         // actions can all have variable number
 
         int count = 0;
 
         foreach (Image actionImage in inputActionImages)
         {
            if (count >= InputActions.Length)
            {
               // replace with blank space to avoid null exception
               actionImage.Source = null;
            }
            else
            {
               // actionCommands type is InputActionEventArgs
               InputActionEventArgs inputAction = InputActions[count];
               // Any action that is neither MIDI nor GPIO leaves its slot empty.
               var midiHandler = inputAction as MidiInputActionEventArgs;
               if (midiHandler != null)
               {
                  string signalType = midiHandler.Message.GetCommand().ToString();
                  if (inputAction.Armed)
                  {
                     signalType += "-Armed";
                  }

                  BitmapImage loadRecord;
                  actionImage.Source = actionImages.TryGetValue(signalType, out loadRecord) ? loadRecord : null;
               }
               else if (inputAction is GpioInputActionEventArgs)
               {
                  string nextStat = "Gpio";
                  if (inputAction.Armed)
                  {
                     nextStat += "-Armed";
                  }

                  actionImage.Source = actionImages[nextStat];
               }
               else
               {
                  actionImage.Source = null;
               }
            }
            count++;
         }
      }

      /// <summary>
      /// The same mapping as UpdateInputActionImages, over nine output slots; output actions past
      /// the ninth are not shown.
      /// </summary>
      private void UpdateOutputActionImages()
      {
         // actions can all have variable number
 
         int count = 0;
 
         foreach (Image actionImage in outputActionImages)
         {
            if (count >= OutputActions.Length)
            {
               // replace with blank space to avoid null exception
               actionImage.Source = null;
            }
            else
            {
               // actionCommands type is OutputActionEventArgs
               OutputActionEventArgs inputAction = OutputActions[count];
               var midiHandler = inputAction as MidiOutputActionEventArgs;
               if (midiHandler != null)
               {
                  string signalType = midiHandler.Message.GetCommand().ToString();
                  if (inputAction.Armed)
                  {
                     signalType += "-Armed";
                  }

                  BitmapImage loadRecord;
                  actionImage.Source = actionImages.TryGetValue(signalType, out loadRecord) ? loadRecord : null;
               }
               else if (inputAction is GpioOutputActionEventArgs)
               {
                  string nextStat = "Gpio";
                  if (inputAction.Armed)
                  {
                     nextStat += "-Armed";
                  }

                  actionImage.Source = actionImages[nextStat];
               }
               else
               {
                  actionImage.Source = null;
               }
            }
            count++;
         }
      }


      /// <summary>
      /// Stores the id so UpdateParams can redraw the bar. Only the row whose UniqueCueID matches
      /// shows a value, 100 times the stored crossfade value (0.25 gives 25); every other row shows
      /// 0.
      /// </summary>
      public void UpdateCrossfadeProgress(int currentProgressCueId)
      {
         // This field is kept apart from the auto-transition one, so UpdateParams redraws each bar
         // for its own cue.
         progressCueId = currentProgressCueId;
         //Set bar display of current, only if applicale
         crossfadeProgress.Value = progressCueId == UniqueCueID ? 100d * CueParamsCheckedList.GetCrossfadeValue(UniqueCueID) : 0;
      }

      /// <summary>
      /// Works like UpdateCrossfadeProgress but uses the auto-transition value and its own stored
      /// id.
      /// </summary>
      public void UpdateAutoTransitionProgress(int currentProgressCueId)
      {
         autoTransitionProgressCueId = currentProgressCueId;

         //Set bar display of current
         autoTransitionProgress.Value = autoTransitionProgressCueId == UniqueCueID ? 100d * CueParamsCheckedList.GetAutoTransitionValue(UniqueCueID) : 0;
      }

      /// <summary>
      /// Adds a blurred rounded Rectangle at index 0 of the cell's Grid, so it is drawn beneath the
      /// cell's other children. Id cells use the green selected brushes and other CueParamBorder
      /// cells use the standard selected brushes. A Border that is not a CueParamBorder gets only
      /// the stripe, and nothing is added when the child is not a Grid.
      /// </summary>
      private void AddHighlight(Border border)
      {
         var stripe = new Rectangle();
         var window = new BlurEffect();
         stripe.RadiusX = 17;
         stripe.RadiusY = 17;

         // prevent actions on this child while in edit mode
         stripe.IsHitTestVisible = false;

         if (border is CueParamBorder)
         {
            if (((CueParamBorder)border).BorderType == CueElements.Id)
            {
               stripe.Fill = (Brush)TryFindResource("GreenButtonSelectedEffectBrush");
               border.Background = (Brush)TryFindResource("GreenButtonSelectedBrush");
               border.BorderBrush = (SolidColorBrush)TryFindResource("GreenButtonSolidBorderBrush");
            }
            else
            {
               stripe.Fill = (Brush)TryFindResource("ButtonSelectedEffectBrush");
               border.Background = (Brush)TryFindResource("ButtonSelectedBrush");
               border.BorderBrush = (SolidColorBrush)TryFindResource("HighlightBrush");
            }
         }

         window.Radius = 10;
         stripe.Effect = window;


         if (border.Child is Grid)
         {
            ((Grid)border.Child).Children.Insert(0, stripe);
         }
         // The margin applies even though it is set after the insert, because the property is read
         // at layout time.
         stripe.Margin = new Thickness(5, 5, 5, 5);

      }

      /// <summary>
      /// Removes every Rectangle in the cell's Grid, not only stripes added by AddHighlight, and
      /// resets the cell's brushes. They are gathered into a list first because changing Children
      /// while enumerating it throws.
      /// </summary>
      private void RemoveHighlight(Border border)
      {
         if (border.Child is Grid)
         {
            var stripes = new List<Rectangle>();
            foreach (UIElement childElement in ((Grid)border.Child).Children)
            {
               if (childElement is Rectangle)
               {
                  stripes.Add((Rectangle)childElement);
               }
            }

            // set all brushes back to the cue defaults
            border.Background = (Brush)TryFindResource("CueBackgroundBrush");
            border.BorderBrush = (Brush)TryFindResource("CueBorderBrush");

            foreach (Rectangle p in stripes)
            {
               ((Grid)border.Child).Children.Remove(p);
            }

            stripes.Clear();
         }
      }

      /// <summary>
      /// Inserts the cover at Count - 1, just under the Grid's last child, so that child stays
      /// drawn above the dimming at 0.7 opacity. The cover does not take clicks.
      /// </summary>
      private void AddDisabledCover(Border border)
      {
         var cover = new Border();
         cover.Background = (Brush)TryFindResource("DisabledBackgroundBrush");
         cover.BorderBrush = Brushes.Transparent;
         cover.IsHitTestVisible = false;
         cover.Opacity = 0.7;

         if (border.Child is Grid)
         {
            ((Grid)border.Child).Children.Insert(((Grid)border.Child).Children.Count - 1, cover);
         }
      }

      /// <summary>
      /// Removes every Border in the cell's Grid, which clears any number of covers at once, and
      /// resets the cell's brushes to the cue defaults.
      /// </summary>
      private void RemoveDisabledCover(Border border)
      {
         if (border.Child is Grid)
         {
            var borders = new List<Border>();
            foreach (UIElement childElement in ((Grid)border.Child).Children)
            {
               if (childElement is Border)
               {
                  borders.Add((Border)childElement);
               }
            }

            // set all brushes back to the cue defaults
            border.Background = (Brush)TryFindResource("CueBackgroundBrush");
            border.BorderBrush = (Brush)TryFindResource("CueBorderBrush");

            foreach (Border cover in borders)
            {
               ((Grid)border.Child).Children.Remove(cover);
            }

            borders.Clear();
         }
      }
      #endregion

      /// <summary>
      /// Carries the target control and value into the callback that the DropFrame setter posts.
      /// Apply writes the property on the dispatcher thread, and that write triggers
      /// OnDropFrameProperty when the value changes.
      /// </summary>
      private sealed class DropFrameSetter
      {
         public CueParams owner;
         public bool value;

         public void Apply(object state)
         {
            this.owner.SetValue(DropFrameProperty, value);
         }
      }
   }
}
