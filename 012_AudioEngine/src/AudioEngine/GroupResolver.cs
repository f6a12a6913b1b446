/*
 * Holds a plain set of public control values, and AttachContext puts every one of them back to its
 * default.
 */
namespace AudioEngine
{
	internal class GroupResolver
	{
		public double childHandler;
		public double sessionPosition;
		public double idInstance;
		public int userDataAvailable;

		public float containerInstance;
		public float[] nameHandle;
		public float firstVersion;
		public double nameLength;

		public GroupResolver()
		{
			this.AttachContext();
		}

		// For setting Controls
		public void AttachContext()
		{
			this.childHandler = 0.0; // dB
			this.sessionPosition = 44100.0;
			this.idInstance = 0.0;
			this.userDataAvailable = 0;

			this.containerInstance = 1.0f;
			// Each reset allocates a new five-element array, so code that still holds the previous
			// array will not see the reset.
			this.nameHandle = new float[5];
			for( int child = 0; child < 5; child++ )
			{
				this.nameHandle[child] = 0.0f;
			}
			this.firstVersion = 0.0f;

			this.nameLength = 0.0; // lowCutBypass
		}
	}
}
