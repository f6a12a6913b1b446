/*
 * Describes a dialog to show and waits for the user's reply. The constructors set the text, type
 * and display scope. Init also subscribes a private handler to OnResponseReceived; that handler
 * stores the ResponseData and signals an AutoResetEvent, which wakes a caller blocked in
 * WaitFoResponseData.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.NetworkTypes.DirectData
{
	public class RequestData
	{
		/// <summary>
		/// Starts unsignalled; each Set releases one waiter and then resets.
		/// </summary>
		private readonly AutoResetEvent m_respAutoResetEvent = new AutoResetEvent(false);

		public RequestData(DialogType type, string titleText, string bodyText)
		{
			Init(type, titleText, bodyText);

			// With no scope given, the dialog and its buttons show system-wide in every app.
			DialogDisplayScope = ButtonDisplayScope = NetworkDisplayScope.SystemWide;
			DialogDisplayTarget = AppDisplayScope.All; 
		}

		public RequestData(DialogType type, string titleText, string bodyText,
                           NetworkDisplayScope netScope, AppDisplayScope appScope)
		{
            Init(type, titleText, bodyText);
            
            DialogDisplayScope = ButtonDisplayScope = netScope;
            DialogDisplayTarget = appScope; 
		}

		/// <summary>
		/// The chained constructor has already run Init; calling Init again keeps a single response
		/// handler.
		/// </summary>
		public RequestData(DialogType type, string titleText, string bodyText, List<string> macAddressList)
            : this (type, titleText, bodyText)
		{
            Init(type, titleText, bodyText);
            
            // Overrides the system-wide scope set by the chained constructor.
            DialogDisplayScope = ButtonDisplayScope = NetworkDisplayScope.MacAddressSpecific;
            DialogDisplayTarget = AppDisplayScope.All; 

			MacAddressList = macAddressList;
		}

		private void Init( DialogType type, string titleText, string bodyText )
		{
			DialogId = Guid.Empty;

			DialogType = type;
			// Only UserPrompt dialogs get OK/Cancel buttons; every other type gets none.
			ButtonType = type == DialogType.UserPrompt
				? UserPromptButtonType.OkCancel
				: UserPromptButtonType.None;

			TitleText = titleText;
			BodyText = bodyText;
			// A placeholder response that stays until a reply arrives.
			Response = new ResponseData(Guid.Empty, ResponseType.None);

            OnResponseReceived -= OnUserResponseReceived;
            OnResponseReceived += OnUserResponseReceived;
		}

		public DialogType DialogType { get; set; }

		public Guid DialogId { get; set; }

		public NetworkDisplayScope DialogDisplayScope { get; set; }

		public AppDisplayScope DialogDisplayTarget { get; set; }

		public UserPromptButtonType ButtonType { get; set; }

		public NetworkDisplayScope ButtonDisplayScope { get; set; }

		public List<string> MacAddressList { get; private set; }

		public string TitleText { get; set; }

		public string BodyText { get; set; }

		public Single Progress { get; set; }

		/// <summary>
		/// Assigning this property with = replaces the whole delegate and drops the handler that
		/// Init added; combine with += to keep it.
		/// </summary>
		public DialogResponse OnResponseReceived { get; set; }

		public ResponseData Response { get; private set; }

        public bool WaitFoResponseData(int milliSec = -1)
		{
            // The default of -1 waits without limit, and the call returns false if the time runs
            // out. Because the event auto-resets, one response releases one wait.
            bool result = m_respAutoResetEvent.WaitOne(milliSec);
            return result;
		}

		void OnUserResponseReceived( ResponseData responseData )
		{
			// Response is stored before Set, so a waiter that wakes reads the new value.
			Response = responseData;
			m_respAutoResetEvent.Set();
		}
        public override string ToString()
        {
            return string.Format(@"ID={0} type={1} Title={2}", DialogId, DialogType, TitleText);
        }
	}
}
