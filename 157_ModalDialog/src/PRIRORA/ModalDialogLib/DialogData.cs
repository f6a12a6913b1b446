using System;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using PRIRORA.Severity;
using System.Runtime.Serialization;
using System.Timers;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ModalDialogLib
{
    [DataContract]
    public class DialogListData
    {
        public DialogListData(Guid originatorGuid, int seqNo, List<DialogData> dialogDatas)
        {
            SourceId = originatorGuid;
            SeqNo = seqNo;
            // A null list becomes an empty one so Dialogs.Count in ToString and consumers never
            // hit null.
            Dialogs = dialogDatas ?? new List<DialogData>();
        }

        // Sequence number for order of messages sent by this sender
        [DataMember] public int SeqNo { get; private set; }

        // ID of the sender
        [DataMember] public Guid SourceId { get; private set; }

        // List of all dialogs
        [DataMember] public List<DialogData> Dialogs { get; private set; }

        // ToString()
        public override string ToString()
        {
            return String.Format("Source ID={0} Seq={1} count={2}", SourceId, SeqNo, Dialogs.Count);
        }
    }

    [DataContract]
    public class DialogResponseData
    {
        // Construcotr
        public DialogResponseData(Guid guid, ResponseType type, string response = "")
        {
            DialogId = guid;
            Type = type;
            ResponseString = response;
        }

        // Assign Guid
        [DataMember] public Guid DialogId { get; private set; }

        // get/set ResponseType
        [DataMember] public ResponseType Type { get; private set; }

        // Response string
        [DataMember] public string ResponseString { get; private set; }

        // ToString()
        public override string ToString()
        {
            return $"Type={Type} message='{ResponseString}' DialogID={DialogId}";
        }
    }

    public class DialogResponseDataEventArgs : EventArgs
    {
        public DialogResponseDataEventArgs(DialogResponseData data)
        {
            ResponseData = data;
        }

        public DialogResponseData ResponseData { get; private set; }
    }

    /// <summary>
    /// Used to describe the details of a dialog. The fields within this class can be modified as long as the dialog is not showing.
    /// In case of a user-prompt the Response field will contain the user prompt response when received on the client.
    /// The WaitForResponse() and/or OnResponseReceived can be used to halt processing until the response is received.
    /// Note: Response will be available for any dialog type even if user-prompt isn't used.
    ///       In this case it contains the Type=ButtonPressed to denote the user closed the dialog.
    /// </summary>
    public class RequestData
    {
        public RequestData(DialogType type, string titleText, string bodyText)
            : this(type, titleText, bodyText, new List<ComponentType>())
        {
            // Redundant with the chained constructor, which already sets both scopes to
            // LocalNetworkGroup.
            DialogDisplayScope = ButtonDisplayScope = NetworkDisplayScope.LocalNetworkGroup;
        }

        public RequestData(DialogType type, string titleText, string bodyText, List<ComponentType> targetApps)
        {
            Initialize(type, titleText, bodyText, targetApps);
            DialogDisplayScope = ButtonDisplayScope = NetworkDisplayScope.LocalNetworkGroup;
        }

        public RequestData(
            DialogType type, string titleText, string bodyText, NetworkDisplayScope netScope, List<ComponentType> targetApps) : this(type, titleText, bodyText, targetApps)
        {
            // Runs after the chained constructor, so the given scope replaces the LocalNetworkGroup
            // default.
            DialogDisplayScope = ButtonDisplayScope = netScope;
        }

        public RequestData(DialogType type, string titleText, string bodyText, List<string> ipAddressList)
            : this(type, titleText, bodyText, new List<ComponentType>())
        {
            // Both scopes become IpAddressSpecific; IpAddressList is only consulted under that scope
            // and may be null.
            DialogDisplayScope = ButtonDisplayScope = NetworkDisplayScope.IpAddressSpecific;
            IpAddressList = ipAddressList;
        }

        public RequestData(DialogType type, string titleText, string bodyText, List<string> ipAddressList, List<ComponentType> targetApps)
            : this(type, titleText, bodyText, targetApps)
        {
            DialogDisplayScope = ButtonDisplayScope = NetworkDisplayScope.IpAddressSpecific;
            IpAddressList = ipAddressList;
        }

        private void Initialize(
            DialogType type, 
            string titleText, 
            string bodyText,
            List<ComponentType> targetApps)
        {
            DialogId = Guid.Empty;
            DialogType = type;
            // Only user prompts get an OK button by default; every other type starts with no
            // buttons.
            ButtonType = (type == DialogType.UserPrompt) ? UserPromptButtonType.Ok : UserPromptButtonType.None;
            TitleText = titleText;
            BodyText = bodyText;
            // Placeholder response with an empty id and ResponseType.None until SetResponse
            // replaces it.
            Response = new DialogResponseData(Guid.Empty, ResponseType.None);
            // SetResponse is subscribed first, so replacing OnResponseReceived with = instead of
            // += drops it and WaitForResponseData never returns early.
            OnResponseReceived += SetResponse;
            TargetApps = targetApps ?? new List<ComponentType>();
        }

        // Get the DialogType
        public DialogType DialogType { get; private set; }

        // Get/set the dialog ID
        public Guid DialogId { get; set; }

        // The network display scope of the dialog to display
        public NetworkDisplayScope DialogDisplayScope {
            get;
            set;
        }

        // Get/set the user prompt button type
        public UserPromptButtonType ButtonType { get; set; }

        // The network display scope of the button positition.
        public NetworkDisplayScope ButtonDisplayScope
        {
            get;
            private set;
        }

        // can be null, only used when DialogDisplayScope or ButtonDisplayScope is IpAddressSpecific
        public List<string> IpAddressList { get; private set; }

        // can be null, default to no app targeting if null
        // may be empty list, default to no app targeting if empty list
        public List<ComponentType> TargetApps { get; private set; }

        // Get/set the title text
        public string TitleText { get; set; }

        // Get/set the body text
        public string BodyText { get; set; }

        // Get/set the current progress (0=0% - 1.0=100%)
        public float Progress { get; set; }

        // Get/set the callback delegate for when a response is received from the user
        public DialogResponse OnResponseReceived { get; set; }

        // Get the response to the dialog
        public DialogResponseData Response { get; private set; }

         // Used to wait for the DialogResponseData to be received.
        // A response may not be received if the dialog is hidden instead of responded to by the user.
        private readonly System.Threading.AutoResetEvent m_event = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// The default of -1 waits forever; returns false on timeout. The AutoResetEvent releases
        /// one waiter per response and then resets itself.
        /// </summary>
        public bool WaitForResponseData(int milliSec = -1)
        {
            return m_event.WaitOne(milliSec);
        }
 
        // Callback function invoked from ModalDialogManager when dialog response received
        private void SetResponse(DialogResponseData responseData)
        {
            Response = responseData;
            m_event.Set();
        }

        /// <summary>
        /// Gets the list of ComponentType apps for openning a blocking menu window.
        /// </summary>
        /// <returns>A list of ComponentType enums</returns>
        public static List<ComponentType> SetupMenuAppComponents()
        {
            // Broadcast-family builds also block the SetupMenu app as well as FrontPanel.
            if (Options.Options.IsBroadcastFamily)
                return new List<ComponentType>() { ComponentType.FrontPanel, ComponentType.SetupMenu };
            return new List<ComponentType>() { ComponentType.FrontPanel };
        }
        /// <summary>
        /// Gets an empty list of ComponentType apps, which targets all apps.
        /// </summary>
        /// <returns>A list of ComponentType enums</returns>
        public static List<ComponentType> AllAppComponents()
        {
            // An empty list means no targeting; IsTargetedToComponent returns true for every
            // component.
            return new List<ComponentType>();
        }
        public override string ToString()
        {
            return $"ID={DialogId} type={DialogType} Title={TitleText}";
        }

    }

    [DataContract]
    public class DialogData
    {
        /// <summary>
        /// A constructor specifically for copying an "other".
        /// </summary>
        public DialogData(DialogData other)
        {
            SourceId = other.SourceId;
            DialogId = other.DialogId;
            Component = other.Component;
            CreationTime = other.CreationTime;
            CreationIpAddress = other.CreationIpAddress;
            CreationNetworkGroupName = other.CreationNetworkGroupName;
            DialogType = other.DialogType;
            DialogDisplayScope = other.DialogDisplayScope;
            // The list references are shared with other, not copied, so changing one changes the
            // other.
            TargetApps = other.TargetApps;
            ButtonType = other.ButtonType;
            ButtonDisplayScope = other.ButtonDisplayScope;
            IpAddressList = other.IpAddressList;
            TitleText = other.TitleText;
            BodyText = other.BodyText;
            Progress = other.Progress;
        }

        /// <summary>
        /// A constructor for the standard request.
        /// </summary>
        public DialogData(RequestData requestData, ClientIdentification clientIdentData, DateTime creationTime)
        {
            SourceId = clientIdentData.ClientGuid;
            DialogId = requestData.DialogId;
            Component = clientIdentData.CompType;
            CreationTime = creationTime;
            CreationIpAddress = clientIdentData.IpAddr;
            CreationNetworkGroupName = clientIdentData.NetworkGroupName;
            DialogType = requestData.DialogType;
            DialogDisplayScope = requestData.DialogDisplayScope;
            // TargetApps and IpAddressList share the RequestData's lists rather than copying them.
            TargetApps = requestData.TargetApps;
            ButtonType = requestData.ButtonType;
            ButtonDisplayScope = requestData.ButtonDisplayScope;
            IpAddressList = requestData.IpAddressList;
            TitleText = requestData.TitleText;
            BodyText = requestData.BodyText;
            Progress = requestData.Progress;
        }

        // Assign ID for the source of the DialogControl (app on the control machine)
        [DataMember] public Guid SourceId { get; private set; }

        // Assign ID for this dialog
        [DataMember] public Guid DialogId { get; private set; }

        // get/set ComponentType: Type of app viewing the dialog (ProctorLT, ClientAgent, ...)
        [DataMember] public ComponentType Component { get; private set; }

        // Creation time
        [DataMember] public DateTime CreationTime { get; private set; }

        // IP Address of the source of the dialog (and of the SourceId)
        [DataMember] public string CreationIpAddress { get; private set; }

        // The name of the network the display scope above is related to
        [DataMember] public string CreationNetworkGroupName { get; private set; }

        // Get the DialogType
        [DataMember] public DialogType DialogType { get; private set; }

        // The network display scope of the dialog to display
        [DataMember] public NetworkDisplayScope DialogDisplayScope { get; private set; }

        // The target of the apps of the dialog to display
        [DataMember] public List<ComponentType> TargetApps { get; private set; }

        // get/set if the close button should be shown/hidden
        [DataMember] public UserPromptButtonType ButtonType { get; private set; }

        // The network display scope of the button positition.
        [DataMember]
        public NetworkDisplayScope ButtonDisplayScope
        {
            get; 
            private set;
        }

        // can be null, only used when IpAddressSpecific scope
        [DataMember] public List<string> IpAddressList { get; private set;  }

        // get/set the title text
        [DataMember] public string TitleText { get; set; }

        // get/set the body text
        [DataMember] public string BodyText { get; set; }

        // get/set the current progress (0=0% - 1.0=100%)
        [DataMember] public float Progress { get; set; }

        public bool IsTargetedToComponent(ComponentType comp)
        {
            // An empty TargetApps list matches any component; a null list would throw here.
            return TargetApps.Contains(comp) || !TargetApps.Any();
        }

        // ToString()
        public override string ToString()
        {
            return $"src=[{CreationIpAddress}-{Component}]:id={DialogId}:{TitleText}:{DialogType}:{Progress}";
        }
    }

    public class DisplayData
    {
        public DisplayData(DialogData dialogData) 
        {
            DataId = dialogData.DialogId;
            Type = dialogData.DialogType;
            ButtonType = dialogData.ButtonType;
            TitleText = dialogData.TitleText;
            BodyText = dialogData.BodyText;
            Progress = dialogData.Progress;
        }

        public DisplayData(DisplayData d)
        {
            DataId = d.DataId;
            Type = d.Type;
            ButtonType = d.ButtonType;
            HideButtons = d.HideButtons;
            TitleText = d.TitleText;
            BodyText = d.BodyText;
            Progress = d.Progress;
        }

        public Guid DataId { get; private set; }

        public DialogType Type { get; private set; }

        public UserPromptButtonType ButtonType { get; private set; }

        public bool HideButtons { get; set; }

        // get/set the title text
        public string TitleText { get; private set; }

        // get/set the body text
        public string BodyText { get; private set; }

        // get/set the current progress (0=0% - 1.0=100%)
        public float Progress { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}:{3}", TitleText, BodyText, Type, Progress);
        }

    }

    /// <summary>
    /// Provides basic Access to Modal Dialogs. This class should be subclassed by platform specific classes which
    /// maintain and control the actual ModalDialog window.  This subclasses should only be initialized on the
    /// master control of each package (VS, COS, TDE). All requests for a ModalDialogBase window from the shared code should
    /// be directed to ModalDialogWindow.Instance
    /// </summary>
    public abstract class DispatcherModalDialogDisplay : IModalDialogDisplay
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DispatcherModalDialogDisplay", SourceLevels.Warning);

        // There will only be one instance of the dialog, stored in this wrapper, while it is displayed
        protected class DataWrapper
        {
            // constructor
            public DataWrapper(IDialog dialog, DisplayData data)
            {
                m_dialog = dialog;
                Data = data;
            }
            // This is the actual dialog window that can be up once per process
            public IDialog Dialog
            {
                get { return m_dialog; }
            }
            private readonly IDialog m_dialog;

            // Wraps the data that the dialog window is displaying
            public DisplayData Data
            {
                get;
                set;
            }
        }

        // This is a wrapper class around the actual there will only be one instance of the dialog, stored in this wrapper, while it is displayed
        private readonly Dispatcher m_dispatcher;
        private DataWrapper m_dataWrapper;

        public event DialogStatusChangeEventHandler DialogStatusChange;
        public event EventHandler<DialogResponseDataEventArgs> ResponseCallback;
        public event EventHandler DialogOpening;

        protected abstract DataWrapper CreateDialogDisplayWrapper(DisplayData displayData);
        protected abstract bool AppDisplayShowing();

        protected DispatcherModalDialogDisplay(Dispatcher dispatcher)
        {
            m_dispatcher = dispatcher;
        }

        // Requests that the specified dialog be opened (or updated if it is already showing)
        void IModalDialogDisplay.Display(DisplayData dialogData)
        {
            // Passes a copy so later changes by the caller do not affect the data queued for the
            // UI thread.
            m_dispatcher.BeginInvoke(new Action<DisplayData>(InternalOpenDialog), new DisplayData(dialogData));
        }

        // Requests that the specified dialog be closed (if it is current showing)
        void IModalDialogDisplay.Hide(Guid gui)
        {
            // using Application Idle is now required so this will occur after later logic in this method AND after any open dialog requests.
            m_dispatcher.BeginInvoke(new Action<Guid>(InternalCloseDialog), DispatcherPriority.ApplicationIdle, gui);
        }

        private void InternalOpenDialog(DisplayData displayData)
        {
            // if there is a dialog currently showing
            if (m_dataWrapper != null)
            {
                // if the dialog is a different one, then close the current one and launch the dialog requested
                if (m_dataWrapper.Data.DataId != displayData.DataId)   
                {
                    // close the current dialog
                    InternalCloseDialog(m_dataWrapper.Data.DataId);
                    // and open the requested dialog
                    CreateAndDisplayDialog(displayData);
                }
                    // same dialog is already displayed, so just update it
                else
                {
                    UpdateAndDisplayDialog(displayData);
                }
            }
                // if no dialog is currently showing, then just open the dialog requested
            else
            {
                CreateAndDisplayDialog(displayData);
            }
        }

        private void CreateAndDisplayDialog(DisplayData displayData)
        {
            try
            {
                // Assigned before the dialog opens so that a close or update that re-enters during
                // OpenDialog can find this wrapper.
                m_dataWrapper = CreateDialogDisplayWrapper(displayData);
 
                // before opening the dialog, verify that the app can be displayed if it is hidden
                RaiseDialogOpeningEvent();

                m_dataWrapper.Dialog.ResponseCallback += OnDialogResponseCallback;
                RaiseDialogStatusChangeEvent(displayData);
                // Code after this line only runs once OpenDialog returns; OnDialogShowEnded is
                // skipped if it throws.
                m_dataWrapper.Dialog.OpenDialog();

                OnDialogShowEnded();
            }
            catch(Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "OpenDialog threw: {0}", ex);
                if (m_dataWrapper != null && m_dataWrapper.Data.DataId == displayData.DataId && !m_dataWrapper.Dialog.DialogShowing)
                {
                    m_dataWrapper.Dialog.ResponseCallback -= OnDialogResponseCallback;
                    m_dataWrapper = null;
                }
            }
            finally
            {
                // Always reports null, whether opening succeeded or failed, to signal that no
                // dialog is displayed.
                RaiseDialogStatusChangeEvent(null);
            }
        }

        private void UpdateAndDisplayDialog(DisplayData displayData)
        {
            if (m_dataWrapper != null)
            {
                m_dataWrapper.Data = displayData;
                // The data is saved even when the window is not showing, so the stored copy stays
                // current.
                if (m_dataWrapper.Dialog.DialogShowing)
                {
                    m_dataWrapper.Dialog.UpdateDialog(m_dataWrapper.Data);
                }
            }
        }

        // Callback to close any currently open dialog
        private void InternalCloseDialog(Guid gui)
        {
            if (m_dataWrapper != null)
            {
                // A close for any id other than the one on screen is ignored, so a stale hide
                // cannot close a newer dialog.
                if (m_dataWrapper.Data.DataId == gui)
                {
                    // Unsubscribed before CloseDialog so a response raised while closing is not
                    // forwarded.
                    m_dataWrapper.Dialog.ResponseCallback -= OnDialogResponseCallback;
                    m_dataWrapper.Dialog.CloseDialog();
                    m_dataWrapper = null;
                }
                // this can occurr if a dialog with $id1 is open and you receive a close dialog request for $id2
                else
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "CloseDialog cannot close the dialog with this Id {0}", gui);
                }
            }
        }

        protected void OnDialogResponseCallback(object sender, DialogResponseDataEventArgs e)
        {
            try
            {
                // Exceptions from subscribers are logged and swallowed so the dialog's own event
                // source is not disrupted.
                ResponseCallback?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"OnDialogResponseCallback threw {ex}");
            }
        }

        private void RaiseDialogStatusChangeEvent(DisplayData data)
        {
            try
            {
                // Subscribers receive a copy, so changes they make do not reach the wrapper's
                // data.
                var ddata = (data != null) ? new DisplayData(data) : null; // copy data
                DialogStatusChange?.Invoke(ddata);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"OnDialogResponseCallback threw {ex}");
            }
        }

        private void RaiseDialogOpeningEvent()
        {
            try
            {
                DialogOpening?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"OnDialogOpening threw {ex}");
            }
        }

        // Overridable methods - for device-specific implementations

        protected virtual void OnDialogShowEnded() { }
    }

}
