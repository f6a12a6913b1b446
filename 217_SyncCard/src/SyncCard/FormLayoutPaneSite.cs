/*
 * Holds one message as a command byte and a destination byte, both fixed by the constructor, plus
 * a payload array that starts as null and that callers may replace at any time.
 */
namespace SyncCard
{
	/// <summary>
	/// Represents a MDNC message
	/// </summary>
	public class FormLayoutPaneSite
	{
		#region Fields

		private byte destination;
		private byte command;
		private byte[] data;

		#endregion

		#region Constructor and Destructor

		public FormLayoutPaneSite(byte command, byte destination)
		{
			Destination = destination;
			Command = command;
			Data = null;
		}

		#endregion

		#region Properties

		public byte Destination
		{
			get { return destination; }
			private set { destination = value; }
		}

		public byte Command
		{
			get { return command; }
			private set { command = value; }
		}

		public byte[] Data
		{
			get { return data; }
			set { data = value; }
		}

		#endregion
	}
}
