/*
 * Struct pairing two long values, Timestamp and TimestampGui, that any code may read but only this
 * assembly may set.
 */
namespace SystemStartSequencer
{
	public struct LineCollection
	{
		private long nextOutput;
		private long urlCollection;

		public long Timestamp {
			get { 
				return this.nextOutput;
			}
			internal set {
				this.nextOutput = value;
			}
		}

		public long TimestampGui {
			get { 
				return this.urlCollection;
			}
			internal set {
				this.urlCollection = value;
			}
		}
	}
}
