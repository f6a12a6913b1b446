/*
 * Command codes of the serial protocol and the connection type that receives framed replies. A
 * reply is read by waiting for sync byte 0xFF, then reading the header, then the payload plus one
 * checksum byte, and then verifying the checksum. Any failure or exception on the way returns the
 * reply to its pool and yields null.
 */
using System.Diagnostics;

using PRIRORA.SerialFramework;
using PRIRORA.Severity;

namespace TempestSerialProtocol
{
	/// <summary>
	/// One-byte command codes written into request headers and compared with the command byte of
	/// replies to match them. This document sends urlList, cancelInitialized, parentVersion,
	/// userDataID, keywordsCount, containerCollection, namesLength, userDataInitialized,
	/// variableCollection and userDataCollection.
	/// </summary>
	public class OptionsFactoryStubLoader
	{
        public const byte urlList = 0x01;
        public const byte cancelInitialized = 0x02;
        public const byte parentVersion = 0x03;
        public const byte childUrl = 0x04;
        public const byte userDataID = 0x05;
        public const byte categoryID = 0x06;
        public const byte keywordsCount = 0x0A;
        public const byte queryCache = 0x0B;
        public const byte containerCollection = 0x0C;
        public const byte categoryEnabled = 0x0D;
        public const byte lineList = 0x0E;
        public const byte namesLength = 0x0F;
        public const byte userDataInitialized = 0x10;
        public const byte variableCollection = 0x11;
        public const byte userDataCollection = 0x12;
        public const byte rootValues = 0x15;
        public const byte keywordsPosition = 0x16;
        public const byte rootWindow = 0x1B;
        public const byte filterInitialized = 0x1C;
        public const byte uriToken = 0x1D;
        public const byte handlerCollection = 0x1E;
        public const byte wrapperLength = 0x1F;
        public const byte nodePosition = 0x20;
        public const byte userData = 0x21;

        public const byte colorList = 0x22;
        public const byte nextFont = 0x23;
        public const byte syncObjectInitialized = 0x24;
        public const byte lockSet = 0x26;

        public const byte lastOptions = 0x2A;
        public const byte outputList = 0x2B;
        public const byte nextWrapper = 0x2C;
    }

	public class ToolbarScopeStubLoader : ToolboxHelperRegistryTree
    {
        public ToolbarScopeStubLoader(string deviceId, FunctionContextRegistryTree settings)
		: base(deviceId, settings)
		{
		}

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("Connection", true);

		public override void RebuildImage()
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Close() called for device '{0}'", this.CheckMenuItem);
			base.RebuildImage();
		}

        /// <summary>
        /// Only the sync-byte search uses the caller's timeout, and each single-byte read gets the
        /// full timeout again, so a stream of non-sync bytes can stretch the total wait. The header
        /// and payload reads pass 0.
        /// </summary>
        public ToolbarTreeStubLoader CloseNetwork(int timeout)
		{
			ToolbarTreeStubLoader req = null;
			try
			{
				byte[] b0 = new byte[1];
				do
				{
					if (!this.QuoteDisk(b0, 1, timeout))
					{
						return null;
					}
				}
				while (b0[0] != 0xFF);

				req = ToolbarTreeStubLoader.ListMemory ();
				if (!this.QuoteDisk (req.DetachDrive, req.DetachAction, 0)) 
				{
					ToolbarTreeStubLoader.SplitStub (req);
					req = null;
					return null;
				} 
				// One extra byte is read after the payload because UncheckReference compares the
				// computed checksum with DeleteSolution[CopyNetwork].
				if (!this.QuoteDisk (req.DeleteSolution, req.CopyNetwork + 1u, 0)) 
				{
					ToolbarTreeStubLoader.SplitStub (req);
					req = null;
					return null;
				} 

				if (!req.UncheckReference ()) 
				{
					ToolbarTreeStubLoader.SplitStub (req);
					req = null;
					return null;
				}
				return req;
			}
            catch (System.Exception e)
			{
				// Exceptions are traced and swallowed, so the caller sees the same null as for a
				// timeout.
				trace.TraceEvent (TraceEventType.Error, 0, "Receive: Exception: " + e.Message);
				if (req != null) 
				{
					ToolbarTreeStubLoader.SplitStub (req);
					req = null;
				} 
			}
			return null;
		}
	}
}
