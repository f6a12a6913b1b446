using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using Ionic.Zip;
using PRIRORA.Severity;


namespace PRIRORA.TalbeVik.Platform.FileSystem
{
	/// <summary>
	/// Zip helpers over DotNetZip; most failures are logged and rethrown as ZipFileOpException.
	/// </summary>
	public class Archiver
	{
		private const int BufferSize = 65536;

		private readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(Archiver));

		public Archiver()
		{
		}

		/// <summary>
		/// An empty or whitespace comment leaves the archive without a comment.
		/// </summary>
		public void Zip(string zipFilePath, string dirPath, string comment = "")
		{
			trace.TraceEvent(TraceEventType.Information, 0,
					"Zip called with dir path {0}, archive path {1}, comment='{2}'", dirPath, zipFilePath, comment);
			if (!Directory.Exists(dirPath))
			{
				throw new ZipFileOpException("Archiver: invalid directory");
			}

			// An empty directory is refused so an empty archive is never written.
			if (Directory.GetDirectories(dirPath).Length == 0 && Directory.GetFiles(dirPath).Length == 0)
			{
				throw new ZipFileOpException("Archiver: no data to create archive");
			}
			try
			{
				// Truncate overwrites an existing archive; CreateNew is used only when the file is
				// absent.
				FileMode mode = File.Exists(zipFilePath) ? FileMode.Truncate : FileMode.CreateNew;
				using (FileStream output = new FileStream(zipFilePath, mode, FileSystemRights.Write, FileShare.None,
						BufferSize,
						FileOptions.None))
				{
					using (ZipFile z = new ZipFile())
					{
						// The whole directory tree is added.
						z.AddDirectory(dirPath);

						if (!String.IsNullOrWhiteSpace(comment))
						{
							z.Comment = comment;
						}
						z.Save(output);
					}
					// Flush(true) pushes the data through to disk before the stream is closed.
					output.Flush(true);
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Unzip: Could not Zip archive: exception {0}", ex);
				throw new ZipFileOpException("Archiver: Could not Zip archive", ex);
			}
		}

		public void UnZip(string zipFilePath, string unpackDestPath)
		{
			// Null, empty or whitespace paths are rejected before the archive is opened.
			if (String.IsNullOrWhiteSpace(zipFilePath) || String.IsNullOrWhiteSpace(unpackDestPath))
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Unzip: bad archive path");
				throw new ZipFileOpException("Bad path for unzip");
			}

			trace.TraceEvent(TraceEventType.Information, 0, "Unzip called with archive path {0} destPath {1}",
					zipFilePath, unpackDestPath);
			try
			{
				using (ZipFile zip = new ZipFile(zipFilePath))
				{
					zip.ExtractAll(unpackDestPath);
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Unzip: Could not Unzip archive: exception {0}", ex);
				throw new ZipFileOpException("Archiver: Could not unzip archive", ex);
			}
		}

		/// <summary>
		/// Returns "" when the file cannot be read, so that result does not tell a missing comment
		/// from a failure.
		/// </summary>
		public string GetComment(string zipFilePath)
		{
			try
			{
				// The file is opened without sharing, so other readers or writers fail meanwhile.
				using (FileStream input = new FileStream(zipFilePath, FileMode.Open, FileSystemRights.Read, FileShare.None,
						BufferSize,
						FileOptions.None))

				{
					using (ZipFile zip = ZipFile.Read(input))
					{
						return zip.Comment;
					}
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "cannot get comment for this file ({0}) {1}", zipFilePath ?? "NULL", ex.Message);
			}

			return "";
		}


		/// <summary>
		/// A null comment leaves the archive untouched; an empty string clears the comment.
		/// </summary>
		public void SetComment(string zipFilePath, string comment)
		{
			if (comment == null)
			{
				return;
			}

			try
			{
				using (ZipFile zip = ZipFile.Read(zipFilePath))
				{
					zip.Comment = comment;
					// The archive is rewritten in place at the same path.
					zip.Save(zipFilePath);
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Could not set archive comment on ({0}) {1}", zipFilePath, ex);
				throw new ZipFileOpException("Archiver: Could not set archive comment.", ex);
			}
		}

		/// <summary>
		///   Function that returns an array of entries in a zip file/archive
		///   which match the input path's criteria.
		/// </summary>
		/// <param name="zipFilePath">The path of the archive from which we'll get entries</param>
		/// <param name="zipEntryPathNames">
		///   String containing zip or regex path/criteria. Check DotNetZip lib for more
		///   information on the "Select()" function
		/// </param>
		/// <returns>A collection (and possibly empty) of zip entry matching our criteria</returns>
		/// <exception cref="FileNotFoundException"></exception>
		/// <exception cref="ZipFileOpException">If anything goes wrong in the unzip process</exception>
		public IEnumerable<ZipEntryStreamData> TryGetZipEntryStreamDatas(string zipFilePath,
				IEnumerable<string> zipEntryPathNames)
		{
			try
			{
				if (!File.Exists(zipFilePath))
				{
					trace.TraceEvent(TraceEventType.Error, 0, "TryGetZipEntryStreamDatas: no Zip zrchive path {0} exists", zipFilePath);
					throw new FileNotFoundException("Archive '" + zipFilePath + "' not found");
				}

				List<ZipEntryStreamData> zipEntryStreamDatas = new List<ZipEntryStreamData>();
				using (ZipFile zip = new ZipFile(zipFilePath))
				{
					// Names that are not in the archive are skipped, so the result may be shorter
					// than the input or empty.
					foreach (string aZipEntryPathName in zipEntryPathNames)
					{
						ZipEntry zipEntry = zip[aZipEntryPathName];
						if (zipEntry != null)
						{
							ZipEntryStreamData zipEntryStreamData = new ZipEntryStreamData
							{
								ZipEntryPathName = aZipEntryPathName,
								ZipEntryStream = new MemoryStream()
							};
							zipEntry.Extract(zipEntryStreamData.ZipEntryStream);
							// Each stream is rewound so the caller can read it from the start.
							zipEntryStreamData.ZipEntryStream.Seek(0, SeekOrigin.Begin);
							zipEntryStreamDatas.Add(zipEntryStreamData);
						}
					}
				}

				return zipEntryStreamDatas;
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "TryGetZipEntryStreamDatas threw {0}", ex);
				throw new ZipFileOpException("TryGetZipEntryStreamDatas Could not process Zip file " + zipFilePath,
						ex);
			}
		}

		/// <summary>
		///   Reads a named entry from a named zip file and writes its contents into the given stream
		/// </summary>
		/// <param name="zipFilePath">Filepath to the Zip file (actual file system path)</param>
		/// <param name="fileEntryToRead">The entry to read from the Zip file (entry within Zip)</param>
		/// <param name="s">Stream that receives the entry's contents</param>
		public void ReadZipEntryToStream(string zipFilePath, string fileEntryToRead, Stream s)
		{
			try
			{
				if (!File.Exists(zipFilePath))
				{
					trace.TraceEvent(TraceEventType.Error, 0, "ReadZipEntryToStream: no Zip zrchive path {0} exists",
							zipFilePath);
					throw new FileNotFoundException("Archive '" + zipFilePath + "' not found");
				}

				using (ZipFile zip = new ZipFile(zipFilePath))
				{
					ZipEntry zipEntry = zip[fileEntryToRead];
					if (zipEntry != null)
					{
						zipEntry.Extract(s);
					}
					else
					{
						trace.TraceEvent(TraceEventType.Error, 0, "ReadZipEntryToStream: the file '{0}' in Zip zrchive path '{1}' could not be found", fileEntryToRead, zipFilePath);
						throw new FileNotFoundException($"File '{fileEntryToRead}' not found in archive '{zipFilePath}'");
					}
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "ReadZipEntryToStream threw {0}", ex);
				throw new ZipFileOpException("ReadZipEntryToStream: Could not Read file " + zipFilePath, ex);
			}
		}

		/// <summary>
		///   Check if a given zip entry exists in a zip file.
		/// </summary>
		/// <param name="zipFilePath">Filepath to the Zip file (actual file system path)</param>
		/// <param name="zipFileEntry">String containing File entry within zip</param>
		/// <returns>true if the entry exists; false otherwise.</returns>
		public bool ZipEntryExists(string zipFilePath, string zipFileEntry)
		{
			try
			{
				if (!File.Exists(zipFilePath))
				{
					trace.TraceEvent(TraceEventType.Error, 0, "ZipEntryExists: no Zip zrchive path {0} exists", zipFilePath);
					throw new FileNotFoundException("Archive '" + zipFilePath + "' not found");
				}

				using (ZipFile zip = new ZipFile(zipFilePath))
				{
					return zip[zipFileEntry] != null;
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "ZipEntryExists threw {0}", ex);
				throw new ZipFileOpException("ZipEntryExists: Could not Read file " + zipFilePath, ex);
			}
		}


		/// <summary>
		///   Writes from a stream into a named entry in a named zip file on disk
		/// </summary>
		/// <param name="zipFilePath">Filepath to the Zip file (actual file system path)</param>
		/// <param name="zipFileEntry">String containing File entry within zip</param>
		/// <param name="s">Stream to write from into the zip file</param>
		public void WriteZipEntryViaStream(string zipFilePath, string zipFileEntry, Stream s)
		{
			try
			{
				if (!File.Exists(zipFilePath))
				{
					trace.TraceEvent(TraceEventType.Error, 0, "WriteZipEntryViaStream: no Zip zrchive path {0} exists",
							zipFilePath);
					throw new FileNotFoundException("Archive '" + zipFilePath + "' not found");
				}

				using (ZipFile zip = new ZipFile(zipFilePath))
				{
					// Replaces the entry if it exists, otherwise adds it; the stream is read from
					// its current position.
					zip.UpdateEntry(zipFileEntry, s);
					// Save with no path rewrites the archive it was opened from.
					zip.Save();
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "WriteZipEntryViaStream threw {0}", ex);
				throw new ZipFileOpException("WriteZipEntryViaStream: Could not Read file " + zipFilePath, ex);
			}
		}

		/// <summary>
		/// Prints each entry to the console for diagnostics; all errors are only logged.
		/// </summary>
		public void DiagPrintZipEntries(string zipFilePath)
		{
			try
			{
				if (!File.Exists(zipFilePath))
				{
					trace.TraceEvent(TraceEventType.Error, 0, "DiagPrintZipEntries: no Zip zrchive path {0} exists", zipFilePath);
					return;
				}

				using (ZipFile zip = new ZipFile(zipFilePath))
				{
					foreach (ZipEntry zipEntry in zip)
					{
						Console.WriteLine("{0} {1}", zipEntry.FileName, zipEntry);
					}
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "DiagPrintZipEntries threw {0}", ex);
			}
		}
	}
}
