/*
 * Describes one dialog request (type, texts, progress, which nodes and apps show it, which buttons
 * are offered) and lets one thread wait for the reply to it. Every constructor runs InitDialog,
 * which resets the fields and attaches HandleResponse to the OnResponseReceived delegate. When
 * that delegate is invoked with a DialogResponseData, HandleResponse stores it in Response and
 * signals an AutoResetEvent. RebuildImage blocks on that event, so a caller reads Response after
 * RebuildImage returns true.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.ModalDialogLib;

namespace PRIRORA.ModalDialogLib
{
    public class AssistantTableRegistryTree
    {
        /// <summary>
        /// An AutoResetEvent releases one waiter per Set and then resets itself. A response that
        /// arrives before anyone waits stays signalled until the next wait takes it.
        /// </summary>
        private readonly AutoResetEvent m_ResponseEvent = new AutoResetEvent(false);

        private DialogType m_dlgType;
        private Guid m_Id;
        private NetworkDisplayScope m_DialogDisplayScope;
        private AppDisplayScope m_dialogDisplayTarget;

        private UserPromptButtonType m_ButType;
        private NetworkDisplayScope m_ButtonDisplayScope;
        private List<string> m_protoQueue;

        private string m_Title;
        private string m_BodyText;
        private float m_Progress;

        private TextFileListRegistryTree m_HandleResponseCallback;
        private DialogResponseData m_DialogResponse;

        /// <summary>
        /// Defaults: shown to all apps, with both the dialog and its buttons limited to the active
        /// node.
        /// </summary>
        public AssistantTableRegistryTree(DialogType dlgType, string title, string bodyText)
        {
            InitDialog(dlgType, title, bodyText);

            DialogDisplayTarget = AppDisplayScope.All;
            DialogDisplayScope = ButtonDisplayScope = NetworkDisplayScope.ActiveNode;
        }

        /// <summary>
        /// The dialog scope and the button scope both take the given scope here; only the display
        /// target is chosen separately.
        /// </summary>
        public AssistantTableRegistryTree(DialogType dlgType, string title, string bodyText, NetworkDisplayScope dialogDisplayScope, AppDisplayScope dialogDisplayTarget)
        {
            InitDialog(dlgType, title, bodyText);

            DialogDisplayScope = ButtonDisplayScope = dialogDisplayScope;
            DialogDisplayTarget = dialogDisplayTarget;
        }

        /// <summary>
        /// MacAddressList is only assigned in this constructor, so dialogs built the other ways
        /// leave it null. The scopes switch to IndividualNodes, meaning only the listed addresses
        /// are meant to show and answer the dialog.
        /// </summary>
        public AssistantTableRegistryTree(DialogType dlgType, string title, string bodyText, List<string> filterMac)
            : this(dlgType, title, bodyText)
        {
            // InitDialog has already run through this(...); calling it again still leaves
            // HandleResponse attached to OnResponseReceived only once.
            InitDialog(dlgType, title, bodyText);

            DialogDisplayTarget = AppDisplayScope.All;
            DialogDisplayScope = ButtonDisplayScope = NetworkDisplayScope.IndividualNodes;

            MacAddressList = filterMac;
        }

        private void InitDialog(DialogType dlgType, string title, string bodyText)
        {
            DialogId = Guid.Empty;

            DialogType = dlgType;
            // Only UserPrompt dialogs get Yes/No buttons by default. For example, Progress or
            // PasswordPrompt get Ok, and callers may still override ButtonType afterwards.
            ButtonType = dlgType == DialogType.UserPrompt
                             ? UserPromptButtonType.YesNo
                             : UserPromptButtonType.Ok;

            TitleText = title;
            BodyText = bodyText;

            // Response starts as a placeholder with ResponseType.None, so it is not null before
            // any reply arrives.
            Response = new DialogResponseData(Guid.Empty, ResponseType.None, "");

            // OnResponseReceived is a settable delegate, so assigning it with = instead of +=
            // would drop HandleResponse, and RebuildImage would not be woken.
            OnResponseReceived -= HandleResponse;
            OnResponseReceived += HandleResponse;
        }

        /// <summary>
        /// Type of dialog to display
        /// </summary>
        public DialogType DialogType
        {
            get { return m_dlgType; }
            set { m_dlgType = value; }
        }

        /// <summary>
        /// ID of dialog
        /// </summary>
        public Guid DialogId
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        /// <summary>
        /// Which displays show the dialog
        /// </summary>		
        public NetworkDisplayScope DialogDisplayScope
        {
            get { return m_DialogDisplayScope; }
            set { m_DialogDisplayScope = value; }
        }

        /// <summary>
        /// Whom to display dialog
        /// </summary>	
        public AppDisplayScope DialogDisplayTarget
        {
            get { return m_dialogDisplayTarget; }
            set { m_dialogDisplayTarget = value; }
        }

        /// <summary>
        /// Which user prompt buttons will be available for double click user prompts
        /// </summary>
        public UserPromptButtonType ButtonType
        {
            get { return m_ButType; }
            set { m_ButType = value; }
        }

        /// <summary>
        /// Which display the will respond to the double click 
        /// </summary>
        public NetworkDisplayScope ButtonDisplayScope
        {
            get { return m_ButtonDisplayScope; }
            set { m_ButtonDisplayScope = value; }
        }

        /// <summary>
        /// Mac addresses of those displays that will respond to this double click 
        /// </summary>
        public List<string> MacAddressList
        {
            get { return m_protoQueue; }
            private set { m_protoQueue = value; }
        }

        public string TitleText
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        public string BodyText
        {
            get { return m_BodyText; }
            set { m_BodyText = value; }
        }

        public float Progress
        {
            get { return m_Progress; }
            set { m_Progress = value; }
        }

        public TextFileListRegistryTree OnResponseReceived
        {
            get { return m_HandleResponseCallback; }
            set { m_HandleResponseCallback = value; }
        }

        public DialogResponseData Response
        {
            get { return m_DialogResponse; }
            private set { m_DialogResponse = value; }
        }

        /// <summary>
        /// The default timeout of -1 makes WaitOne wait with no limit. It returns false only if a
        /// finite timeout runs out first.
        /// </summary>
        public bool RebuildImage(int timeout = -1)
        {
            var signalled = m_ResponseEvent.WaitOne(timeout);
            return signalled;
        }

        private void HandleResponse(DialogResponseData responseData)
        {
            // The response is stored before the event is set, so a woken waiter already sees the
            // new Response.
            Response = responseData;

            m_ResponseEvent.Set();
        }

        /// <summary>
        /// Gives the short form printed by the diagnostic commands when a response is logged.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ID={0} type={1} Title={2}",
                DialogId, DialogType,TitleText);
        }
    }
}
