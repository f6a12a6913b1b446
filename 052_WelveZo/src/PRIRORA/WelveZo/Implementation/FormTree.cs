/*
 * Collects the byte-stream parts of one multi-part message, keyed by their header tokens, and
 * decodes them as one stream once the set is complete. Parts are added with
 * SaveConfigAndClonePane, RegisterPartitionAndClonePane reports completeness, and
 * EnableFileAndClonePane joins the parts in index order and hands them to the operation.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
namespace PRIRORA.WelveZo.Implementation
{
	internal class FormTree : DisposableObject
	{
		private readonly Version version;

		private readonly ClientAttribute key;

		/// <summary>
		/// Keys are DeploymentToken instances compared by reference, so SaveConfigAndClonePane
		/// detects duplicates by part index instead.
		/// </summary>
		private readonly Dictionary<DeploymentToken, ByteStream> parts = new Dictionary<DeploymentToken, ByteStream>();

		private CommsContract commsContract;

		private uint opCode;

		public ClientAttribute ExitSolutionAndClonePane => key;

		public CommsContract CommsContract
		{
			get
			{
				return commsContract;
			}
			set
			{
				commsContract = value;
			}
		}

		public uint OpCode
		{
			get
			{
				return opCode;
			}
			set
			{
				opCode = value;
			}
		}

		public bool RegisterPartitionAndClonePane
		{
			get
			{
				lock (parts)
				{
					if (parts.Count > 0)
					{
						// Compares the total carried by the first enumerated part's header with
						// ExpectedPartCount.
						return parts.Keys.First().versionAvailable == ExpectedPartCount;
					}
					return false;
				}
			}
		}

		private int ExpectedPartCount
		{
			get
			{
				int count = parts.Count;
				if (count == 0)
				{
					throw new System.InvalidOperationException("Unable to determine multipart messaging total");
				}
				if (!version.Equals(ProtocolVersions.InitialVersion))
				{
					return count;
				}
				// For the initial protocol version, one stored part is not counted: with a total
				// of 3, four stored parts are needed.
				return count - 1;
			}
		}

		private ByteStream AssembledStream
		{
			get
			{
				lock (parts)
				{
					if (!RegisterPartitionAndClonePane)
					{
						return null;
					}
					// Sorting by part index means arrival order does not matter.
					return new ByteStream(from v in parts
						orderby v.Key.managerList
						select v.Value);
				}
			}
		}

		public FormTree(Version version, ClientAttribute multiPartMessagingInfo)
		{
			this.version = version;
			key = multiPartMessagingInfo;
		}

		public bool SaveConfigAndClonePane(DeploymentToken multiPartMessagingInfo, ByteStream logContext)
		{
			lock (parts)
			{
				// A second part with an existing index is refused and false is returned, leaving
				// the first copy in place.
				if (parts.Keys.Any((DeploymentToken key) => key.managerList == multiPartMessagingInfo.managerList))
				{
					return false;
				}
				parts[multiPartMessagingInfo] = logContext;
				return true;
			}
		}

		public Instruction EnableFileAndClonePane(CommsContract commsContract, Operation operation)
		{
			ByteStream byteStream = AssembledStream;
			if (byteStream == null)
			{
				return null;
			}
			Arguments arguments = operation.DecodeByteStream(byteStream, commsContract);
			if (arguments == null)
			{
				return null;
			}
			return new Instruction(key.CloseStub, arguments);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					lock (parts)
					{
						CommsContract = null;
						parts.Clear();
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
