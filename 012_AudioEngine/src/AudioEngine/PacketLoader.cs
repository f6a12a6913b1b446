/*
 * Frames outgoing messages and parses incoming headers for a TCP link, and also declares several
 * enums and a small interface. ListBookmark and ViewConnection rewind a BinaryWriter and encode
 * header fields into it. They then send that many bytes from the header array, followed by the
 * message body. SearchStream and EnableAspect read header fields through FileService calls in a
 * fixed order.
 */
using System;
using System.IO;

namespace AudioEngine
{
    internal static class MenuLoader
    {
        /// <summary>
        /// Parameters of the methods below reuse the names parentName, lastSyncObject, nextWrapper,
        /// containerSet and previousNode, so inside those bodies the names refer to the parameters
        /// and not to these constants.
        /// </summary>
        public const int parentName = 0;

        public const int lastSyncObject = -1;

        public const int nextWrapper = -1;

        public const int containerSet = 8;

        private const int previousNode = 8;

        /// <summary>
        /// ViewConnection counts this as header size in its length field and also writes it as a
        /// 16-bit field.
        /// </summary>
        private const int optionsPosition = 12;

        /// <summary>
        /// ViewConnection writes this as a 16-bit header field, and EnableAspect reads the extra
        /// uint only when its first read value is at least this.
        /// </summary>
        private const int propStore = 2;

        /// <summary>
        /// Evaluates to 20.
        /// </summary>
        public static readonly int timerEnabled = Math.Max(8, 20);

        /// <summary>
        /// Writes the message header and body to the client stream.
        /// </summary>
        public static void ListBookmark(System.Net.Sockets.TcpClient parentName, byte[] lastSyncObject, BinaryWriter nextWrapper, PRIRORA.AudioEngineLib.TxMessage containerSet)
        {
            // Rewinding lets one writer and header array serve every message; the position after
            // the writes gives the count of header bytes to send, so the writer must be writing
            // into that array.
            nextWrapper.BaseStream.Position = 0;
            nextWrapper.Write(containerSet.CommandNum);
            nextWrapper.Write(containerSet.Length);
            parentName.GetStream().Write(lastSyncObject, 0, (int)nextWrapper.BaseStream.Position);
            parentName.GetStream().Write(containerSet.Buffer, 0, containerSet.Length);
        }

        /// <summary>
        /// Writes a request header carrying the given value, followed by the message body, to the client stream.
        /// </summary>
        public static void ViewConnection(System.Net.Sockets.TcpClient parentName, byte[] lastSyncObject, BinaryWriter nextWrapper, PRIRORA.AudioEngineLib.TxMessage containerSet, uint previousNode)
        {
            nextWrapper.BaseStream.Position = 0;
            nextWrapper.Write(-1);
            // The length counts the 12 header bytes plus the body, so a 100-byte body gives 112.
            nextWrapper.Write(optionsPosition + containerSet.Length);
            nextWrapper.Write((short)propStore);
            nextWrapper.Write((short)optionsPosition);
            nextWrapper.Write(containerSet.CommandNum);
            nextWrapper.Write(previousNode);
            parentName.GetStream().Write(lastSyncObject, 0, (int)nextWrapper.BaseStream.Position);
            parentName.GetStream().Write(containerSet.Buffer, 0, containerSet.Length);
        }

        /// <summary>
        /// Reads two ints in order. A positive first value moves into nextWrapper and 0 is
        /// returned; otherwise nextWrapper is null and the value is returned. For example, 5 gives
        /// a return of 0 with nextWrapper 5, while -3 gives -3 with null.
        /// </summary>
        public static int SearchStream(FileService parentName, out int lastSyncObject, out int? nextWrapper)
        {
            int status = parentName.FreeProject();
            lastSyncObject = parentName.FreeProject();

            if (status > 0)
            {
                nextWrapper = status;
                status = 0;
            }

            else
            {
                nextWrapper = null;
            }

            return status;
        }

        public static bool EnableAspect(FileService parentName, int lastSyncObject, out int nextWrapper, out int containerSet, out uint? previousNode)
        {
            bool isSuccess = false;
            previousNode = null;

            // Below 8, nothing is read, both ints are zeroed and the result is false.
            if (lastSyncObject >= 8)
            {
                int status = parentName.EnableAction();
                int codes = parentName.EnableAction();
                nextWrapper = parentName.FreeProject();

                // Starts at 8 and grows by 4 when the extra uint is read; any part of the declared
                // header length beyond this is handed to CheckBookmark.
                int position = 8;

                if (status >= propStore)
                {
                    previousNode = parentName.JoinMethod();
                    position += 4;
                }

                // This is what remains of the available count after the declared header length.
                // With 100 available, status 2 and codes 12, it is 88 and length is 12 - 12 = 0,
                // so nothing more is consumed. A negative result at either step gives false after
                // the fields are already read.
                containerSet = lastSyncObject - codes;
                if (containerSet >= 0)
                {
                    int length = codes - position;
                    if (length >= 0)
                    {
                        if (length > 0)
                        {
                            parentName.CheckBookmark(length);
                        }
                        isSuccess = true;
                    }
                }
            }
            else
            {
                nextWrapper = 0;
                containerSet = 0;
            }

            return isSuccess;
        }
    }

    internal enum AddinStream
    {
        parentName,

        lastSyncObject,

        nextWrapper,

        containerSet,

        previousNode,

        optionsPosition,

        propStore,

        timerEnabled,

        activeQuery,

        firstUri,

        nextLine,

        categoryCollection,

        cancelID,

        firstGenerator,

        firstContainer,

        containerInstance,

        managerInitialized,

        fontList,

        keywordsCount,

        windowDisposed,

        cancelToken,

        handlerEnabled,

        previousLog,

        uriDisposed,

        currentSyncObject,

        idAvailable,

        syncObjectHeader,

        outputCache,

        lineList,

        childOutput,

        lastAddress,

        nextColor,

        currentContainer,

        versionCache,

        filterLength,

        sessionCount,

        captionInstance,

        windowPosition,

        filterDisposed,

        sessionEnabled,

        parentLog,

        windowCache,

        lastGenerator,

        logCache,

        childLog,

        categoryAvailable,

        currentQuery,

        userDataList,

        parentPath,

        previousSession,

        activeUserData,

        childCategory,

        lineHeader,

        uriMap,

        urlHandle,

        colorAvailable,

        generatorHeader,

        rootUri,

        firstManager,

        addressLength,

        colorHeader,

        nameCount,

        nameHandle,

        filterToken,

        valuesPosition,

        rootAddress,

        lineDisposed,

        timerLength,

        keywordsMap,

        addressCount,

        urlInitialized,

        fontDisposed,

        managerMap,

        sessionSet,

        idPosition,

        nextCategory,

        urlSet,

        firstData,

        firstUrl,

        wrapperHandle,

        timerMap,

        propStoreMap,

        lastCancel,

        previousManager,

        lineLength,

        addressDisposed,

        queryInitialized,

        rootContainer,

        variableHandle,

        syncObjectCollection,

        syncObjectDisposed,

        namesCache,

        firstCategory,

        managerList,

        queryPosition,

        variableLength,

        sessionInstance,
    }

    internal enum CommandTable
    {
        parentName,

        lastSyncObject,

        nextWrapper,

        containerSet,

        previousNode,
    }

    internal interface SolutionLoader
    {
        /// <summary>
        /// Set-only, so implementers receive the flag but callers cannot read it back through the
        /// interface.
        /// </summary>
        bool UpdateMenuItem { set; }
    }

    internal enum TemplateAttribute
    {
        parentName,

        lastSyncObject,

        nextWrapper,

        containerSet,

        previousNode,

        optionsPosition,

        propStore,

        timerEnabled,

        activeQuery,

        firstUri,

        /// <summary>
        /// Set explicitly to 15, so the values 10 through 14 have no member.
        /// </summary>
        nextLine = 15
    }
}
