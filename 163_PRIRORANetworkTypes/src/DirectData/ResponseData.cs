/*
 * Serializable reply to a dialog: the id of the dialog it answers, a response type and optional
 * text that defaults to empty. All three are fixed after construction.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
	[DataContract]
	public class ResponseData
	{
		public ResponseData(Guid guid, ResponseType type, string response = "")
		{
			DialogId = guid;
			Type = type;
			ResponseString = response;
		}

		[DataMember]
		public Guid DialogId { get; private set; }

		[DataMember]
		public ResponseType Type { get; private set; }

		[DataMember]
		public string ResponseString { get; private set; }

        public override string ToString()
        {
            return string.Format(@"Type={0} respStr='{1}' DialogID={2}", Type, ResponseString, DialogId);
        }
	}
}
