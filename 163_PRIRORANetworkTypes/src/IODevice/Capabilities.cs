using ProtoBuf;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes.IODevice
{
	/// <summary>
	/// Represents the input and output capabilities of a device.
	/// </summary>
	[DataContract]
	[ProtoContract]
	public class Capabilities
	{
		/// <summary>
		/// Proto member numbers are the wire identity; renumbering breaks exchange with existing
		/// serialised data.
		/// </summary>
		[ProtoMember(1), DataMember]
		private readonly bool m_isReadOnly;

		[DataMember]
		[ProtoMember(2)]
		private int m_numInputs;

		[ProtoMember(3), DataMember]
		private int m_numOutputs;

		public Capabilities(bool isReadOnly, int numInputs, int numOutputs)
		{
			m_isReadOnly = isReadOnly;
			m_numInputs = numInputs;
			m_numOutputs = numOutputs;
		}

		/// <summary>
		/// Parameterless constructor for the serialisers; fields then stay false and zero until
		/// deserialised.
		/// </summary>
		public Capabilities()
		{
		}

		// Can read but not write, e.g. a Rx-only device (or an old firmware)
		public bool IsReadOnly
		{
			get { return m_isReadOnly; }
		}

		public int NumInputs
		{
			get { return m_numInputs; }
		}

		public int NumOutputs
		{
			get { return m_numOutputs; }
		}

		public override string ToString()
		{
			return string.Format("Capabilities[r/o: {0}][inputs: {1}][outputs: {2}]",
				IsReadOnly, NumInputs, NumOutputs);
		}
	}
}
