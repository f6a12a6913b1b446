namespace PRIRORA.ViewModel.StatusMessage
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using PRIRORA.AssignerLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UIFramework;
    using PRIRORA.UtilsLib;
    
    
    /// <summary> The view model for an item in the status message list. </summary>
    public class StatusMessageItemViewModel
        : ViewModel
    {        
        MsgDisplayType displayType;
        int durationInSecs;
        readonly string text;
        readonly Type messageType;
        EventHandler messageAcknowledged;        
        readonly long timestampTicks;
        readonly Guid id;
        
        
        /// <summary> Constructor. </summary>
        /// <param name="eventArgs"> The message event data. </param>
        public StatusMessageItemViewModel(MsgEventArgs eventArgs)
            : this(
                eventArgs.Timestamp, 
                string.Concat(MsgPrefix.GetMsgPrefix(eventArgs), eventArgs.Message),
                eventArgs.GetType(),
                eventArgs.Duration,
                eventArgs.Id)
        {
        }


        /// <summary> Constructor. </summary>
        public StatusMessageItemViewModel(
            DateTime timestamp,
            string text,
            Type messageType,
            NetworkTypes.MsgAssignerArgs.StatusMessageDuration duration,
            Guid id)
        {
            // The timestamp is fixed into the text once here, so Text never changes afterwards
            // even if the duration is later altered.
            this.text = string.Concat(timestamp.ToLongTimeString(), " - ", text);
            this.messageType = messageType;
            // A duration of zero seconds is what marks the message as persistent; see
            // IsPersistent.
            this.durationInSecs = StatusMessageDurationHelper.GetDurationInSeconds(duration);
            this.id = id;
            this.timestampTicks = timestamp.Ticks;
            // DisplayType must be computed at construction because its setter only raises a change
            // when the value differs from the current one.
            this.UpdateDisplay();
        }


        /// <summary> The message text. </summary>
        public string Text
        {
            get { return this.text; }
        }


        /// <summary> Gets the message event type. </summary>
        /// <value> messageType of message. </value>
        public Type MessageType
        {
            get { return this.messageType; }
        }


        /// <summary> Occurs when message acknowledged. </summary>
        public event EventHandler MessageAcknowledged
        {
            // Explicit accessors over a private delegate field let AcknowledgeEntry raise the
            // event directly through that field.
            add { this.messageAcknowledged = (EventHandler)Delegate.Combine(this.messageAcknowledged, value); }
            remove { this.messageAcknowledged = (EventHandler)Delegate.Remove(this.messageAcknowledged, value); }
        }


        /// <summary> Gets a value indicating whether this object is persistent. </summary>
        /// <value> true if this object is persistent, false if not. </value>
        public bool IsPersistent
        {
            // Zero seconds means the message stays until acknowledged, so it is shown as Attention
            // rather than by its event type.
            get { return this.durationInSecs == 0; }
        }


        /// <summary> Gets the timestamp ticks. </summary>
        /// <value> The message timestamp in Ticks. </value>
        public long TimestampTicks
        {
            get { return this.timestampTicks; }
        }

        /// <summary> Gets or sets the duration in seconds. </summary>
        /// <value> The duration in seconds for displaying the message on the status bar. </value>
        public int DurationInSecs
        {
            get { return this.durationInSecs; }
            set 
            {
                // The display type only depends on whether the duration is zero, so it is
                // recomputed only when a value crosses that boundary, for example 0 to 5 but not 5
                // to 10.
                bool update = (this.durationInSecs == 0) != (value == 0);
                this.durationInSecs = value;
                if (update)
                    this.UpdateDisplay();
            }
        }


        /// <summary> Gets or sets the display type. </summary>
        /// <value> The display type. </value>
        public MsgDisplayType DisplayType
        {
            get { return this.displayType; }
            private set 
            {
                // The equality check means no PropertyChanged is raised when the display type is
                // unchanged.
                if (value != this.displayType)
                {
                    this.displayType = value;
                    this.OnPropertyChanged("DisplayType");
                }
            }
        }


        /// <summary> Gets the message ID. </summary>
        public Guid Id
        {
            get { return this.id; }
        }


        /// <summary> Acknowledge the message as a user could do by clicking on it. </summary>
        public void AcknowledgeEntry()
        {
            // Acknowledging a message that is not persistent does nothing and raises no event.
            if (this.IsPersistent)
            {                
                // Giving the message a non-zero duration clears its persistent state, which turns
                // the display type away from Attention; this must happen before the event so
                // handlers see the message as no longer persistent.
                this.DurationInSecs = StatusMessageDurationHelper.GetDefaultMessgeDurationInSeconds();
                // The handler is read from the field at each use, so a handler removed between the
                // check and the call is a race the caller must avoid.
                if (this.messageAcknowledged != null)
                    this.messageAcknowledged(this, EventArgs.Empty);
            }
        }


        /// <summary> Update the controls. </summary>
        void UpdateDisplay()
        {
            this.DisplayType = this.GetMessageDisplayType();
        }        
    }


    /// <summary>
    /// Persistence is tested first, so a persistent error still shows as Attention rather than
    /// Error.
    /// </summary>
    public static class StatusMessageItemViewModelExtensions
    {
        /// <summary> Gets the display type of the message based on its event type. </summary>
        /// <returns> The display type of the message. </returns>
        public static MsgDisplayType GetMessageDisplayType(this StatusMessageItemViewModel vm)
        {
            if (vm.IsPersistent)
                return MsgDisplayType.Persistent;

            // Exact type comparison is used, so a subclass of one of these event types falls
            // through to Audit.
            if (vm.MessageType == typeof(ErrorMsgEventArgs))
                return MsgDisplayType.Error;
            else if (vm.MessageType == typeof(WarningMsgEventArgs))
                return MsgDisplayType.Warning;
            else if (vm.MessageType == typeof(DebugMsgEventArgs))                
                return MsgDisplayType.Debug;
            else if (vm.MessageType == typeof(DebugErrorMsgEventArgs))                
                return MsgDisplayType.DebugError;
            else
                return MsgDisplayType.Default;
        }
    }


    /// <summary> The view model for the status message banner on the top of the main window and its
    /// status log. Sets itself as the default message display.   </summary>
    public class StatusMessageListDisplayViewModel
        : StatusMessageListViewModel,
        IUserMessageDisplay
    {
        // ---------------------------------------------------------------------------

        private class ReceivingControl
            : AssignerControl
        {
            // ---------------------------------------------------------------------------

            public ReceivingControl(
                string name)
            : base(name, AssignerRegularity.NotSet, 0, 0)
            {
            }


            // ---------------------------------------------------------------------------

            public override void Display(ValueEventArgs e)
            {
            }


            // ---------------------------------------------------------------------------

            public override void Prepare(PrepareEventArgs e)
            {
            }
        }

        /// <summary>
        /// Holds the single instance; the private constructor also sets it, so later constructions
        /// return before registering again.
        /// </summary>
        private static StatusMessageListDisplayViewModel m_theStatusMessageListDisplayViewModel;

        readonly AssignerControl receivingControl
            = new ReceivingControl("StatusBarListReceivingControl");

        ///-----------------------------------------------------------------------------

        private StatusMessageListDisplayViewModel()
        {
            // This is a singleton class that we can only construct once.
            if (m_theStatusMessageListDisplayViewModel != null) return;

            // Set this as the default message display
            if (global::Options.Options.IsLiveFamily) this.receivingControl.SetDefaultMessageDisplay(this);

            // Recording the instance here as well as in TheInstance means the guard at the top of
            // the constructor catches any second construction.
            m_theStatusMessageListDisplayViewModel = this;
        }

        // -----------------------------------------------------------------------------

        private static SeverityTraceSource s_trace = new SeverityTraceSource("StatusBarListVM");

        ///-----------------------------------------------------------------------------

        public static StatusMessageListDisplayViewModel TheInstance
        {
            get
            {
                // Lazy creation with no locking, so the first access is expected to come from a
                // single thread.
                if (m_theStatusMessageListDisplayViewModel != null)
                    return m_theStatusMessageListDisplayViewModel;

                // Create the singleton instance
                return m_theStatusMessageListDisplayViewModel
                    = new StatusMessageListDisplayViewModel();
            }
        }

        #region IUserMessageDisplay Members

        ///-----------------------------------------------------------------------------

        void IUserMessageDisplay.DisplayUserMessage(MsgEventArgs e)
        {
            // Outside development mode debug and debug error messages are dropped before they are
            // traced or shown.
            if (!ProcessUtil.IsInDevelopmentMode)
            {
                // Filter out debug messages when not in development mode. 
                if (e is DebugMsgEventArgs || e is DebugErrorMsgEventArgs)
                    return;
            }

            // Log that the user message has arrived at the view model.
            s_trace.TraceEvent(TraceEventType.Verbose, 0,
                        "Status bar list adding to status list the message \"{0}\"", 
                        e.Message);

            // Display the message in the display area for the banner and for the list.
            var ack = e as AcknowledgeMsgEventArgs;
            // An acknowledgement carries the Id of an earlier persistent message and is never
            // added to the list itself.
            if (ack != null)
            {
                // The message is an acknowledgement - acknowledge the previously displayed persistent message.            
                this.UpdateUI(() => this.AcknowledgePersistentMessage(ack), false);
            }
            else
            {
                // Both the add and the acknowledgement go through UpdateUI because the list is
                // bound to the view and may only be changed there.
                this.UpdateUI(() => this.AddNewMessage(new StatusMessageItemViewModel(e)), false);
            }
        }

        // -----------------------------------------------------------------------------
        
        private EventHandler statusWindowOpened;

        public event EventHandler StatusWindowOpened
        {
            add { this.statusWindowOpened = (EventHandler)Delegate.Combine(this.statusWindowOpened, value); }
            remove { this.statusWindowOpened = (EventHandler)Delegate.Remove(this.statusWindowOpened, value); }
        }

        /// <summary>
        /// Raises StatusWindowOpened for the subscribers; with none attached it does nothing.
        /// </summary>
        public void OnStatusWindowOpened()
        {
            if (this.statusWindowOpened != null)
                this.statusWindowOpened(this, new EventArgs());
        }


        #endregion
    }


    /// <summary> The view model for the status message list. </summary>
    public class StatusMessageListViewModel
        : ViewModel
    {
        ObservableCollection<StatusMessageItemViewModel> messageList;
        /// <summary>
        /// Tracks the Ids already in the list so duplicates are rejected in constant time instead
        /// of scanning the collection.
        /// </summary>
        readonly HashSet<Guid> messageListIds = new HashSet<Guid>();


        /// <summary> Constructor. </summary>
        public StatusMessageListViewModel()
        {
            this.messageList = new ObservableCollection<StatusMessageItemViewModel>();
        }


        // -----------------------------------------------------------------------------
        
        static SeverityTraceSource s_trace = new SeverityTraceSource("StatusMessageListViewModel", 
            SourceLevels.Information);
        


        /// <summary> Gets the message list. </summary>
        /// <value> The message list as a collection of banner messages. </value>
        public ObservableCollection<StatusMessageItemViewModel> MessageList
        {
            get { return this.messageList; }
            // Replacing the collection does not reset messageListIds and raises no
            // PropertyChanged, so both must be kept consistent by the caller.
            set { this.messageList = value; }
        }

        /// <summary> Inserts the message at the beginning of the message collection. </summary>     
        public void AddNewMessage(StatusMessageItemViewModel message)
        {
            // A message whose Id is already present is ignored, so the same message delivered
            // twice appears only once.
            if (this.messageListIds.Contains(message.Id))
            {
                // Only sync source messages are traced here, both as duplicates and as new
                // entries, to keep the log small.
                if (message.Text.IndexOf("sync source", StringComparison.OrdinalIgnoreCase) >= 0)
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Duplicate message: {0}, id: {1}", message.Text, message.Id);
                
                return;
            }

            if (message.Text.IndexOf("sync source", StringComparison.OrdinalIgnoreCase) >= 0)
                s_trace.TraceEvent(TraceEventType.Information, 0, "Updating message list: {0}, id: {1}", message.Text, message.Id);

            // Inserting at index zero keeps the newest message first for the banner and the log.
            this.messageList.Insert(0, message);
            
            this.messageListIds.Add(message.Id);
        }


        /// <summary> Acknowledge the specified persistent message. </summary>
        /// <param name="e"> The message event data. </param>
        public void AcknowledgePersistentMessage(AcknowledgeMsgEventArgs e)
        {
            // The first match by Id is acknowledged; with no match the acknowledgement is silently
            // ignored.
            StatusMessageItemViewModel message
                = this.MessageList.FirstOrDefault(x => x.Id.Equals(e.Id));

            if (message != null)
                message.AcknowledgeEntry();
        }

    }
}
