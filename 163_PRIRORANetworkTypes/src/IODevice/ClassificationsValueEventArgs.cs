/*
 * Event payload carrying an array of Classification values, serialized by both DataContract and
 * protobuf-net as member 1.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;
using System.Text;


namespace PRIRORA.NetworkTypes.IODevice
{
	[DataContract]
	[ProtoContract]
	public class ClassificationsValueEventArgs : ValueEventArgs
	{
		public ClassificationsValueEventArgs()
		{
			m_classifications = Array.Empty<Classification>();
		}

		/// <summary>
		/// Stores the caller's array as given. The Classifications getter returns a shallow clone,
		/// so replacing entries in that copy does not alter this payload.
		/// </summary>
		public ClassificationsValueEventArgs(Classification[] classifications)
		{
			m_classifications = classifications;
		}

		public Classification[] Classifications
		{
			get { return (Classification[])m_classifications.Clone(); }
		}

		public override string ToString()
		{
			if (m_classifications.Length == 0)
				return "No classifications";

			var sb = new StringBuilder();

			foreach (var classification in m_classifications)
				sb.AppendLine(classification.ToString());

			return sb.ToString();
		}

		[ProtoMember(1), DataMember]
		private readonly Classification[] m_classifications;
	}
}
