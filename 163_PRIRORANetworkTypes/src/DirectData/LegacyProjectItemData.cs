/*
 * Loads old-format project items stored as .xml files and makes them look like current ones.
 * LoadData pushes the file through CompressionStream, takes the bytes collected in MemStream and
 * puts a ClientDataHeader in front. The result can then be read by the same header getters as
 * current .dat data. Both streams must be set before loading, and both are disposed afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
    [DataContract]
    public class LegacyProjectItemData : ProjectItemData
	{
        public const string Version1FileExtension = ".xml";

        public LegacyProjectItemData(string clientName, string fileName)
            : base(clientName, fileName)
        {}

        public Stream CompressionStream { get; set; }
        public MemoryStream MemStream { get; set; }

        protected override void LoadData(string filePath)
        {
            filePath += Version1FileExtension;
            if (File.Exists(filePath))
            {
            	using (var readStream = File.OpenRead(filePath))
            	{
            	    try
            	    {
                        // CompressionStream is expected to write into MemStream, and the bytes
                        // read back from MemStream below become the item data.
                        readStream.CopyTo(CompressionStream);
                        CompressionStream.Flush();
                        // Both flushes happen before ToArray so that buffered bytes are included.
                        MemStream.Flush();

                        byte[] uncompressedData = MemStream.ToArray();
                        Data = CreateHeaderFromLegacyData(filePath, uncompressedData);
            	    }
            	    finally
            	    {
                        // The streams are disposed even on success, so a second load needs new
                        // streams.
                        if(CompressionStream != null)CompressionStream.Dispose();
                        if(MemStream != null)MemStream.Dispose();
            	    }
            	}
            }
            else
            {
                throw new FileNotFoundException( "File for reading V1 data no longer exists!");
            }
        }

        private byte[] CreateHeaderFromLegacyData(string filePath, byte[] data)
        {
            // ItemFileName (and name for V1) come from File name
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var memento = new ProjectItemMemento( null,
                                                  MakeLegacyProjectItemName(fileName), 
                                                  fileName,
                                                  1, int.MaxValue,
                                                  false);

            // MakeDataHeader throws if either name is 32 characters or longer.
            var header = ClientDataHeader.MakeDataHeader( memento );
            // The 256-byte header comes first, followed by the loaded bytes.
            return header.Concat( data ).ToArray();
        }

        private string MakeLegacyProjectItemName(string fileName)
        {
            // V1 files all had same names so use file name instead
            if (fileName == "IOConfiguration") return "IO Configuration";
            // For example, "CueList" becomes "Cue List"; names that match neither case pass
            // through unchanged.
            if (fileName == "CueList") return "Cue List";
            return fileName;
        }
	}
}
