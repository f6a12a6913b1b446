/*
 * Converts a ProjectItemMemento to and from a byte array, and reports the
 * MementoSerializationScheme it implements.
 */
namespace PRIRORA.NetworkTypes
{
	public interface IMementoSerializer
	{
		//---------------------------------------------------------------------
		byte[] Serialize( ProjectItemMemento memento );

		//---------------------------------------------------------------------
		ProjectItemMemento Deserialize( byte[] data );

		//---------------------------------------------------------------------
		MementoSerializationScheme Scheme { get; }
	}
}
