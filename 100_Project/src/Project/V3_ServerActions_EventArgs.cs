/*
 * Defines event arguments that pair a source element with an event type. A subclass always uses
 * SelectionInfo.uriHandle and adds two strings, UserErrorMessage and ExceptionTrace.
 */
using System;

using NETWORKTYPES = PRIRORA.NetworkTypes;
using DIRECT = PRIRORA.NetworkTypes.DirectData;
using UTILS = PRIRORA.UtilsLib;
using ASSIGNER = PRIRORA.AssignerLib;
using SEVERITY = PRIRORA.Severity;
using CMDSHL = CmdInterp;

namespace Project
{
	public class AssistantAttribute : EventArgs
	{
		/// <summary>
		/// The properties have private setters, so the values are fixed once the object is
		/// constructed.
		/// </summary>
		public AssistantAttribute(IconStream queryID, SelectionInfo activeFont)
		{
			SourceElement = queryID;
			EventType = activeFont;
		}

		public IconStream SourceElement
		{
			get { return sourceElement; }
			private set { sourceElement = value; }
		}

		public SelectionInfo EventType
		{
			get { return eventType; }
			private set { eventType = value; }
		}

		public override string ToString()
		{
			return String.Format("{0}:{1}", EventType, SourceElement);
		}

		private IconStream sourceElement;
		private SelectionInfo eventType;
	}

	public class AddinFactory : AssistantAttribute
	{
		/// <summary>
		/// The second and third arguments become UserErrorMessage and ExceptionTrace, in that
		/// order.
		/// </summary>
		public AddinFactory(IconStream queryID, string activeFont, string sessionCache)
			: base(queryID, SelectionInfo.uriHandle)
		{
			UserErrorMessage = activeFont;
			ExceptionTrace = sessionCache;
		}

		public string UserErrorMessage
		{
			get { return userErrorMessage; }
			private set { userErrorMessage = value; }
		}

		public string ExceptionTrace
		{
			get { return exceptionTrace; }
			private set { exceptionTrace = value; }
		}

		public override string ToString()
		{
			// Extends the base text, so a message M and a trace T give
			// EventType:SourceElement:M:T.
			return base.ToString() + ":" + UserErrorMessage + ":" + ExceptionTrace;
		}

		private string userErrorMessage;
		private string exceptionTrace;
	}
}
