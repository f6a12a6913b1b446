/*
 * Wraps the DotNetZip library to build, unpack, query and patch .zip archives on disk, one archive
 * per call, with no state kept between calls beyond a trace source. Each public method opens the
 * archive in a using block, does its work and disposes it before returning, so nothing stays open
 * afterwards. Failures are logged through the trace source and most are rethrown as
 * ZipFileOpException with the original as the inner exception, while GetComment and
 * DiagPrintZipEntries log and carry on. ZipEntryStreamData carries an entry name with its unpacked
 * bytes back from TryGetZipEntryStreamDatas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using Ionic.Zip;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// Pairs a name looked up in an archive with a MemoryStream holding that entry's unpacked
    /// bytes; the stream belongs to whoever receives the object and is never disposed in this
    /// class.
    /// </summary>
    public class ZipEntryStreamData
    {
        private string m_zipEntryPathName;
        public string ZipEntryPathName
        {
            get
            {
                return m_zipEntryPathName;
            }

            set
            {
                m_zipEntryPathName = value;
            }
        }

        private MemoryStream m_zipEntryStream;
        public MemoryStream ZipEntryStream
        {
            get
            {
                return m_zipEntryStream;
            }

            set
            {
                m_zipEntryStream = value;
            }
        }
    }

    public class Archiver
    {

        // gotta have a buffer size
        private const int BufferSize = 65536;

        /// <summary>
        /// One trace source shared by every method of an instance; all diagnostics, including
        /// caught exceptions, go through it.
        /// </summary>
        private readonly SeverityTraceSource m_trace = new SeverityTraceSource("Archiver");

        // ctor
        public Archiver()
        {

        }

        /// <summary>
        /// Packs the whole tree under dirPath into zipFilePath, replacing any file already there.
        /// The two argument checks sit outside the try, so they reach the caller as their own
        /// ZipFileOpException rather than a wrapped one. The comment is stored only when it holds
        /// some non-whitespace text.
        /// </summary>
        public void Zip(string zipFilePath, string dirPath, string comment = "")
        {
            m_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Zip called with dir path {0}, archive path {1}, comment='{2}'", dirPath, zipFilePath, comment);
            if (!Directory.Exists(dirPath))
            {
                throw new ZipFileOpException("Archiver: invalid directory");
            }

            // what if the directory is empty - a zip can totally handle an empty directory in a .zip mathematically, but you would need to handle creation of that directory on the consuming side
            if ((Directory.GetDirectories(dirPath).Length <= 0) && (Directory.GetFiles(dirPath).Length <= 0))
            {
                // A directory holding nothing fails here, but one holding only an empty subfolder
                // passes, since GetDirectories then returns one item.
                throw new ZipFileOpException("Archiver: no data to create archive");
            }
            
            try
            {
                // Truncate an existing archive, otherwise create a new one
                FileMode fileMode = File.Exists(zipFilePath) ? FileMode.Truncate : FileMode.CreateNew;
                
                // let's work with big streams and dispose of as we leave
                using (FileStream zipArchiveStream = new FileStream(zipFilePath, fileMode, FileSystemRights.Write, FileShare.None, BufferSize, FileOptions.None))
                {
                    // ZipFile wants to seek and write, thus needing the stream for the whole operation, 
                    // so the trick is to add a using inside the using!
                    using (ZipFile zipFile = new ZipFile())
                    {
                        zipFile.AddDirectory(dirPath); // take whole directory as is and archive it
                        
                        //Archive policy allows for no actual comments, but a default value is there...
                        if (!string.IsNullOrWhiteSpace(comment))
                        {
                            zipFile.Comment = comment;
                        }

                        // Writing into the open FileStream rather than to a path means the archive
                        // is produced under the FileShare.None handle taken above.
                        zipFile.Save(zipArchiveStream);
                    }

                    // now flush to make sure we are writing our zip file correctly
                    zipArchiveStream.Flush(true);
                }

            }
            catch (Exception e)
            {
                
                m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unzip: Could not Zip archive: exception {0}", e);
                throw new ZipFileOpException("Archiver: Could not Zip archive", e);
            }
        }

        /// <summary>
        /// Extracts every entry of an existing archive under unpackDestPath. Null, empty or
        /// whitespace paths are rejected before the call is logged; any later failure, such as a
        /// missing or unreadable archive, comes back as ZipFileOpException wrapping the cause.
        /// </summary>
        public void UnZip(string zipFilePath, string unpackDestPath)
        {
            if (string.IsNullOrWhiteSpace(zipFilePath) || string.IsNullOrWhiteSpace(unpackDestPath))
            {
                m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unzip: bad archive path");
                throw new ZipFileOpException("Bad path for unzip");
            }

            m_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Unzip called with archive path {0} destPath {1}", zipFilePath, unpackDestPath);
            try
            {

                using (ZipFile zipFile = new ZipFile(zipFilePath))
                {
                    zipFile.ExtractAll(unpackDestPath);
                }
            
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unzip: Could not Unzip archive: exception {0}", e);
                throw new ZipFileOpException("Archiver: Could not unzip archive", e);
            }
        }

        /// <summary>
        /// Opens the archive read-only and returns its comment as DotNetZip parses it. It never
        /// throws: a missing file, a locked file or bad archive data is logged with the message
        /// only and the empty string is returned, so an empty result can also mean failure.
        /// </summary>
        public string GetComment(string zipFilePath)
        {
            try
            {
                using (FileStream zipArchiveStream = new FileStream(zipFilePath, FileMode.Open, FileSystemRights.Read, FileShare.None, BufferSize, FileOptions.None))
                {
                    using (ZipFile zipFile = ZipFile.Read(zipArchiveStream))
                    {
                        string comment = zipFile.Comment;
                        return comment;
                    }
                }
            }
            catch (Exception e)
            {
                // The ?? keeps the log line readable when the call was made with a null path.
                m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "cannot get comment for this file ({0}) {1}", zipFilePath ?? "NULL", e.Message);
            }
            return "";
        }

        /// <summary>
        /// Rewrites the archive's comment in place while holding the file locked. A null comment
        /// leaves the file untouched and raises nothing, while an empty string is still written.
        /// The file is copied into memory, read and re-saved there, then written back over the
        /// original through the same handle.
        /// </summary>
        public void SetComment(string zipFilePath, string comment)
        {
            if (comment == null)
            {
                return;
            }
            try
            {
                using (FileStream zipArchiveStream = new FileStream(zipFilePath, FileMode.Open, FileSystemRights.Modify, FileShare.None, BufferSize, FileOptions.None))
                using (MemoryStream archiveCopy = new MemoryStream())
                using (MemoryStream updatedArchive = new MemoryStream())
                {
                    // The ZipFile reads from this in-memory copy, so the file stream stays free to
                    // be rewritten once the new archive is built.
                    zipArchiveStream.CopyTo(archiveCopy);
                    // CopyTo leaves the copy's position at its end; rewinding lets ZipFile.Read
                    // start at the first byte.
                    archiveCopy.Seek(0, SeekOrigin.Begin);
                    using (ZipFile zipFile = ZipFile.Read(archiveCopy))
                    {
                        zipFile.Comment = comment;
                        // Saved through the stream opened above, which is still held with
                        // FileShare.None.
                        zipFile.Save(updatedArchive);
                    }
                    // Cutting the file to zero length before writing removes old bytes that would
                    // otherwise trail after a shorter new archive.
                    zipArchiveStream.SetLength(0);
                    updatedArchive.WriteTo(zipArchiveStream);
                    // Flush(true) pushes buffered bytes through to the disk before the handle is
                    // released.
                    zipArchiveStream.Flush(true);
                }
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not set archive comment on ({0}) {1}", zipFilePath, e);
                throw new ZipFileOpException("Archiver: Could not set archive comment.", e);
            }
        }

        // returns one or more matches for .zip entries with names given in the list passed in
        public IEnumerable<ZipEntryStreamData> TryGetZipEntryStreamDatas(string zipFilePath, IEnumerable<string> zipEntryPathNames) 
        {
            // Any exception in this block, including the FileNotFoundException thrown just below,
            // reaches the caller as ZipFileOpException with that exception inside.
            try
            {
                if (!File.Exists(zipFilePath))
                {
                    m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "TryGetZipEntryStreamDatas: no Zip zrchive path {0} exists", zipFilePath);
                    throw new FileNotFoundException("Archive '" + zipFilePath + "' not found");
                }

                // The list is filled completely before returning, so every stream holds its data
                // before the archive is closed. Names without an entry are skipped with no error:
                // asking for "a.txt" and "missing.txt" when only a.txt exists yields one item, an
                // empty name list yields an empty list, and a name given twice yields two items,
                // each with its own stream.
                List<ZipEntryStreamData> zipEntryStreamDatas = new List<ZipEntryStreamData>();

                
                using (ZipFile zipFile = new ZipFile(zipFilePath))
                {

                    foreach (string s in zipEntryPathNames)
                    {
                        // The indexer gives null for a name that has no entry, which the check
                        // below relies on.
                        ZipEntry zipEntry = zipFile[s];
                        if (null != zipEntry)
                        {
                            ZipEntryStreamData d = new ZipEntryStreamData { ZipEntryPathName = s, ZipEntryStream = new MemoryStream() };
                            zipEntry.Extract(d.ZipEntryStream);
                            // Extract leaves the stream at its end; rewinding lets the caller read
                            // the contents from the first byte.
                            d.ZipEntryStream.Seek(0, SeekOrigin.Begin);
                            zipEntryStreamDatas.Add(d);

                        }
                    }
                    
                }
                return zipEntryStreamDatas;
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "TryGetZipEntryStreamDatas threw {0}", e);
                throw new ZipFileOpException("TryGetZipEntryStreamDatas Could not process Zip file " + zipFilePath, e);

            }

        }

        // Read file from archive to given Stream - the caller will need to know and handle text vs. binary file names being opened
        public void ReadZipEntryToStream(string zipFilePath, string fileEntryToRead, Stream s)
        {
            // Both a missing archive and a missing entry throw FileNotFoundException inside this
            // try, so each reaches the caller wrapped in ZipFileOpException.
            try
            {
                if (!File.Exists(zipFilePath))
                {
                    m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReadZipEntryToStream: no Zip zrchive path {0} exists", zipFilePath);
                    throw new FileNotFoundException("Archive '" + zipFilePath + "' not found");
                }
                using (ZipFile zipFile = new ZipFile(zipFilePath))
                {

                    ZipEntry zipEntry = zipFile[fileEntryToRead];
                    if (null != zipEntry)
                    {
                        // Bytes are written at the current position of s, and s is left open and
                        // not rewound; the caller owns it.
                        zipEntry.Extract(s);
                    }
                    else
                    {
                        m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReadZipEntryToStream: the file '{0}' in Zip zrchive path '{1}' could not be found", fileEntryToRead, zipFilePath);
                        throw new FileNotFoundException(string.Format("File '{0}' not found in archive '{1}'", fileEntryToRead, zipFilePath));
                    }

                }
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReadZipEntryToStream threw {0}", e);
                throw new ZipFileOpException("ReadZipEntryToStream: Could not Read file " + zipFilePath, e);

            }

        }

        // Check if zip file entry exists (.zip internal path) 
        public bool ZipEntryExists(string zipFilePath, string zipFileEntry)
        {
            // A missing archive counts as an error rather than a false answer: it throws, and the
            // catch wraps it in ZipFileOpException.
            try
            {
                if (!File.Exists(zipFilePath))
                {
                    m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ZipEntryExists: no Zip zrchive path {0} exists", zipFilePath);
                    throw new FileNotFoundException("Archive '" + zipFilePath + "' not found");
                }

                using (ZipFile zipFile = new ZipFile(zipFilePath))
                {
                    // True only when the indexer finds an entry for the given internal path.
                    return null != zipFile[zipFileEntry];
                }
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ZipEntryExists threw {0}", e);
                throw new ZipFileOpException("ZipEntryExists: Could not Read file " + zipFilePath, e);

            }
        }

        public void WriteZipEntryViaStream(string zipFilePath, string zipFileEntry, Stream s)
        {

            // For now we may assume file entry has been determined to exist 
            // If not, it gets added anyway automagically - very easy programming with DotNetZip 
            try
            {
                // Checking first means the ZipFile below is only ever built over an archive
                // already on disk.
                if (!File.Exists(zipFilePath))
                {
                    m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WriteZipEntryViaStream: no Zip zrchive path {0} exists", zipFilePath);
                    throw new FileNotFoundException("Archive '" + zipFilePath + "' not found");
                }

                using (ZipFile zipFile = new ZipFile(zipFilePath))
                {
                    // UpdateEntry replaces the entry of that name or adds it, and Save with no
                    // argument writes the archive back to the file it was read from.
                    zipFile.UpdateEntry(zipFileEntry, s);
                    zipFile.Save();
                }
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WriteZipEntryViaStream threw {0}", e);
                throw new ZipFileOpException("WriteZipEntryViaStream: Could not Read file " + zipFilePath, e);

            }

        }

        /// <summary>
        /// Lists each entry's name and text form on the console; it never throws, since a missing
        /// archive just returns and any exception is only logged.
        /// </summary>
        public void DiagPrintZipEntries(string zipFilePath)
        {
            try
            {
                if (!File.Exists(zipFilePath))
                {
                    m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DiagPrintZipEntries: no Zip zrchive path {0} exists", zipFilePath);
                    // Not throwing here since this is a debug method - just returning out of call
                    return;
                }

                using (ZipFile zipFile = new ZipFile(zipFilePath))
                {
                    foreach (ZipEntry e in zipFile)
                    {
                        Console.WriteLine("{0} {1}", e.FileName, e);
                    }
                }
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DiagPrintZipEntries threw {0}", e);
                // not throwing, diag print only
            }
        }

    }
}
