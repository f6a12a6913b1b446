using System;
using System.Threading;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.SystemTime
{
	/// <summary>
	/// The console's system time: sends the current time of the machine's clock to its
	/// subscribers once a second and keeps the NTP server address the operator entered.
	/// </summary>
	public class SystemTimeManager
	{
		private static readonly SystemTimeManager theInstance = new SystemTimeManager();
		private readonly Timer clockTimer;
		private EventHandler timeDateChanged;

		private SystemTimeManager()
		{
			clockTimer = new Timer(OnClockTick, null, Timeout.Infinite, Timeout.Infinite);
		}

		public static SystemTimeManager TheInstance
		{
			get { return theInstance; }
		}

		public string NtpServerIpAddress { get; set; }

		/// <summary>
		/// Raised with a <see cref="DateTimeEventArgs"/> each second while anyone subscribes.
		/// </summary>
		public event EventHandler TimeDateChanged
		{
			add
			{
				lock (clockTimer)
				{
					timeDateChanged += value;
					clockTimer.Change(0, 1000);
				}
			}
			remove
			{
				lock (clockTimer)
				{
					timeDateChanged -= value;
					if (timeDateChanged == null)
					{
						clockTimer.Change(Timeout.Infinite, Timeout.Infinite);
					}
				}
			}
		}

		private void OnClockTick(object state)
		{
			EventHandler handler = timeDateChanged;
			if (handler != null)
			{
				handler(this, new DateTimeEventArgs(DateTime.Now));
			}
		}
	}
}
