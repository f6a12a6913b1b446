/*
 * Provides one shared, lazily created output action monitor typed for EventOutputAction. The
 * private constructor leaves ListMemory as the only way to reach that instance.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    class BookmarkTypeDriveConverter : OutputActionMonitorBase<EventOutputAction>
    {
        private BookmarkTypeDriveConverter() { }

        /// <summary>
        /// Lazy in its default thread-safe mode runs the factory at most once, on the first read of
        /// ListMemory, even when threads race.
        /// </summary>
        static readonly Lazy<BookmarkTypeDriveConverter> activeKeywords = new Lazy<BookmarkTypeDriveConverter>(() => new BookmarkTypeDriveConverter());

        public static BookmarkTypeDriveConverter ListMemory
        {
            get { return activeKeywords.Value; }
        }
    }
}
