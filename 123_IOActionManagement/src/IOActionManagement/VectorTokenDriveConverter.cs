/*
 * Offers one shared, lazily created output action monitor typed for GpiOutputAction. The private
 * constructor leaves ListMemory as the sole access point, and the instance is built on the first
 * read of ListMemory.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.GpiIO;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using System.Windows;
using PRIRORA.IOActionManagement;
using System.Xml.Serialization;
using PRIRORA.TalbeVik;

namespace IOActionManagement
{
    class VectorTokenDriveConverter : OutputActionMonitorBase<GpiOutputAction>
    {
        private VectorTokenDriveConverter() { }

        static readonly Lazy<VectorTokenDriveConverter> activeKeywords = new Lazy<VectorTokenDriveConverter>(() => new VectorTokenDriveConverter());

        public static VectorTokenDriveConverter ListMemory
        {
            get { return activeKeywords.Value; }
        }
    }
}
