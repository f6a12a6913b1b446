/*
 * Project item whose raw bytes begin with a ClientDataHeader, stored at
 * pathRoot/ClientName/ItemFileName plus an extension. Saving writes Data as it is. Loading goes
 * through the virtual LoadData, which adds the extension and fills Data, and then reads ItemName
 * back out of the header. Each path is resolved and checked to stay under pathRoot before any file
 * is touched.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
	[DataContract]
    public class ProjectItemData : ProjectItemFsData, IProjectFile
    {
	    public ProjectItemData(String clientName, byte[] data)
	    {
            Data = data;

            ClientName = clientName;
            // Both reads check the header signature, so data without it throws here.
            ItemName = ClientDataHeader.GetItemName( Data );
            ItemFileName = ClientDataHeader.GetItemFileName(Data);
	    }

        /// <summary>
        /// Data stays null until LoadFromFileSystem fills it.
        /// </summary>
        public ProjectItemData(string clientName, string fileName)
	    {
            ClientName = clientName;
            ItemFileName = fileName;
	    }

        public ProjectItemData(){}

        [DataMember]
        public byte[] Data { get; set; }

        void IProjectFile.SaveToFileSystem( string pathRoot )
		{
			// Data must be non-null, and an empty array is rejected.
			if (Data.Length == 0)
			{
                throw new InvalidOperationException("Invalid save data for file " + ItemFileName);
			}
			if (string.IsNullOrWhiteSpace(ClientName))
			{
                throw new InvalidOperationException("Invalid save directory name for file " + ItemFileName);
			}

            string saveDir = EnsureUnderRoot(pathRoot, Path.Combine( pathRoot, ClientName));
            string saveFileName = EnsureUnderRoot(pathRoot, Path.Combine(saveDir, ItemFileName + FileExtension));
			Directory.CreateDirectory(saveDir);
			// FileMode.Create truncates an existing file, and WriteThrough writes through any
			// intermediate cache to the disk.
			using (var write = new FileStream(saveFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 65536, FileOptions.WriteThrough))
			{
				write.Write(Data, 0, Data.Length);
			}
		}

        void IProjectFile.LoadFromFileSystem( string pathRoot )
		{
			if (string.IsNullOrWhiteSpace(ClientName))
			{
                throw new InvalidOperationException("Invalid load directory name for file " + ItemFileName);
			}

            // The path passed here has no extension; LoadData adds its own, ".dat" here or ".xml"
            // in the legacy subclass.
            LoadData(EnsureUnderRoot(pathRoot, Path.Combine(pathRoot, ClientName, ItemFileName)));
		    ItemName = ClientDataHeader.GetItemName(Data);
		}

        private static string EnsureUnderRoot(string pathRoot, string path)
        {
            // The root is made absolute with exactly one trailing separator, so a root of "/data"
            // does not match "/data2/x". An empty root means the current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(pathRoot) ? "." : pathRoot)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves "..", so "/data/../etc" becomes "/etc" and is rejected; the
            // comparison ignores case.
            if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Item path is outside of " + pathRoot);
            }
            return path;
        }

        protected virtual void LoadData(string filePath)
        {
            filePath += FileExtension;
            if(File.Exists(filePath))
            {
                Data = File.ReadAllBytes( filePath);
            }
            else
            {
                throw new FileNotFoundException("File for reading data no longer exists!");
            }
        }

        String IProjectFile.ItemDetails()
		{
			return ClientName + ":" + ItemFileName;
		}

        public override string ToString()
        {
            return ((IProjectFile) this).ItemDetails() + ":bytes=" + (Data==null?"NULL":Data.Length.ToString() );
        }
    }
}
