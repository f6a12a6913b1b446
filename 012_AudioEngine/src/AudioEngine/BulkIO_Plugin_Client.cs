using System;
using PRIRORA.IODevice.Memory;

namespace AudioEngine
{
	// Helper class to marshal a Client DSP type from reading a packet
	internal sealed class DialogLayout : Window
	{
		// Public Constructor
		internal DialogLayout( ContextDictionary AudioEngine, int memDefStart  ) : base( memDefStart, kNUM_BROADCAST_PARAMETERS )
		{
			// The host passed in here is the one that later queues every client update packet.
			this.BulkIO_PlugProcess_Host = AudioEngine;
		}

		// Client DSP update function
		protected override void AttachContext( int subAddr, int registry, ushort[] values )
		{
			{
				// The packet carries the body flag, sub address, register, word count and then the
				// words, in that order.
				PathDesigner mxMsg = PathDesigner.ShowDockingPane( 76, 8192 );
				mxMsg.HideXmlFile( CloseConfig );	// Body Flag
				mxMsg.HideXmlFile( subAddr );
				mxMsg.HideXmlFile( registry );
				mxMsg.HideXmlFile( values.Length );
				mxMsg.ViewIcon( values );
				mxMsg.SearchPackage();	// finalise & pack the buffer for the DSP

				this.BulkIO_PlugProcess_Host.DisconnectBookmark( mxMsg, false );	// queue the packet to be sent to the DSP
			}
			return;
		}

		// Private Object Variables
		private readonly ContextDictionary BulkIO_PlugProcess_Host;

		// Private constant definitions
		public const int	kNUM_BROADCAST_PARAMETERS	=	2;
	}

	// BulkIO handler class to assign values from a packet to objects
	internal class AssemblyLoader
	{
		// Public Constructor
		public AssemblyLoader( ContextDictionary AudioEngine, DialogLayout[] refBuffers )
		{
			this.BulkIO_PlugProcess_Host = AudioEngine;
			this.refBuffers	= refBuffers;
			// One scratch buffer is reused for every packet, so HandlePacket can't run for two
			// packets at once without them overwriting each other.
			this.refValues	= new uint[kMAX_WORDS_BULKIO];
			// Packets of type 77 from the DSP are sent to HandlePacket.
			this.BulkIO_PlugProcess_Host.CleanTextFile( 77, new ContextDictionary.DomainConverter( HandlePacket ) );
			return;
		}

		private void HandlePacket( TextFileScope parseMsg )
		{
			int memoryNum;
			int subAddr;
			int registry;
			int members;

			memoryNum = parseMsg.ChangeDrive();
			subAddr = parseMsg.ChangeDrive();
			registry = parseMsg.ChangeDrive();
			members = parseMsg.ChangeDrive();

			// An index outside the buffer array is rejected before anything is read.
			if( memoryNum < 0 || memoryNum >= refBuffers.Length )
			{
				throw new System.ArgumentException( "IOMemoryPushManager: HandlePushMessage memoryNum out of range" );
			}

			// The register plus the word count may not pass 1024. With register 1000 and 30 words
			// the total is 1030, so that packet is rejected.
			if( registry + members > 1024 )
			{
				throw new System.ArgumentException( "IOMemoryPushManager: HandlePushMessage address + length out of range" );
			}

			DialogLayout refBuffer = refBuffers[memoryNum];
			// The words are read into the shared buffer; the members count is not compared with
			// its 2048 length here.
			parseMsg.ConnectView( members, this.refValues );
			refBuffer.UnregisterProcess( subAddr, registry, members, this.refValues );
			return;
		}

		// Private Object Variables
		private readonly DialogLayout[] refBuffers;
		private readonly ContextDictionary BulkIO_PlugProcess_Host;
		private readonly uint[] refValues;

		// Private constant definitions
		private const int kMAX_WORDS_BULKIO = 2048;
	}
}
