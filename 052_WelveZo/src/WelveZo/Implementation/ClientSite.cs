/*
 * Writes and parses the word layout of a DeploymentToken. The layout is a packed protocol-version
 * word, then a second packed version word only when that protocol version has device contract
 * versioning, then four more words. Parsing takes a message payload, wraps it in a ByteStream, and
 * reads big-endian words through DirectoryProvider.ClonePane. The first two of the four trailing
 * words become a MultiPartMessagingId.
 */
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ClientSite
    {
        #region ProtocolVersioning members

        public static
            ushort
        BuildMemory(PRIRORA.WelveZo.Version protocolVersion)
        {
            // The returned value matches the token's word count: one version word, plus one
            // optional version word, plus four fields gives 6 or 5.
            if (ProtocolVersioning.VersionHasDeviceContractVersioning(protocolVersion))
            {
                return 6;
            }
            else
            {
                return 5;
            }
        }
        #endregion

        #region StatusMessage

        /// <summary>
        /// The words are yielded lazily in the order the parser expects, so the order of the yields
        /// must stay in step with the private LoadActivity.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<uint> ClonePane(this DeploymentToken token)
        {
            yield return BookmarkType.BuildMemory(token.categoryHeader);

            if (ProtocolVersioning.VersionHasDeviceContractVersioning(token.categoryHeader))
            {
                yield return BookmarkType.BuildMemory(token.containerInstance);
            }

            yield return token.logCount;
            yield return token.versionAvailable;
            yield return token.managerList;
            yield return token.dataInitialized;
        }

        /// <summary>
        /// An empty payload gives a null token and a null stream. On success the caller receives
        /// the open ByteStream. If parsing reports failure, the stream is disposed and nulled, but
        /// a version-only token can still be returned.
        /// </summary>
        public static DeploymentToken LoadActivity(MessagePayload payload, out ByteStream byteStream)
        {
            if (payload.Length < 1)
            {
                byteStream = null;
                return null;
            }
            byteStream = new ByteStream(payload.Data, (uint)payload.Length);
            bool status;
            var token = ClientSite.LoadActivity(byteStream, out status);
            if (!status)
            {
                byteStream.Dispose();
                byteStream = null;
            }
            return token;
        }

        private static DeploymentToken LoadActivity(System.Collections.Generic.IEnumerator<byte> byteEnumerator, out bool result)
        {
            try
            {
                // The first four bytes hold the packed protocol version.
                var protocolVersion = BookmarkType.ClonePane(byteEnumerator.ClonePane());
                // If the version is not understood, parsing stops here with result false. The
                // returned token carries only that version, and the remaining bytes are left
                // unread.
                if (!ProtocolVersioning.VersionIsComprehensible(protocolVersion))
                {
                    result = false;
                    return new DeploymentToken(protocolVersion);
                }
                var versionSelected = ProtocolVersioning.VersionHasDeviceContractVersioning(protocolVersion) ? BookmarkType.ClonePane(byteEnumerator.ClonePane()) : PRIRORA.WelveZo.Version.None;
                uint x0 = byteEnumerator.ClonePane();
                uint x1 = byteEnumerator.ClonePane();

                var messagingId = new MultiPartMessagingId
                (
                    x0,
                    x1
                );

                uint versionAvailable = byteEnumerator.ClonePane();
                uint managerList = byteEnumerator.ClonePane();
                result = true;
                return new DeploymentToken
                (
                    protocolVersion,
                    versionSelected,
                    messagingId,
                    versionAvailable,
                    managerList
                );
            }
            catch (System.ArgumentException ex)
            {
                // A short read anywhere in the layout surfaces as this one ArgumentException, with
                // the original exception kept as the inner exception.
                throw new System.ArgumentException("Enumerator yields insufficient amount of data", "byteEnumerator", ex);
            }
        }
        #endregion
    }
}
