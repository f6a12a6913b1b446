/*
 * Serializable snapshot of a dialog for sending across the network: the creating source,
 * component, dialog id, time and MAC address, plus display settings and text copied out of a
 * RequestData. The copy constructor takes every property from another DialogData. Only title, body
 * and progress can be set afterwards, so a dialog's text and progress can change while its
 * identity and scope stay fixed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
	[DataContract]
	public class DialogData
	{
		public DialogData (Guid sourceId, ComponentType component, Guid dialogId, DateTime creationTime, string macAddress, RequestData requestData)
		{
			SourceId = sourceId;
			Component = component;
			DialogId = dialogId;
			CreationTime = creationTime;
			CreationMacAddress = macAddress;

			// Values are read once here, so later changes to requestData do not reach this object.
			DialogType = requestData.DialogType;
			DialogDisplayScope = requestData.DialogDisplayScope;
			DialogDisplayTarget = requestData.DialogDisplayTarget;
			ButtonType = requestData.ButtonType;
			ButtonDisplayScope = requestData.ButtonDisplayScope;
			// The list is shared, not copied, so edits to the request's list also show here.
			MacAddressList = requestData.MacAddressList;
			TitleText = requestData.TitleText;
			BodyText = requestData.BodyText;
			Progress = requestData.Progress;
		}

		public DialogData (DialogData other)
		{
			SourceId = other.SourceId;
			Component = other.Component;
			DialogId = other.DialogId;
			CreationTime = other.CreationTime;
			CreationMacAddress = other.CreationMacAddress;
			DialogType = other.DialogType;
			DialogDisplayScope = other.DialogDisplayScope;
			DialogDisplayTarget = other.DialogDisplayTarget;
			ButtonType = other.ButtonType;
			ButtonDisplayScope = other.ButtonDisplayScope;
			// This is the same list instance as in other, so the two copies share it.
			MacAddressList = other.MacAddressList;
			TitleText = other.TitleText;
			BodyText = other.BodyText;
			Progress = other.Progress;
		}

		[DataMember]
		public Guid SourceId { get; private set; }
		[DataMember]
		public Guid DialogId { get; private set; }
		[DataMember]
		public ComponentType Component { get; private set; }
		[DataMember]
		public DateTime CreationTime { get; private set; }
		[DataMember]
		public string CreationMacAddress { get; private set; }

		[DataMember]
		public DialogType DialogType { get; private set; }

		[DataMember]
		public NetworkDisplayScope DialogDisplayScope { get; private set; }

		[DataMember]
		public AppDisplayScope DialogDisplayTarget { get; private set; }

		[DataMember]
		public UserPromptButtonType ButtonType { get; private set; }

		[DataMember]
		public NetworkDisplayScope ButtonDisplayScope { get; private set; }

		[DataMember]
		public List<string> MacAddressList { get; private set; }

		[DataMember]
		public string TitleText { get; set; }

		[DataMember]
		public string BodyText { get; set; }

		[DataMember]
		public Single Progress { get; set; }

		public override string ToString()
		{
			// Shows identity, title, type and progress, but not the body text.
			return string.Format("src={0}:id={1}:{2}:{3}:{4}", SourceId, DialogId, TitleText, DialogType, Progress);
		}
	}
}
