/*
 * Event data wrapping one ResponseData, the reply to a dialog, for sending as direct data.
 */
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
	[DataContract]
	public class DialogResponseDataEventArgs : DirectDataEventArgs
	{
		public DialogResponseDataEventArgs (ResponseData rData)
		{
			Response = rData;
		}

		[DataMember]
		public ResponseData Response { get; private set; }

		public override string ToString()
		{
			return string.Format("Dialog response {0}", Response);
		}
	}
}
