/*
 * Abstract memory context: subclasses supply the block size, offset, memory controller and
 * daisy-chain element, while trace and text encoding are unavailable here.
 */
namespace PRIRORA.IODevice.Memory
{
	using System;
	using PRIRORA.IODevice;
	using System.Text;
	using PRIRORA.IODevice.Memory;
	using PRIRORA.Severity;

	/// <summary>
	/// Deployment list directory manager.
	/// </summary>
	internal abstract class DeploymentListDirectoryManager : IMemoryContext
	{
		#region Properties

		public abstract uint BlockSize { get; }

		public abstract uint BlockOffset { get; }

		public SeverityTraceSource Trace
		{
			get
			{
				// Every read of Trace throws, so code holding this context must not ask it for
				// tracing.
				throw new NotSupportedException();
			}
		}

		public Encoding TextEncoding
		{
			get
			{
				// TextEncoding likewise always throws rather than returning an encoding.
				throw new NotSupportedException();
			}
		}

		public abstract MemoryController MemoryController { get; }

		public abstract IDaisyChainable DaisyChainElement { get; }

		#endregion Properties

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentListDirectoryManager"/> class.
		/// </summary>
		protected DeploymentListDirectoryManager()
		{
		}
		#endregion Construction

	}
}
