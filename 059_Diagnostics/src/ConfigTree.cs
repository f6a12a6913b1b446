using System;

namespace PRIRORA.Diagnostics
{
	/// <summary>
	/// A marriage of a sample and a timestamp
	/// </summary>
	class ConfigTree
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigTree"/> class.
		/// </summary>
		/// <param name="timestamp">The timestamp.</param>
		/// <param name="methodCallSample">The method call sample.</param>
		public ConfigTree(DateTime timestamp, ImageContext methodCallSample)
		{ 
			// The sample is stored by reference, so freeing it elsewhere affects this record.
			this.MethodCalls = methodCallSample;
			this.Timestamp = timestamp;
		}

		/// <summary>
		/// Gets the timestamp of when this sample was taken.
		/// </summary>
		/// <value>The timestamp.</value>
		public DateTime Timestamp
		{
			// Set once in the constructor; the private setters keep records unchanged after
			// creation.
			get;
			private set;
		}

		/// <summary>
		/// Gets the method call sample.
		/// </summary>
		/// <value>The method calls.</value>
		public ImageContext MethodCalls
		{
			get;
			private set;
		}
	}
}
