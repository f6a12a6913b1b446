/*
 * Log entry for one zip or unzip operation between a file and a directory, with its time.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
    [DataContract]
    public class ZipOperationLogData : WorkElementData
    {
        [DataMember]
        public string ZipFilePath { get; set; }

        [DataMember]
        public string ZipDirPath { get; set; }

        [DataMember]
        public DateTime ModificationTime { get; set; }

        [DataMember]
        public bool Decompress { get; set; }

        public override string ToString()
        {
            // Decompress chooses the direction shown: true prints file to dir, and false prints
            // dir to file.
            return Decompress 
                ? "UnZip: file:" + ZipFilePath + " > dir:" + ZipDirPath + " Time:" + ModificationTime.ToLongTimeString() 
                : "Zip: dir:" + ZipDirPath + " > file:" + ZipFilePath + " Time:" + ModificationTime.ToLongTimeString();
        }
    }
}
