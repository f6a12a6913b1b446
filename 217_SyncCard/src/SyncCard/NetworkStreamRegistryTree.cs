/*
 * Holds a command byte and a destination byte fixed at construction, plus a Data array that starts
 * null and can be replaced at any time.
 */
namespace SyncCard
{
	public class NetworkStreamRegistryTree
	{
		private byte destination;

		private byte command;

		private byte[] data;

		public byte Command
		{
			get
			{
				return this.command;
			}
			private set
			{
				this.command = value;
			}
		}

		public byte[] Data
		{
			get
			{
				return this.data;
			}
			set
			{
				this.data = value;
			}
		}

		public byte Destination
		{
			get
			{
				return this.destination;
			}
			private set
			{
				this.destination = value;
			}
		}

		/// <summary>
		/// Both parameters are bytes, so swapping command and destination still compiles without
		/// error.
		/// </summary>
		public NetworkStreamRegistryTree(byte command, byte destination)
		{
			this.Destination = destination;
			this.Command = command;
			this.Data = null;
		}
	}
}
