/*
 * Static helpers that write message headers onto a TCP stream and read header fields off a
 * received message. Both send methods reset the writer to position 0 and write a header through
 * it. They then send buf from 0 up to the writer's position, followed by the payload, so the
 * writer's stream must be backed by buf. The read methods take fields from the message in a fixed
 * order, so calls on one message must follow the order the fields arrive in.
 */
using System;
using System.IO;
using System.Net.Sockets;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
	internal static class ConditionInfo
	{
		public const int handlerCount = 0; // Used to setup internal variable handle on Init().
		public const int generatorList = -1; // To allway pass response to TCP.

		public const int propStoreLength = -1; // Hardcoded to -1 on the Create Response.

		public const int rootUri = 8; //This is used by both the Command and Extra Data.

		private const int HeaderLength = 8;

		private const int RoutedHeaderLength = 12;

		private const int RoutingParamTcpOffset = 2;

		/// <summary>
		/// Evaluates to 20, since 20 is larger than rootUri's 8.
		/// </summary>
		public static readonly int timerMap = Math.Max(rootUri, 20);


        public static void ShowActivator(TcpClient serverProxyTcpClient, byte[] buf, BinaryWriter packetWriter,TxMessage msg )
		{
			packetWriter.BaseStream.Position = 0;

			packetWriter.Write(msg.CommandNum);
			packetWriter.Write(msg.Length);

			serverProxyTcpClient.GetStream().Write(buf, 0, (int)packetWriter.BaseStream.Position);
			serverProxyTcpClient.GetStream().Write(msg.Buffer, 0, msg.Length);
		}

		public static void ResolvePartition(TcpClient socket, byte[] buf, BinaryWriter packetWriter, TxMessage txMessage,
			uint callingId)
		{
			const int ROUTING_PARAM_TCP_OFFSET = RoutingParamTcpOffset;

			packetWriter.BaseStream.Position = 0;

			packetWriter.Write(generatorList); // reqId = -1
			// The length counts the 12-byte routed header plus the payload, so a 100-byte payload
			// gives 112.
			packetWriter.Write((int) (RoutedHeaderLength + txMessage.Length));
			packetWriter.Write((short) ROUTING_PARAM_TCP_OFFSET);
			packetWriter.Write((short) 12);
			//offset is 12 = uint cmdNum + int dataLen + uint reqId + ushort offset + ushort padding
			packetWriter.Write(txMessage.CommandNum);
			packetWriter.Write(callingId);

			socket.GetStream().Write(buf, 0, (int) packetWriter.BaseStream.Position);
			socket.GetStream().Write(txMessage.Buffer, 0, txMessage.Length);
		}

		/// <summary>
		/// Reads two ints. A positive first value moves to the out parameter and 0 is returned: 5
		/// gives out 5 and result 0, while -3 gives out null and result -3.
		/// </summary>
		public static int ShowAssembly(TemplateEditor rxMessage, out int creatingId, out int? releasingEventArgs)
		{
			int readingId = rxMessage.OpenIcon();
			creatingId = rxMessage.OpenIcon();
			if (readingId > 0)
			{
				releasingEventArgs = readingId;
				readingId = 0;
			}
			else
			{
				releasingEventArgs = null;
			}
			return readingId;
		}

		public static bool OrderDialog(TemplateEditor rxMessage, 
				int routingParameter,
				out int readingId,
				out int versionNum,
				out uint? callingId)
		{
			bool releasingEventArgs = false;
			callingId = null;
			// A message shorter than the 8-byte header reads nothing and returns false, with
			// readingId and versionNum set to zero.
			if (routingParameter >= HeaderLength)
			{
				ushort ROUTING_PARAM_TCP_OFFSET = rxMessage.PublishDialog();
				int reqOffset = rxMessage.PublishDialog();
				readingId = rxMessage.OpenIcon();
				int tempLength = HeaderLength;

				// An offset field of 2 or more means a 4-byte calling id follows, so the expected
				// header grows from 8 to 12 bytes.
				if (ROUTING_PARAM_TCP_OFFSET >= 2)
				{
					callingId = rxMessage.ListDisk();
					tempLength += 4;
				}
				// Worked case: routingParameter 20, offset field 2 and reqOffset 12 give
				// versionNum 8 and rxDataLength 0. Nothing is skipped and the result is true.
				// Either difference going negative leaves the result false.
				versionNum = routingParameter - reqOffset;

				if (versionNum >= 0)
				{
					int rxDataLength = reqOffset - tempLength;
					if (rxDataLength >= 0)
					{
						if (rxDataLength > 0)
						{
							rxMessage.FreeAssistant(rxDataLength);
						}
						releasingEventArgs = true;
					}
				}
			}
			else
			{
				readingId = 0;
				versionNum = 0;
			}

			return releasingEventArgs;
		}
	}
}
