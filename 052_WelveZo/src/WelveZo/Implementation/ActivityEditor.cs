/*
 * Builds and parses the fixed header of a multi-part message. RegisterTreeNode gives the header
 * length in words, and ExtractControl turns a header object into that many words. EnableQueue
 * reads a header from a payload as big-endian 32-bit words through ServerInfo.ExtractControl. All
 * three choose between the 6-word and 5-word layout with the same test,
 * VersionHasDeviceContractVersioning.
 */
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation {
	internal static class ActivityEditor {
		/// <summary>
		/// Returns 6 when the version has device contract versioning, because the header then
		/// carries an extra minimum-device-version word, and 5 otherwise.
		/// </summary>
		public static ushort RegisterTreeNode(Version version) {
			return ProtocolVersioning.VersionHasDeviceContractVersioning(version) ? (ushort) 6 : (ushort) 5;
		}

		/// <summary>
		/// Yields the header words in wire order, with each version packed into one word, so the
		/// count matches RegisterTreeNode for the same version.
		/// </summary>
		public static IEnumerable<uint> ExtractControl(this XmlFileTokenDatabaseEditor header) {
			yield return header.outputID.RegisterTreeNode();
			if (ProtocolVersioning.VersionHasDeviceContractVersioning(header.outputID)) {
				yield return header.firstLog.RegisterTreeNode();
			}

			yield return header.timerHandle;
			yield return header.namesInstance;
			yield return header.variableHandle;
			yield return header.idAvailable;
		}

		/// <summary>
		/// Returns null and a null stream for an empty payload.
		/// </summary>
		public static XmlFileTokenDatabaseEditor EnableQueue(MessagePayload payload, out ByteStream byteStream) {
			if (payload.Length < 1) {
				byteStream = null;
				return null;
			}

			// The stream is the enumerator the private overload reads from, so on success it is
			// left positioned just after the header.
			byteStream = new ByteStream(payload.Data, (uint) payload.Length);
			XmlFileTokenDatabaseEditor result = EnableQueue(byteStream, out bool success);
			// When the version cannot be read, result can still be non-null while byteStream is
			// null, so check success through the stream, not the header.
			if (!success) {
				byteStream.Dispose();
				byteStream = null;
			}

			return result;
		}

		private static XmlFileTokenDatabaseEditor EnableQueue(IEnumerator<byte> byteEnumerator, out bool success) {
			try {
				var protocolVersion = ResourceSerializer.ExtractControl(ServerInfo.ExtractControl(byteEnumerator));
				// The first word is read before this check, so an unknown version still comes back
				// in a header object, but nothing more is read.
				if (!ProtocolVersioning.VersionIsComprehensible(protocolVersion)) {
					success = false;
					return new XmlFileTokenDatabaseEditor(protocolVersion);
				}

				var minDeviceVersion = ProtocolVersioning.VersionHasDeviceContractVersioning(protocolVersion)
					? ResourceSerializer.ExtractControl(ServerInfo.ExtractControl(byteEnumerator))
					: Version.None;

				uint deviceContractId = ServerInfo.ExtractControl(byteEnumerator);
				uint messageId = ServerInfo.ExtractControl(byteEnumerator);
				uint partIndex = ServerInfo.ExtractControl(byteEnumerator);
				uint partCount = ServerInfo.ExtractControl(byteEnumerator);

				success = true;

				return new XmlFileTokenDatabaseEditor(protocolVersion, minDeviceVersion,
					new MultiPartMessagingId(deviceContractId, messageId), partIndex, partCount);
			} catch (System.ArgumentException ex) {
				throw new System.ArgumentException("Enumerator yields insufficient amount of data", "byteEnumerator", ex);
			}
		}
	}
}
