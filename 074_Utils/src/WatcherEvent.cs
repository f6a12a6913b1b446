namespace PRIRORA.UtilsLib
{
	using System;
	using System.Text;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// Describes the file event.
	/// </summary>
	/// <param name="sequence">
	/// The sequence number.
	/// </param>
	/// <param name="fileName">
	/// The file name.
	/// </param>
	/// <param name="fileEvent">
	/// The file event.
	/// </param>
	/// <param name="timestamp">
	/// The date time.
	/// </param>
	public class WatcherEvent
	{
		private readonly uint sequence;
		private readonly string fileName;
		private readonly FileRotate.FileEvent fileEvent;
		private readonly DateTime timestamp;

		#region Constructors and Destructors

		/// <summary>
		/// A null timestamp is filled with local time at construction, not at the time of the
		/// event.
		/// </summary>
		public WatcherEvent(uint sequence, string fileName, FileRotate.FileEvent fileEvent, DateTime? timestamp = null)
		{
			this.fileName = fileName;
			this.fileEvent = fileEvent;
			this.sequence = sequence;
            this.timestamp = timestamp ?? DateTime.Now;
		}

		#endregion

		#region Properties

		public uint Sequence
		{
			get
			{
				return this.sequence;
			}
		}

		public string FileName
		{
			get
			{
				return this.fileName;
			}
		}

		public FileRotate.FileEvent Event
		{
			get
			{
				return this.fileEvent;
			}
		}

		public DateTime Timestamp
		{
			get
			{
				return this.timestamp;
			}
		}

		#endregion

		#region Public Methods and Operators

		public override string ToString()
		{
			// Produces text like "Created [seq: 3][file.log][timestamp]", with the timestamp in
			// the current culture's format.
			return new StringBuilder().Append(this.Event).Append(" ").Append("[seq: ").Append(this.Sequence).Append(
				"]").Append("[").Append(this.FileName).Append("]").Append("[").Append(this.Timestamp).Append("]").ToString();
		}

		#endregion
	}
}
