/*
 * Collects named numeric codes and, for twenty codes from 0x80 to 0xFF, the inclusive range that a
 * second byte may take with each code. HideXmlFile tells whether a code has such a range, and
 * RegisterContext checks a byte against that code's lower and upper bounds. Both read only static
 * tables that are built once, when the class is first used.
 */
#region Using directives

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

#endregion

namespace SyncCard
{
    public class ToolbarEditorPaneSite
    {
        /// <summary>
        /// ProjectTypePaneSite's constructor passes childHandler (as uint), idInstance,
        /// containerInstance and nameHandle to its base, so changing these values changes every
        /// such instance.
        /// </summary>
        public const int childHandler            = 0x00000003;
        public const int sessionPosition        = 0x00000100;
        /// <summary>
        /// idInstance is a byte, unlike its int neighbours, because lockAvailable also uses it as
        /// the upper bound 0xFC for seven codes.
        /// </summary>
        public const byte idInstance            = 0xFC;
        public const int userDataAvailable      = 0x00000000;
        public const int containerInstance      = 0x00000001;
        public const int nameHandle             = 0x00000002;

        /// <summary>
        /// The codes below are sequential bytes in runs: 0x00 to 0x09, 0x20 to 0x2B, 0x70 to 0x75,
        /// and scattered values from 0x80. Only those in syncObjectCache have ranges.
        /// </summary>
        public const byte firstVersion                   = 0x00;
        public const byte nameLength                     = 0x01;
        public const byte namesList                   = 0x02;
        public const byte firstOptions                 = 0x03;
        public const byte activeCancel                 = 0x04;
        public const byte idMap           = 0x05;
        public const byte dataMap                  = 0x06;
        public const byte lastCategory                  = 0x07;
        public const byte previousUserData               = 0x08;
        public const byte syncObjectCount      = 0x09;
        public const byte parentWindow     = 0x20;
        public const byte activeOptions  = 0x21;
        public const byte handlerSet     = 0x22;
        public const byte reasonPosition      = 0x23;
        public const byte idInitialized   = 0x24;
        public const byte addressAvailable     = 0x25;
        public const byte urlList    = 0x26;
        public const byte colorInstance = 0x27;
        public const byte currentOptions      = 0x28;
        public const byte activeSession      = 0x29;
        public const byte nameDisposed = 0x2A;
        public const byte keywordsInitialized = 0x2B;

        public const byte nextQuery          = 0x70;
        public const byte captionCache       = 0x71;
        public const byte firstSession       = 0x72;
        public const byte windowLength       = 0x73;
        public const byte nextWrapper        = 0x74;
        public const byte handlerDisposed    = 0x75;
        public const byte fontDisposed       = 0x80;
        public const byte valuesHeader       = 0x81;
        public const byte parentQuery        = 0x82;
        public const byte dataCache          = 0x83;
        public const byte outputCount        = 0x84;
        public const byte dataHandle         = 0x85;
        public const byte generatorDisposed  = 0x86;
        public const byte colorCount         = 0x87;
        public const byte filterInitialized  = 0x88;
        public const byte currentColor       = 0x89;
        public const byte lockHeader         = 0x8A;
        public const byte addressCollection  = 0x8B;
        public const byte nextPath           = 0x8C;
        public const byte parentData         = 0x8D;
        public const byte nodeLength         = 0x90;
        public const byte syncObjectDisposed = 0x91;
        public const byte nextNames          = 0x92;
        public const byte pathCollection     = 0x93;
        public const byte lastFilter         = 0xF0;
        public const byte syncObjectSet      = 0xFF;
        /// <summary>
        /// logAvailable has the same value as activeCancel, so a byte of 0x04 cannot be told apart
        /// as one or the other.
        /// </summary>
        public const byte logAvailable       = 0x04;

        /// <summary>
        /// Lists every code that has a range and is read by HideXmlFile. It holds exactly the keys
        /// of lockAvailable and dataCollection, so adding a code means adding an entry to all three
        /// tables.
        /// </summary>
        private static readonly HashSet<byte> syncObjectCache = new HashSet<byte>
        {
                fontDisposed,
                valuesHeader,
                parentQuery,
                dataCache,
                outputCount,
                dataHandle,
                generatorDisposed,
                colorCount,
                filterInitialized,
                currentColor,
                lockHeader,
                addressCollection,
                nextPath,
                parentData,
                nodeLength,
                syncObjectDisposed,
                nextNames,
                pathCollection,
                lastFilter,
                syncObjectSet,
        };

        /// <summary>
        /// Inclusive upper bound for the second byte of each code; the seven entries set to
        /// idInstance allow values up to 0xFC (252).
        /// </summary>
        private static readonly Dictionary<byte, byte> lockAvailable = new Dictionary<byte, byte>
        {
            { fontDisposed, 5 },
            { valuesHeader, 9 },
            { parentQuery, 4 },
            { dataCache, 4 },
            { outputCount, 4 },
            { dataHandle, 4 },
            { generatorDisposed, 8 },
            { colorCount, idInstance },
            { filterInitialized, idInstance },
            { currentColor, idInstance },
            { lockHeader, idInstance },
            { addressCollection, 1 },
            { nextPath, 6 },
            { parentData, idInstance },
            { nodeLength, 8 },
            { syncObjectDisposed, idInstance },
            { nextNames, idInstance },
            { pathCollection, 1 },
            { lastFilter, 5 },
            { syncObjectSet, 1 },
        };

        /// <summary>
        /// Inclusive lower bound for each code. Every entry equals its lockAvailable counterpart,
        /// which demands one exact value, except the seven idInstance codes, which pair with 1 here
        /// and so accept 1 to 252.
        /// </summary>
        private static readonly Dictionary<byte, byte> dataCollection = new Dictionary<byte, byte>
        {
            { fontDisposed, 5 },
            { valuesHeader, 9 },
            { parentQuery, 4 },
            { dataCache, 4 },
            { outputCount, 4 },
            { dataHandle, 4 },
            { generatorDisposed, 8 },
            { colorCount, 1 },
            { filterInitialized, 1 },
            { currentColor, 1 },
            { lockHeader, 1 },
            { addressCollection, 1 },
            { nextPath, 6 },
            { parentData, 1 },
            { nodeLength, 8 },
            { syncObjectDisposed, 1 },
            { nextNames, 1 },
            { pathCollection, 1 },
            { lastFilter, 5 },
            { syncObjectSet, 1 },
        };

        /// <summary>
        /// True only for the twenty codes in syncObjectCache, which makes it usable as a guard
        /// before RegisterContext, since that method has no table entry for any other code.
        /// </summary>
        public static bool HideXmlFile(byte childHandler)
        {
            return syncObjectCache.Contains(childHandler);
        }

        /// <summary>
        /// Returns true when sessionPosition lies between the code's dataCollection and
        /// lockAvailable values, inclusive. For nextPath (0x8C) only 6 passes: 7 fails the upper
        /// check and 5 fails the lower one. For colorCount any value from 1 to 252 passes. A code
        /// outside syncObjectCache makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public static bool RegisterContext(byte childHandler, byte sessionPosition)
        {
            if (sessionPosition > lockAvailable[childHandler])
            {
                return false;
            }
            return sessionPosition >= dataCollection[childHandler];
        }
    }
}
