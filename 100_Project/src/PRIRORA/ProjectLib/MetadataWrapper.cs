/*
 * Base class for metadata file wrappers: each subclass names its file, and ExistsInDir checks for
 * that file in a directory.
 */
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.ProjectLib
{
    public abstract class MetadataWrapper : WorkElementData
    {
        public abstract string FileName { get; }

        public abstract ProjectMetadata GetMetadata();

        public bool ExistsInDir(string dirPath)
        {
            return File.Exists(Path.Combine(dirPath, FileName));
        }
    }
}
