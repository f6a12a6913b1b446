/*
 * Holds one set of boolean channel states for a device and exchanges it over the connection.
 * AttachNode stores a copy of new states and sends them to the connection, and NavigateDialog
 * sends the same stored states to any other target; both go through SendStates under one lock.
 * Messages registered under 62 arrive in OnRedundancyStatus, which passes a per-channel status for
 * rank Dsp1 to the listener set through UpdateDisk. Until a listener is set, those statuses are
 * dropped.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using System.Threading;

namespace AudioEngine {
	public sealed class EditorAttribute : CommandServiceServerLayout
	{
		private readonly ActivatorInfo connection;

		private readonly int identifier;

		private readonly int channelCount;

		private DockingPaneListServerLayout listener;

		private bool[] states = new bool[0];

		private readonly object syncRoot = new object();

		internal EditorAttribute(ActivatorInfo connection, int identifier, int channelCount)
		{
			this.connection = connection;
			this.identifier = identifier;
			this.channelCount = channelCount;
			this.connection.TestClient(62, new FormSite.BookmarkCollection(OnRedundancyStatus));
		}

		public DockingPaneListServerLayout UpdateDisk
		{
			get
			{
				return this.listener;
			}
			set
			{
				this.listener = value;
				// The value must be non-null, since the setter links the listener back to this
				// object.
				this.listener.UncheckMethod = this;
			}
		}

		public int UncheckMethod
		{
			get
			{
				return this.channelCount;
			}
		}

		public int GenerateDockingPane
		{
			get
			{
				return this.identifier;
			}
		}

		public bool DisableWindow
		{
			get
			{
				return true;
			}
		}

		public void NavigateDialog(ComponentSerializer target)
		{
			this.SendStates(target);
		}

		void IODevice.CommandServiceServerLayout.AttachNode(bool[] newStates)
		{
			bool lockTaken = false;
			object obj = this.syncRoot;
			try
			{
				Monitor.Enter(obj, ref lockTaken);
				// Cloning keeps later changes to the caller's array out of the stored states.
				this.states = (bool[])newStates.Clone();
				// SendStates takes the same lock again; Monitor is reentrant, so this does not
				// block.
				this.SendStates(this.connection);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
		}

		ServerScopeServerLayout IODevice.CommandServiceServerLayout.ExitActivator(int index)
		{
			ServerScopeServerLayout active = new ServerScopeServerLayout();
			// Indices are paired even then odd: 4 and 5 both give primary 4 and secondary 5. A
			// negative odd index is left as it is, since -1 % 2 is -1 in C#.
			if (index % 2 == 1)
			{
				index--;
			}
			active.PrimaryIndex = index;
			active.SecondaryIndex = index + 1;
			return active;
		}

		private void SendStates(ComponentSerializer target)
		{
			ImageHelper message;
			int length;
			bool[] current;
			int i;
			bool lockTaken = false;
			object obj = this.syncRoot;
			try
			{
				Monitor.Enter(obj, ref lockTaken);
				message = ImageHelper.PrintStub(60, 128);
				length = this.states.Length;
				message.ExitActivator(length);
				current = this.states;
				for (i = 0; i < current.Length; i++)
				{
					bool data = current[i];
					message.UncheckMethod(data);
				}
				target.RemoveResource(message, false);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
		}

		private void OnRedundancyStatus(PathList message)
		{
			int num = message.IncreaseWindow();
			for (int i = 0; i < num; i++)
			{
				if (i < this.UncheckMethod)
				{
					// The first flag of each entry is read and discarded, and the second is the
					// broken flag. Entries at or beyond the channel count are not read at all.
					message.GenerateOutline();
					bool broken = message.GenerateOutline();
					// The listener is read once into a local, so the null check and the call use
					// the same reference.
					DockingPaneListServerLayout updateDisk = this.UpdateDisk;
					if (updateDisk != null && message.DisposeWindow.DspRedundancyRank == RedundancyRank.Dsp1)
					{
						updateDisk.SortReference(message.DisposeWindow.DspRedundancyRank, i, Extensions.ToRedundancyStatus(broken));
					}
				}
			}
		}
	}
}
