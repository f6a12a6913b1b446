/*
 * Wraps file and directory work behind static helpers for a browser that stays inside a limit
 * directory, and for checked user copy, move, delete, rename and attribute changes. The browse
 * methods read and update a LimitDirInfo, whose CurPos is the current folder and whose Limit is
 * the lowest folder the user may ascend to. Each public User* operation logs its request, runs
 * guard checks (source roots, free space, read-only flags, protected paths) that throw
 * FileOpException, and then calls the private copy, move or delete helpers. Those helpers also
 * report failures as FileOpException, so callers get one exception type with a short base-name
 * message. The class shares one DiskManager and one Archiver, and the zip methods at the end only
 * forward to that Archiver.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.AccessControl;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
namespace PRIRORA.TalbeVik.Platform.FileSystem
{
	public static class FileSystemFuncs
	{
		/// <summary>
		/// Read and write buffer size, in bytes, for both FileStreams that CopyFile opens (64 KiB).
		/// </summary>
		private const int BufferSize = 65536;

		/// <summary>
		/// Shared trace source for every method here; most catch blocks log the full exception
		/// through it before rethrowing or wrapping.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("FileSystemFuncs", SourceLevels.Information);

		/// <summary>
		/// Single shared instance that supplies UI paths and drive names for DirItems and free
		/// space for CheckFreeSpace; DiskMgr also exposes it to callers.
		/// </summary>
		private static readonly DiskManager diskManager = new DiskManager();

		private static readonly Archiver archiver = new Archiver();

		/// <summary>
		/// Raised by UserCopyFiles with the original source paths, and only after every one of them
		/// has been copied without an exception.
		/// </summary>
		public static event FileSystemFuncs.FilePathsChangeHandler UserCopyOperationEvent;

		/// <summary>
		/// Returns the items in limitDirInf.CurPos: directories first, then files, each group in
		/// natural name order, with names starting with '.' left out. Every item's browse limit is
		/// then reset to the caller's Limit, which replaces the item-root limit set in
		/// MakeDirItemUIInfo. A null searchFilters lists all files; otherwise only files that match
		/// the given patterns are listed. Any failure is logged and rethrown as FileOpException
		/// with the inner exception attached.
		/// </summary>
		public static List<DirItem> GetDirContents(LimitDirInfo limitDirInf, IEnumerable<string> searchFilters = null)
		{
			try
			{
				List<DirItem> list = FileSystemFuncs.GetDirectoryItems(limitDirInf.CurPos).Concat(FileSystemFuncs.GetFileItems(limitDirInf.CurPos, searchFilters)).ToList<DirItem>();
				list.ForEach(delegate(DirItem di)
				{
					di.UpdateBrowseLimit(limitDirInf.Limit.FullName);
				});
				return list;
			}
			catch (Exception ex)
			{
				// CurPos can be null here, so the log and the message use a placeholder instead of
				// dereferencing it.
				string text = (limitDirInf.CurPos == null) ? "NULL" : limitDirInf.CurPos.FullName;
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "GetDirContents: dir '{0}' exception {1}", new object[]
				{
					text,
					ex
				});
				throw new FileOpException(string.Format("Error when reading directory '{0}': {1}", FileSystemFuncs.GetBaseName(text), ex.Message), ex);
			}
		}

		/// <summary>
		/// Builds a DirItem for a file and fills in its UI path, drive name and default browse
		/// limit; exceptions from DiskManager propagate.
		/// </summary>
		public static DirItem GetDirItem(FileInfo fileInf)
		{
			DirItem dirItem = new DirItem(fileInf);
			FileSystemFuncs.MakeDirItemUIInfo(dirItem);
			return dirItem;
		}

		public static DirItem GetDirItem(DirectoryInfo dirInf)
		{
			DirItem dirItem = new DirItem(dirInf);
			FileSystemFuncs.MakeDirItemUIInfo(dirItem);
			return dirItem;
		}

		/// <summary>
		/// Collects the files in dir, either all of them or the files matching each search pattern
		/// in turn, then drops dot-prefixed names and maps them to DirItems. The result is a
		/// deferred OrderBy query, so the DirItems and their UI info are built only when
		/// GetDirContents enumerates it.
		/// </summary>
		private static IEnumerable<DirItem> GetFileItems(DirectoryInfo dir, IEnumerable<string> searchFilters)
		{
			List<FileInfo> list;
			if (searchFilters == null)
			{
				list = dir.GetFiles().ToList<FileInfo>();
			}
			else
			{
				list = new List<FileInfo>();
				foreach (string searchPattern in searchFilters)
				{
					list.AddRange(dir.GetFiles(searchPattern));
				}
			}
			list = (from a in list
			where !a.Name.StartsWith(".")
			select a).ToList<FileInfo>();
			return list.Select((FileInfo a) => FileSystemFuncs.GetDirItem(a)).OrderBy((DirItem a) => a.ItemName, NaturalSortComparer.Ascending);
		}

		/// <summary>
		/// Same dot-name filter and natural sort as GetFileItems, but for subdirectories; it is
		/// also a deferred query.
		/// </summary>
		private static IEnumerable<DirItem> GetDirectoryItems(DirectoryInfo dir)
		{
			return dir.GetDirectories().Where((DirectoryInfo a) => !a.Name.StartsWith(".")).Select((DirectoryInfo a) => FileSystemFuncs.GetDirItem(a)).OrderBy((DirItem a) => a.ItemName, NaturalSortComparer.Ascending);
		}

		/// <summary>
		/// Fills in the display path and drive name of a DirItem from the shared DiskManager, and
		/// limits browsing to the item's own root until a caller narrows it. Errors are logged and
		/// rethrown unchanged, so GetDirContents wraps them in its own FileOpException.
		/// </summary>
		private static void MakeDirItemUIInfo(DirItem dirItem)
		{
			try
			{
				dirItem.UIPath = FileSystemFuncs.diskManager.GetUserPath(dirItem.ItemFullPath);
				dirItem.UIDriveName = FileSystemFuncs.diskManager.GetDriveUserName(dirItem.ItemFullPath);
				dirItem.UpdateBrowseLimit(dirItem.ItemRoot);
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "MakeDirItemUIInfo: exception {0}", new object[]
				{
					ex
				});
				throw;
			}
		}

		public static DiskManager DiskMgr
		{
			get
			{
				return FileSystemFuncs.diskManager;
			}
		}

		/// <summary>
		/// Moves CurPos up one level in place and returns the same object, but only when a parent
		/// exists, both CurPos and Limit exist, and CurPos is not already at the Limit. The Limit
		/// test is an exact FullName string compare, so the method stays at the limit only if
		/// CurPos reaches it by that exact name. If any check throws, the method logs the error and
		/// returns null instead of the object.
		/// </summary>
		public static LimitDirInfo AscendBrowseDir(LimitDirInfo limitDirInf)
		{
			try
			{
				if (limitDirInf.CurPos.Parent != null && limitDirInf.CurPos.Exists && limitDirInf.Limit.Exists && limitDirInf.CurPos.FullName != limitDirInf.Limit.FullName)
				{
					limitDirInf.CurPos = limitDirInf.CurPos.Parent;
				}
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "AscendBrowseDir: dir '{0}' exception {1}", new object[]
				{
					(limitDirInf.CurPos == null) ? "NULL" : limitDirInf.CurPos.FullName,
					ex
				});
				return null;
			}
			return limitDirInf;
		}

		/// <summary>
		/// Points CurPos at newDirPath if that path is an existing directory. When createDir is
		/// true, a missing directory is first created and then used. In every other case the object
		/// is returned unchanged, including when the path names an existing file or is refused by
		/// the limit check. The same instance is mutated and returned.
		/// </summary>
		public static LimitDirInfo ChangeBrowseDir(LimitDirInfo curLimitDirInf, string newDirPath, bool createDir = false)
		{
			FileSystemFuncs.trace.TraceEvent(TraceEventType.Verbose, 0, "ChangeBrowseDir called with new='{0}' current='{1}'", new object[]
			{
				newDirPath,
				(curLimitDirInf.CurPos == null) ? "NULL" : curLimitDirInf.CurPos.FullName
			});
			try
			{
				// CheckPathIsRooted(newDirPath, Limit.Parent) is true when the limit's parent
				// equals newDirPath or lies beneath it. So the limit's parent and every ancestor
				// of it are refused. Example: with Limit C:\Proj\Root, a newDirPath of C:\Proj or
				// C:\ leaves CurPos as it was. If the path check throws, it also returns true, so
				// the request is refused.
				if (curLimitDirInf.Limit.Parent != null && FileSystemFuncs.CheckPathIsRooted(newDirPath, curLimitDirInf.Limit.Parent.FullName))
				{
					return curLimitDirInf;
				}
				FileInfo fileInfo = new FileInfo(newDirPath);
				DirectoryInfo directoryInfo = new DirectoryInfo(newDirPath);
				if (fileInfo.Exists)
				{
					return curLimitDirInf;
				}
				if (!directoryInfo.Exists)
				{
					if (createDir)
					{
						directoryInfo.Create();
						curLimitDirInf.CurPos = directoryInfo;
					}
				}
				else
				{
					curLimitDirInf.CurPos = directoryInfo;
				}
			}
			catch (Exception ex)
			{
				string text = (curLimitDirInf.CurPos == null) ? "NULL" : curLimitDirInf.CurPos.FullName;
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "ChangeBrowseDir: cur '{0}' new '{1}' exception {2}", new object[]
				{
					text,
					newDirPath,
					ex
				});
				throw new FileOpException(string.Format("Error when changing directory: cur '{0}' new '{1}': {2}", FileSystemFuncs.GetBaseName(text), FileSystemFuncs.GetBaseName(newDirPath), ex.Message), ex);
			}
			return curLimitDirInf;
		}

		/// <summary>
		/// Builds a LimitDirInfo for the drive whose letter is driveName's first character, with
		/// rootDir as the limit, creating the limit directory if needed. Every exception, including
		/// the "not available" FileOpException thrown inside this try, is caught and logged, so the
		/// caller only sees a null return.
		/// </summary>
		public static LimitDirInfo ChangeBrowseDrive(string driveName, string rootDir)
		{
			try
			{
				if (!FileSystemFuncs.DiskIsReady(driveName))
				{
					FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "ChangeBrowseDrive: Disk '{0}' is not available", new object[]
					{
						driveName
					});
					throw new FileOpException(string.Format("Disk '{0}' is not available", driveName));
				}
				LimitDirInfo limitDirInfo = new LimitDirInfo(new DriveInfo(driveName[0].ToString(CultureInfo.InvariantCulture)).Name, rootDir);
				if (!limitDirInfo.Limit.Exists)
				{
					limitDirInfo.Limit.Create();
					// Refresh makes the cached Exists state of Limit reflect the directory that
					// was just created, so later Limit.Exists checks (for example in
					// AscendBrowseDir) see true.
					limitDirInfo.Limit.Refresh();
					return limitDirInfo;
				}
				return limitDirInfo;
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "ChangeBrowseDrive: driveName '{0}' rootDir '{1}' exception {2}", new object[]
				{
					driveName,
					rootDir,
					ex
				});
			}
			return null;
		}

		/// <summary>
		/// Only the first character of diskName is used as the drive letter, so "D", "D:" and
		/// "D:\data" all test drive D; the name must not be empty.
		/// </summary>
		public static bool DiskIsReady(string diskName)
		{
			return new DriveInfo(diskName[0].ToString(CultureInfo.InvariantCulture)).IsReady;
		}

		/// <summary>
		/// True for an existing directory or file; both helpers return false rather than throw on a
		/// malformed path.
		/// </summary>
		public static bool PathExists(string path)
		{
			return FileSystemFuncs.IsValidDir(path) || FileSystemFuncs.IsValidFile(path);
		}

		/// <summary>
		/// Returns false instead of throwing when FileInfo rejects the path, for example on invalid
		/// characters; the error is still logged.
		/// </summary>
		public static bool IsValidFile(string path)
		{
			bool result;
			try
			{
				FileInfo fileInfo = new FileInfo(path);
				result = fileInfo.Exists;
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "IsValidFile: exception {0}", new object[]
				{
					ex
				});
				result = false;
			}
			return result;
		}

		public static bool IsValidDir(string path)
		{
			bool result;
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(path);
				result = directoryInfo.Exists;
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "IsValidDir: exception {0}", new object[]
				{
					ex
				});
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Checks the copy request and dispatches it to CopyDirectory, with recursion on, or to
		/// CopyFile. The checks, in order: the source must exist, destDir must be an existing
		/// directory, destDir must not be the source or lie inside it, and the two full paths must
		/// differ. The return value is false when the extension filter skipped at least one file,
		/// and true when everything was copied.
		/// </summary>
		public static bool CopyFileOrDirectory(string sourcePath, string destDir, WriteMode mode = WriteMode.NoOverWrite, IEnumerable<string> extensionFilter = null)
		{
			FileSystemFuncs.trace.TraceEvent(TraceEventType.Verbose, 0, "CopyFileOrDirectory called with src '{0}' dest '{1}'", new object[]
			{
				sourcePath,
				destDir
			});
			bool isDirectory = Directory.Exists(sourcePath);
			bool isFile = File.Exists(sourcePath);
			if (!isDirectory && !isFile)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyFileOrDirectory: Invalid source path for copy '{0}'", new object[]
				{
					sourcePath
				});
				throw new FileOpException(string.Format("Invalid source path for copy '{0}'", FileSystemFuncs.GetBaseName(sourcePath)));
			}
			if (!Directory.Exists(destDir))
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyFileOrDirectory: Invalid destination directory for copy '{0}'", new object[]
				{
					destDir
				});
				throw new FileOpException(string.Format("Invalid directory for copy '{0}'", FileSystemFuncs.GetBaseName(destDir)));
			}
			// rootPath is the source here, so this is true when destDir equals sourcePath or lies
			// beneath it, for example C:\A into C:\A\B. It is also true if the path check itself
			// throws.
			if (FileSystemFuncs.CheckPathIsRooted(sourcePath, destDir))
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyFileOrDirectory: Cannot copy directory '{0}' to a subdir of itself '{1}'", new object[]
				{
					sourcePath,
					destDir
				});
				throw new FileOpException(string.Format("Cannot copy a directory '{0}' to a subdir of itself '{1}'", FileSystemFuncs.GetBaseName(sourcePath), FileSystemFuncs.GetBaseName(destDir)));
			}
			if (Path.GetFullPath(destDir).Equals(Path.GetFullPath(sourcePath)))
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyFileOrDirectory: Cannot copy a directory/file '{0}' onto itself", new object[]
				{
					sourcePath
				});
				throw new FileOpException(string.Format("Cannot copy a directory/file '{0}' onto itself", FileSystemFuncs.GetBaseName(sourcePath)));
			}
			if (isDirectory)
			{
				return FileSystemFuncs.CopyDirectory(sourcePath, destDir, true, mode, extensionFilter);
			}
			return FileSystemFuncs.CopyFile(sourcePath, destDir, mode, extensionFilter);
		}

		/// <summary>
		/// Copies one file into destDir under the same file name. Returns false without copying
		/// when the extension filter is set and no entry is a suffix of sourcePath; for example,
		/// the filter ".txt" skips "a.csv". With NoOverWrite an existing target throws, while any
		/// other mode truncates and rewrites it.
		/// </summary>
		private static bool CopyFile(string sourcePath, string destDir, WriteMode mode, IEnumerable<string> extensionFilter = null)
		{
			FileSystemFuncs.trace.TraceEvent(TraceEventType.Verbose, 0, "CopyFile called with src '{0}' dest '{1}'", new object[]
			{
				sourcePath,
				destDir
			});
			if (extensionFilter != null && !extensionFilter.Any((string a) => sourcePath.EndsWith(a)))
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Verbose, 0, "CopyFile: not copying '{0}' as extension is filtered.", new object[]
				{
					sourcePath
				});
				return false;
			}
			string path = Path.Combine(destDir, Path.GetFileName(sourcePath));
			// This is an ordinary string compare of the combined target with the source as given,
			// so it catches the case where destDir is the file's own folder spelled the same way.
			if (path.Equals(sourcePath))
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyFile: source '{0}' equals dest", new object[]
				{
					path
				});
				throw new FileOpException(string.Format("Cannot copy if source and destination are identical '{0}'", FileSystemFuncs.GetBaseName(path)));
			}
			if (mode == WriteMode.NoOverWrite && File.Exists(path))
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyFile: destination '{0}' exists", new object[]
				{
					path
				});
				throw new FileOpException(string.Format("Cannot copy as destination file '{0}' exists.", FileSystemFuncs.GetBaseName(path)));
			}
			try
			{
				FileInfo fileInfo = new FileInfo(sourcePath);
				FileInfo fileInfo2 = new FileInfo(path);
				if (fileInfo.Exists && Directory.Exists(destDir))
				{
					// Both streams are opened with FileShare.None, so the copy fails instead of
					// reading or writing a file that another handle has open.
					using (FileStream fileStream = new FileStream(sourcePath, FileMode.Open, FileSystemRights.Read, FileShare.None, FileSystemFuncs.BufferSize, FileOptions.None))
					{
						// Truncate reuses an existing target (reached only in modes other than
						// NoOverWrite), while CreateNew fails if the file appears in between.
						FileMode fileMode = File.Exists(path) ? FileMode.Truncate : FileMode.CreateNew;
						using (FileStream fileStream2 = new FileStream(path, fileMode, FileSystemRights.Write, FileShare.None, FileSystemFuncs.BufferSize, FileOptions.None))
						{
							fileStream.CopyTo(fileStream2);
							// Flush(true) pushes the written data through to the disk before the
							// handles close.
							fileStream2.Flush(true);
						}
					}
					// Attributes are copied only after both streams are closed, so a read-only
					// flag carried over from the source cannot block the write.
					FileSystemFuncs.CopyAttributes(fileInfo, fileInfo2);
				}
				else
				{
					if (!fileInfo.Exists)
					{
						FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyFile: missing source '{0}'", new object[]
						{
							fileInfo.FullName
						});
					}
					if (!Directory.Exists(destDir))
					{
						FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyFile: missing destination '{0}'", new object[]
						{
							destDir
						});
					}
					// This FileOpException is caught by the catch below and wrapped once more, so
					// callers see the "Error when copying" message with this one as the inner
					// exception.
					throw new FileOpException(string.Format("Missing source '{0}' or destination '{1}' during copy", FileSystemFuncs.GetBaseName(sourcePath), FileSystemFuncs.GetBaseName(destDir)));
				}
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyFile: path '{0}' -> '{1}' exception {2}", new object[]
				{
					sourcePath,
					destDir,
					ex
				});
				throw new FileOpException(string.Format("Error when copying '{0}' -> '{1}': {2}", FileSystemFuncs.GetBaseName(sourcePath), FileSystemFuncs.GetBaseName(destDir), ex.Message), ex);
			}
			return true;
		}

		/// <summary>
		/// Copies sourceDir into destDir as a new child folder with the same name, then copies its
		/// files and, when recurse is set, its subfolders, passing the mode and filter down. If the
		/// child folder already exists, ForceOverwrite deletes it first; any other mode throws. A
		/// result of false means some file below was skipped by the filter, and MoveFiles uses that
		/// to keep the source.
		/// </summary>
		private static bool CopyDirectory(string sourceDir, string destDir, bool recurse, WriteMode mode, IEnumerable<string> extensionFilter = null)
		{
			FileSystemFuncs.trace.TraceEvent(TraceEventType.Verbose, 0, "CopyDirectory src '{0}' dest '{1}'", new object[]
			{
				sourceDir,
				destDir
			});
			DirectoryInfo directoryInfo = new DirectoryInfo(sourceDir);
			DirectoryInfo directoryInfo2 = new DirectoryInfo(destDir);
			if (!directoryInfo.Exists || !directoryInfo2.Exists)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "Invalid path arguments when copying directory '{0}'", new object[]
				{
					sourceDir
				});
				throw new FileOpException(string.Format("Invalid path when copying directory '{0}'", sourceDir));
			}
			// Copying a folder into its own parent would target the folder itself, for example
			// C:\A\B into C:\A.
			if (directoryInfo.Parent.FullName.Equals(directoryInfo2.FullName))
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyDirectory: cannot copy '{0}' to itself", new object[]
				{
					directoryInfo.Parent.FullName
				});
				throw new FileOpException(string.Format("Cannot copy a directory '{0}' onto itself", directoryInfo.Parent.Name));
			}
			DirectoryInfo directoryInfo3 = new DirectoryInfo(Path.Combine(destDir, directoryInfo.Name));
			// The same child name is checked as a file, because creating a directory where a file
			// of that name exists would fail.
			FileInfo fileInfo = new FileInfo(Path.Combine(destDir, directoryInfo.Name));
			if (fileInfo.Exists)
			{
				throw new FileOpException(string.Format("Cannot copy a directory '{0}' onto file '{1}'", sourceDir, fileInfo.Name));
			}
			if (directoryInfo3.Exists)
			{
				if (mode == WriteMode.ForceOverwrite)
				{
					try
					{
						directoryInfo3.Delete(true);
					}
					catch (Exception ex)
					{
						FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyDirectory: cannot copy '{0}', exception '{1}'", new object[]
						{
							directoryInfo3.FullName,
							ex
						});
						throw new FileOpException(string.Format("Error when trying to replace dir '{0}': {1}", directoryInfo3.Name, ex.Message), ex);
					}
				}
				else
				{
					FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyDirectory: cannot copy '{0}', path already exists", new object[]
					{
						directoryInfo3.FullName
					});
					throw new FileOpException(string.Format("Copy error, destination dir '{0}' exists.", directoryInfo3.Name));
				}
			}
			try
			{
				directoryInfo3.Create();
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Verbose, 0, "CopyDirectory: created dir '{0}'", new object[]
				{
					directoryInfo3.FullName
				});
			}
			catch (Exception ex2)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CopyDirectory: exception during copy of '{0}': {1}", new object[]
				{
					directoryInfo3.FullName,
					ex2
				});
				throw new FileOpException(string.Format("Error when copying'{0}': {1}", directoryInfo3.Name, ex2.Message), ex2);
			}
			// &= runs every copy even after one returns false; exceptions from a child still stop
			// the loop at once.
			bool allCopied = true;
			foreach (FileInfo fileInfo2 in directoryInfo.GetFiles())
			{
				allCopied &= FileSystemFuncs.CopyFile(fileInfo2.FullName, directoryInfo3.FullName, mode, extensionFilter);
			}
			if (recurse)
			{
				foreach (DirectoryInfo directoryInfo4 in directoryInfo.GetDirectories())
				{
					allCopied &= FileSystemFuncs.CopyDirectory(directoryInfo4.FullName, directoryInfo3.FullName, true, mode, extensionFilter);
				}
			}
			return allCopied;
		}

		/// <summary>
		/// Copies each path in list order and stops at the first exception; paths copied before
		/// that point stay copied. Return values from the filter are discarded.
		/// </summary>
		public static void CopyFiles(List<string> sourcePaths, string destDir, WriteMode copyMode = WriteMode.NoOverWrite, IEnumerable<string> extensionFilter = null)
		{
			sourcePaths.ForEach(delegate(string sourcePath)
			{
				FileSystemFuncs.CopyFileOrDirectory(sourcePath, destDir, copyMode, extensionFilter);
			});
		}

		/// <summary>
		/// Renames a file inside its current folder. newPathName is combined with the parent
		/// folder, so if it is a rooted path, Path.Combine returns it unchanged. Read-only files
		/// are refused. The existence check is skipped when the new path differs only in letter
		/// case, so a case-only rename such as a.txt to A.TXT still goes through.
		/// </summary>
		public static void RenameFile(string oldPathName, string newPathName)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(oldPathName);
			string path = Path.Combine(directoryInfo.Parent.FullName, newPathName);
			FileInfo fileInfo = new FileInfo(oldPathName);
			if (!fileInfo.Exists)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "RenamePath: source '{0}' does not exist", new object[]
				{
					oldPathName
				});
				throw new FileOpException(string.Format("Rename: source '{0}' does not exist.", FileSystemFuncs.GetBaseName(oldPathName)));
			}
			if (FileSystemFuncs.IsReadOnly(fileInfo))
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "RenamePath: Cannot rename read-only file '{0}'", new object[]
				{
					oldPathName
				});
				throw new FileOpException("Cannot rename read-only file.");
			}
			if (path.ToLower().Equals(oldPathName.ToLower()) || !FileSystemFuncs.PathExists(path))
			{
				fileInfo.MoveTo(path);
				return;
			}
			FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "RenamePath: Supplied file name '{0}' already exists", new object[]
			{
				path
			});
			throw new FileOpException(string.Format("Supplied file name '{0}' already exists.", FileSystemFuncs.GetBaseName(path)));
		}

		/// <summary>
		/// Renames a directory inside its parent, refusing read-only folders, folders that sit
		/// directly under the drive root, and names that already exist as a file or folder. If
		/// oldPathName is not an existing directory, nothing happens and nothing is thrown.
		/// </summary>
		public static void RenameDir(string oldPathName, string newPathName)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(oldPathName);
			string path = Path.Combine(directoryInfo.Parent.FullName, newPathName);
			if (directoryInfo.Exists)
			{
				if (FileSystemFuncs.IsReadOnly(directoryInfo))
				{
					FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "RenamePath: Cannot rename read-only dir '{0}'", new object[]
					{
						oldPathName
					});
					throw new FileOpException("Cannot rename read-only directory.");
				}
				if (string.Equals(directoryInfo.Parent.FullName, directoryInfo.Root.FullName, StringComparison.OrdinalIgnoreCase))
				{
					FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "RenamePath: Cannot rename the top level project directory");
					throw new FileOpException("Cannot rename the top level project directory.");
				}
				if (FileSystemFuncs.PathExists(path))
				{
					FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "RenamePath: Supplied directory name '{0}' already exists", new object[]
					{
						path
					});
					throw new FileOpException(string.Format("Supplied directory name '{0}' already exists.", FileSystemFuncs.GetBaseName(path)));
				}
				directoryInfo.MoveTo(path);
			}
		}

		/// <summary>
		/// Creates a folder with a random name under the system temp path and returns its full
		/// path, or returns null after logging if creation fails.
		/// </summary>
		public static string CreateTempDirectory()
		{
			try
			{
				string fullName = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
				return fullName;
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "Could not create temp dir with {0}", new object[]
				{
					ex.Message
				});
			}
			return null;
		}

		/// <summary>
		/// Returns the attributes of the file or directory at path, checking for a file first.
		/// Every failure, including a path that does not exist, is logged and replaced by a
		/// FileOpException with no inner exception.
		/// </summary>
		public static FileAttributes GetAttributes(string path)
		{
			FileAttributes result;
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(path);
				FileInfo fileInfo = new FileInfo(path);
				if (fileInfo.Exists)
				{
					result = fileInfo.Attributes;
				}
				else
				{
					if (!directoryInfo.Exists)
					{
						throw new InvalidOperationException(string.Format("Invalid path '{0}'", FileSystemFuncs.GetBaseName(path)));
					}
					result = directoryInfo.Attributes;
				}
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "SetAttributes: path '{0}' Exception {1} ", new object[]
				{
					path ?? "null",
					ex
				});
				throw new FileOpException("Error getting attributes for path");
			}
			return result;
		}

		/// <summary>
		/// Deletes a directory tree bottom-up, setting each file and then the folder to Normal
		/// first, so read-only items do not stop the delete. A missing directory is a no-op. On any
		/// failure the method falls back to one recursive Directory.Delete, which rethrows if it
		/// also fails.
		/// </summary>
		public static void ForceDeleteDir(string dirPath)
		{
			if (Directory.Exists(dirPath))
			{
				try
				{
					string[] files = Directory.GetFiles(dirPath);
					string[] directories = Directory.GetDirectories(dirPath);
					foreach (string text in files)
					{
						File.SetAttributes(text, FileAttributes.Normal);
						File.Delete(text);
					}
					foreach (string dirPath2 in directories)
					{
						FileSystemFuncs.ForceDeleteDir(dirPath2);
					}
					File.SetAttributes(dirPath, FileAttributes.Normal);
					Directory.Delete(dirPath, false);
				}
				catch (Exception ex)
				{
					FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "ForceDeleteDir: exception {0} when deleting '{1}'", new object[]
					{
						ex,
						dirPath
					});
					FileSystemFuncs.ForceDeleteDirSecondTry(dirPath);
				}
			}
		}

		/// <summary>
		/// Last attempt after ForceDeleteDir failed part way: a plain recursive delete of what
		/// remains, with its exception logged and rethrown.
		/// </summary>
		private static void ForceDeleteDirSecondTry(string dirPath)
		{
			try
			{
				Directory.Delete(dirPath, true);
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "ForceDeleteDirSecondTry: exception {0} with path '{1}'", new object[]
				{
					ex,
					dirPath
				});
				throw;
			}
		}

		/// <summary>
		/// Throws when the combined file size of all sources exceeds the free space that
		/// DiskManager reports for destDir. The non-short-circuit | always evaluates
		/// IsDifferentDrive, which calls First(), so callers run CheckSourcePaths first to make
		/// sure the list is not empty. With alwaysCheck false, the check runs only for cross-drive
		/// requests.
		/// </summary>
		private static void CheckFreeSpace(IEnumerable<string> sourcePaths, string destDir, bool alwaysCheck)
		{
			if (FileSystemFuncs.IsDifferentDrive(sourcePaths, destDir) | alwaysCheck)
			{
				long availableSpace = FileSystemFuncs.diskManager.GetAvailableSpace(destDir);
				if (FileSystemFuncs.GetTotalSize(sourcePaths) > availableSpace)
				{
					throw new FileOpException("Cannot copy/move data: not enough free space on destination drive");
				}
			}
		}

		/// <summary>
		/// Requires at least one source path and a single shared root. For example, C:\a and D:\b
		/// together throw, because their roots C:\ and D:\ differ.
		/// </summary>
		private static void CheckSourcePaths(IEnumerable<string> sourcePaths, string destDir)
		{
			if (!sourcePaths.Any<string>())
			{
				throw new FileOpException("There are no source paths to copy/move");
			}
			if (sourcePaths.Select((string a) => Path.GetPathRoot(a)).Distinct<string>().Count<string>() > 1)
			{
				throw new FileOpException("Cannot copy/move data from more than one source drive");
			}
		}

		/// <summary>
		/// Compares only the first source's root with destDir's root, ignoring case; this is valid
		/// because CheckSourcePaths has already made all source roots equal.
		/// </summary>
		private static bool IsDifferentDrive(IEnumerable<string> sourcePaths, string destDir)
		{
			return !string.Equals(Path.GetPathRoot(sourcePaths.First<string>()).ToUpper(), Path.GetPathRoot(destDir).ToUpper());
		}

		/// <summary>
		/// Moves by copying each source and then deleting it recursively, but only when the copy
		/// returned true. So a source with any file skipped by the extension filter is copied in
		/// part and left in place. An exception stops the loop, and earlier sources stay moved.
		/// </summary>
		private static void MoveFiles(List<string> sourcePaths, string destDir, WriteMode copyMode = WriteMode.NoOverWrite, IEnumerable<string> extensionFilter = null)
		{
			sourcePaths.ForEach(delegate(string sourcePath)
			{
				if (FileSystemFuncs.CopyFileOrDirectory(sourcePath, destDir, copyMode, extensionFilter))
				{
					FileSystemFuncs.DeletePath(sourcePath, true);
				}
			});
		}

		/// <summary>
		/// Deletes a file or directory at its full path. Without deleteNonEmptyDirs,
		/// DirectoryInfo.Delete fails on a folder that has contents, and that failure is reported
		/// as a FileOpException with the inner exception.
		/// </summary>
		private static void DeletePath(string path, bool deleteNonEmptyDirs = false)
		{
			FileSystemFuncs.trace.TraceEvent(TraceEventType.Verbose, 0, "DeletePath called with path '{0}', deleteNonEmptyDirs={1}", new object[]
			{
				path,
				deleteNonEmptyDirs
			});
			path = Path.GetFullPath(path);
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			FileInfo fileInfo = new FileInfo(path);
			if (!directoryInfo.Exists && !fileInfo.Exists)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "DeletePath: non-existent path '{0}'", new object[]
				{
					FileSystemFuncs.GetBaseName(path)
				});
				throw new FileOpException(string.Format("Invalid path '{0}' for delete.", FileSystemFuncs.GetBaseName(path)));
			}
			try
			{
				if (directoryInfo.Exists)
				{
					directoryInfo.Delete(deleteNonEmptyDirs);
				}
				else
				{
					fileInfo.Delete();
				}
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "DeletePath: delete of '{0}', exception {1}", new object[]
				{
					path,
					ex
				});
				throw new FileOpException(string.Format("Error when deleting '{0}': {1}", FileSystemFuncs.GetBaseName(path), ex.Message), ex);
			}
		}

		/// <summary>
		/// Deletes each path in order and stops at the first failure, leaving earlier deletions
		/// done.
		/// </summary>
		private static void DeletePaths(List<string> paths, bool recurse = false)
		{
			paths.ForEach(delegate(string path)
			{
				FileSystemFuncs.DeletePath(path, recurse);
			});
		}

		/// <summary>
		/// For each path that is a directory, checkContents true searches the folder and everything
		/// beneath it (the folder included) for read-only items, while false tests only the
		/// folder's own flag. Existing files are always tested. The first read-only item found
		/// throws.
		/// </summary>
		private static void CheckReadOnly(IEnumerable<string> paths, bool checkContents = false)
		{
			foreach (string path in paths)
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetFullPath(path));
				FileInfo fileInfo = new FileInfo(Path.GetFullPath(path));
				if (directoryInfo.Exists)
				{
					if (checkContents)
					{
						if (FileSystemFuncs.GetReadOnlyItems(path).Any<FileSystemInfo>())
						{
							throw new FileOpException(string.Format("Directory '{0}' contains read-only files", directoryInfo.Name));
						}
					}
					else if (FileSystemFuncs.IsReadOnly(directoryInfo))
					{
						throw new FileOpException(string.Format("Directory '{0}' is read-only", directoryInfo.Name));
					}
				}
				if (fileInfo.Exists && FileSystemFuncs.IsReadOnly(fileInfo))
				{
					throw new FileOpException(string.Format("Directory '{0}' is read-only.", fileInfo.Name));
				}
			}
		}

		/// <summary>
		/// Each tuple pairs a protected path (Item1) with the text used in error messages (Item2).
		/// A match occurs when a protected path equals a given path or lies beneath it, so acting
		/// on a folder that contains a protected item is refused. The result is the first match,
		/// scanning paths in order, or null when there is no match or protectedList is null.
		/// </summary>
		private static Tuple<string, string> FindProtectedPath(IEnumerable<string> paths, IEnumerable<Tuple<string, string>> protectedList)
		{
			Tuple<string, string> result = null;
			if (protectedList != null)
			{
				List<Tuple<string, string>> list = protectedList.ToList<Tuple<string, string>>();
				foreach (string sourcePath in paths)
				{
					Tuple<string, string> tuple = list.FirstOrDefault((Tuple<string, string> fd) => FileSystemFuncs.CheckPathIsRooted(sourcePath, fd.Item1));
					if (tuple != null)
					{
						result = tuple;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Throws when FindProtectedPath finds a match; the message shows only the file-name part
		/// of the match's Item2.
		/// </summary>
		private static void CheckNotProtected(IEnumerable<string> paths, IEnumerable<Tuple<string, string>> protectedList)
		{
			Tuple<string, string> tuple = FileSystemFuncs.FindProtectedPath(paths, protectedList);
			if (tuple != null)
			{
				throw new FileOpException(string.Format("Cannot modify this file path ({0})", Path.GetFileName(tuple.Item2)));
			}
		}

		/// <summary>
		/// Returns the text after the last backslash, for example "C:\a\b.txt" gives "b.txt", and a
		/// path with no backslash is returned as it is. A null path or any other exception yields
		/// "?", so building an error message never throws here.
		/// </summary>
		private static string GetBaseName(string path)
		{
			string result;
			try
			{
				int separatorIndex = path.LastIndexOf("\\", StringComparison.Ordinal);
				result = ((separatorIndex >= 0) ? path.Substring(separatorIndex) : path).Replace("\\", "");
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "GetBaseName: exception {0}", new object[]
				{
					ex
				});
				result = "?";
			}
			return result;
		}

		/// <summary>
		/// Tests only the ReadOnly bit of the cached attributes; other flags such as Hidden do not
		/// count.
		/// </summary>
		private static bool IsReadOnly(FileSystemInfo info)
		{
			return (info.Attributes & FileAttributes.ReadOnly) != 0;
		}

		/// <summary>
		/// Walks the whole tree at path, including path itself, and keeps the entries whose
		/// ReadOnly flag is set.
		/// </summary>
		private static IEnumerable<FileSystemInfo> GetReadOnlyItems(string path)
		{
			return from a in FileSystemFuncs.RecursiveGetFileInfoList(path)
			where FileSystemFuncs.IsReadOnly(a)
			select a;
		}

		/// <summary>
		/// Sums file lengths under path; directory entries add nothing. A single file path
		/// contributes its own length.
		/// </summary>
		private static long GetTotalFileSize(string path)
		{
			return FileSystemFuncs.RecursiveGetFileInfoList(path).Select((FileSystemInfo a) => a as FileInfo).Where((FileInfo a) => a != null).Sum((FileInfo a) => a.Length);
		}

		private static long GetTotalSize(IEnumerable<string> paths)
		{
			return paths.Sum((string a) => FileSystemFuncs.GetTotalFileSize(a));
		}

		/// <summary>
		/// Returns path's entry followed, depth first, by every entry beneath it, each folder
		/// listed before its contents. Errors are logged and not rethrown, so an unreadable branch
		/// returns only the entries collected before the failure, which can make size and read-only
		/// checks undercount.
		/// </summary>
		private static IEnumerable<FileSystemInfo> RecursiveGetFileInfoList(string path)
		{
			List<FileSystemInfo> list = new List<FileSystemInfo>();
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(path);
				FileInfo fileInfo = new FileInfo(path);
				if (directoryInfo.Exists)
				{
					list.Add(directoryInfo);
					foreach (FileSystemInfo fileSystemInfo in directoryInfo.EnumerateFileSystemInfos())
					{
						list = list.Concat(FileSystemFuncs.RecursiveGetFileInfoList(fileSystemInfo.FullName)).ToList<FileSystemInfo>();
					}
				}
				if (fileInfo.Exists)
				{
					list.Add(fileInfo);
				}
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "RecursiveGetFileInfoList: exception {0}", new object[]
				{
					ex
				});
			}
			return list;
		}

		/// <summary>
		/// Refresh reloads both cached states first, so the target gets the source's current
		/// attributes rather than a value cached before the write.
		/// </summary>
		private static void CopyAttributes(FileSystemInfo source, FileSystemInfo dest)
		{
			FileSystemFuncs.trace.TraceEvent(TraceEventType.Verbose, 0, "CopyAttributes: src= '{0}' dest= '{1}'", new object[]
			{
				source,
				dest
			});
			source.Refresh();
			dest.Refresh();
			dest.Attributes = source.Attributes;
		}

		/// <summary>
		/// True when path equals rootPath or lies beneath it, using full paths. Adding the
		/// separator before comparing prevents false prefix matches: C:\Data2 is not inside
		/// C:\Data, because it does not start with C:\Data\. Failures return true, so callers treat
		/// a path that cannot be resolved as nested and refuse the operation.
		/// </summary>
		private static bool CheckPathIsRooted(string rootPath, string path)
		{
			bool result;
			try
			{
				result = (Path.GetFullPath(path).Equals(Path.GetFullPath(rootPath)) | Path.GetFullPath(path).StartsWith(Path.GetFullPath(rootPath + Path.DirectorySeparatorChar)));
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "CheckPathIsRooted: exception {0}", new object[]
				{
					ex
				});
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Creates the folder and returns it, refusing a folder that already exists. That refusal
		/// and any create error leave as a FileOpException; the first one is wrapped inside another
		/// FileOpException by the catch.
		/// </summary>
		public static DirectoryInfo UserCreateNewFolder(string folderPath)
		{
			FileSystemFuncs.trace.TraceEvent(TraceEventType.Information, 0, "UserCreateNewFolder: trying to create new folder '{0}'", new object[]
			{
				folderPath
			});
			DirectoryInfo result;
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
				if (directoryInfo.Exists)
				{
					throw new FileOpException("Cannot create folder '" + FileSystemFuncs.GetBaseName(folderPath) + "' as it already exists");
				}
				directoryInfo.Create();
				result = directoryInfo;
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "UserCreateNewFolder: path '{0}' exception {1}", new object[]
				{
					folderPath,
					ex
				});
				throw new FileOpException(string.Format("Cannot create folder '{0}': {1}", FileSystemFuncs.GetBaseName(folderPath), ex.Message), ex);
			}
			return result;
		}

		/// <summary>
		/// User copy into destDir without overwriting. It checks that there is a single source
		/// root, checks free space even when copying within one drive, and checks that destDir
		/// itself is not read-only. Only then does it copy, and it raises UserCopyOperationEvent
		/// once all paths are done.
		/// </summary>
		public static void UserCopyFiles(List<string> sourcePaths, string destDir, IEnumerable<string> extensionFilter = null)
		{
			sourcePaths.ForEach(delegate(string sourcePath)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Information, 0, "UserCopyFiles: copy path '{0}' to '{1}'", new object[]
				{
					sourcePath,
					destDir
				});
			});
			FileSystemFuncs.CheckSourcePaths(sourcePaths, destDir);
			FileSystemFuncs.CheckFreeSpace(sourcePaths, destDir, true);
			FileSystemFuncs.CheckReadOnly(new List<string>
			{
				destDir
			}, false);
			FileSystemFuncs.CopyFiles(sourcePaths, destDir, WriteMode.NoOverWrite, extensionFilter);
			// Copying the handler to a local variable first means a subscriber removed between the
			// null test and the call cannot cause a null invocation.
			FileSystemFuncs.FilePathsChangeHandler filePathsChangeHandler = FileSystemFuncs.UserCopyOperationEvent;
			if (filePathsChangeHandler != null)
			{
				filePathsChangeHandler(sourcePaths);
			}
		}

		/// <summary>
		/// User move into destDir. The checks run first: one source root, free space only when
		/// crossing drives, no read-only item anywhere in the sources, destDir not read-only, and
		/// no source containing or equal to an entry in doNotDeleteList. FileOpExceptions from the
		/// move pass through unchanged; any other exception is wrapped with destDir's base name.
		/// </summary>
		public static void UserMoveFiles(List<string> sourcePaths, string destDir, IEnumerable<Tuple<string, string>> doNotDeleteList, IEnumerable<string> extensionFilter)
		{
			sourcePaths.ForEach(delegate(string sourcePath)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Information, 0, "UserMoveFiles: move file '{0}' to '{1}'", new object[]
				{
					sourcePath,
					destDir
				});
			});
			FileSystemFuncs.CheckSourcePaths(sourcePaths, destDir);
			FileSystemFuncs.CheckFreeSpace(sourcePaths, destDir, false);
			FileSystemFuncs.CheckReadOnly(sourcePaths, true);
			FileSystemFuncs.CheckReadOnly(new List<string>
			{
				destDir
			}, false);
			FileSystemFuncs.CheckNotProtected(sourcePaths, doNotDeleteList);
			try
			{
				FileSystemFuncs.MoveFiles(sourcePaths, destDir, WriteMode.NoOverWrite, extensionFilter);
			}
			catch (FileOpException)
			{
				throw;
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "MoveFiles: dest '{0}' exception {1}", new object[]
				{
					destDir,
					ex
				});
				throw new FileOpException(string.Format("Error during move to '{0}' {1}", FileSystemFuncs.GetBaseName(destDir), ex.Message), ex);
			}
		}

		/// <summary>
		/// Deletes only after all paths pass the read-only and protection checks. Folders are
		/// deleted non-recursively, so a folder that is not empty fails with a FileOpException, and
		/// paths earlier in the list stay deleted.
		/// </summary>
		public static void UserDeleteFiles(List<string> paths, IEnumerable<Tuple<string, string>> doNotDeleteList)
		{
			paths.ForEach(delegate(string a)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Information, 0, "UserDeleteFiles: delete path '{0}'", new object[]
				{
					a
				});
			});
			FileSystemFuncs.CheckReadOnly(paths, true);
			FileSystemFuncs.CheckNotProtected(paths, doNotDeleteList);
			FileSystemFuncs.DeletePaths(paths, false);
		}

		/// <summary>
		/// Refuses to rename a path that equals or contains an entry of doNotRenameList, naming
		/// that entry's label in the error. Otherwise it renames as a directory when one exists at
		/// path, or as a file in all other cases.
		/// </summary>
		public static void UserRenamePath(string path, string newName, IEnumerable<Tuple<string, string>> doNotRenameList)
		{
			FileSystemFuncs.trace.TraceEvent(TraceEventType.Information, 0, "UserRenamePath: called with path '{0}', new name '{1}'", new object[]
			{
				path,
				newName
			});
			Tuple<string, string> tuple = FileSystemFuncs.FindProtectedPath(new List<string>
			{
				path
			}, doNotRenameList);
			if (tuple != null)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "RenamePath: Cannot rename: '{0}' is part of '{1}'", new object[]
				{
					FileSystemFuncs.GetBaseName(path),
					tuple.Item2
				});
				throw new FileOpException(string.Format("Cannot rename: '{0}' is part of {1}.", FileSystemFuncs.GetBaseName(path), tuple.Item2));
			}
			if (Directory.Exists(path))
			{
				FileSystemFuncs.RenameDir(path, newName);
				return;
			}
			FileSystemFuncs.RenameFile(path, newName);
		}

		/// <summary>
		/// Applies the same attributes to each path in order; the first failure stops the loop, and
		/// earlier paths keep their new attributes.
		/// </summary>
		public static void UserSetAttributes(List<string> pathList, FileAttributes newAttributes)
		{
			pathList.ForEach(delegate(string path)
			{
				FileSystemFuncs.UserSetAttributes(path, newAttributes);
			});
		}

		/// <summary>
		/// Replaces the full attribute set of a file or directory, checking for a file first, so
		/// flags missing from newAttributes are cleared. Any failure, including a missing path, is
		/// logged and becomes a FileOpException with no inner exception.
		/// </summary>
		public static void UserSetAttributes(string path, FileAttributes newAttributes)
		{
			FileSystemFuncs.trace.TraceEvent(TraceEventType.Information, 0, "UserSetAttributes: called with path='{0}', attributes='{1}'", new object[]
			{
				path,
				newAttributes
			});
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(path);
				FileInfo fileInfo = new FileInfo(path);
				if (fileInfo.Exists)
				{
					fileInfo.Attributes = newAttributes;
				}
				else
				{
					if (!directoryInfo.Exists)
					{
						throw new InvalidOperationException(string.Format("Invalid path '{0}'", FileSystemFuncs.GetBaseName(path)));
					}
					directoryInfo.Attributes = newAttributes;
				}
			}
			catch (Exception ex)
			{
				FileSystemFuncs.trace.TraceEvent(TraceEventType.Error, 0, "SetAttributes: path '{0}' Exception {1} ", new object[]
				{
					path ?? "null",
					ex
				});
				throw new FileOpException("Error setting attributes on path");
			}
		}

		/// <summary>
		/// This method and the zip methods after it pass their arguments to the shared Archiver,
		/// and its exceptions reach the caller unwrapped.
		/// </summary>
		public static void Zip(string zipFilePath, string dirPath, string comment = "")
		{
			FileSystemFuncs.archiver.Zip(zipFilePath, dirPath, comment);
		}

		public static void UnZip(string zipFilePath, string unpackDestPath)
		{
			FileSystemFuncs.archiver.UnZip(zipFilePath, unpackDestPath);
		}

		public static string GetComment(string zipFilePath)
		{
			return FileSystemFuncs.archiver.GetComment(zipFilePath);
		}

		public static void SetComment(string zipFilePath, string comment)
		{
			FileSystemFuncs.archiver.SetComment(zipFilePath, comment);
		}

		public static void ReadZipEntryToStream(string zipFilePath, string fileEntryPath, Stream s)
		{
			FileSystemFuncs.archiver.ReadZipEntryToStream(zipFilePath, fileEntryPath, s);
		}

		public static IEnumerable<ZipEntryStreamData> TryGetZipEntryStreamDatas(string zipFilePath, IEnumerable<string> zipEntryPaths)
		{
			return FileSystemFuncs.archiver.TryGetZipEntryStreamDatas(zipFilePath, zipEntryPaths);
		}

		public static bool ZipEntryExists(string zipFilePath, string fileEntryPath)
		{
			return FileSystemFuncs.archiver.ZipEntryExists(zipFilePath, fileEntryPath);
		}

		public static void WriteZipEntryViaStream(string zipFilePath, string zipFileEntry, Stream s)
		{
			FileSystemFuncs.archiver.WriteZipEntryViaStream(zipFilePath, zipFileEntry, s);
		}

		public static void DiagPrintZipEntries(string zipFilePath)
		{
			FileSystemFuncs.archiver.DiagPrintZipEntries(zipFilePath);
		}

		/// <summary>
		/// Signature of UserCopyOperationEvent; the handler receives the source paths of the
		/// finished copy.
		/// </summary>
		public delegate void FilePathsChangeHandler(IEnumerable<string> filePaths);
	}
}
