/*
 * Registers a set of console file-system commands with the shared command interpreter and
 * implements them around one browse position held in m_browsePath. Each handler reads its
 * arguments as tokens from Interp.Instance, resolves path arguments against the current browse
 * directory through GetPathFromInterp, hands the work to FileSystemFuncs and prints the outcome.
 * CD and SETDISK replace m_browsePath, so later LS and MKDIR calls and any relative path arguments
 * follow the new position. The constructor calls AddCommands, so the commands are registered as
 * soon as an instance exists.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Win32;
using Microsoft.VisualBasic.FileIO;

using PRIRORA.NetworkTypes;

using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.TalbeVik.Platform.FileSystem
{
    public class FileSystemDiags
    {
        # region vars
        /// <summary>
        /// Current browse position: CurPos is the directory that is listed and used as the base for
        /// relative paths, and CD moves Limit along with it.
        /// </summary>
        protected LimitDirInfo m_browsePath;
        #endregion

        # region creation
        public FileSystemDiags(string initDir, string levelName, string levelDescription)
        {
            // The second argument is the root of initDir's drive, e.g. "C:\" for "C:\Projects".
            m_browsePath = new LimitDirInfo(initDir, new DirectoryInfo(initDir).Root.Name);
            AddCommands(levelName, levelDescription);
        }

        protected void AddCommands(string levelName, string levelDescription)
        {
            Interp interp = Interp.Instance;

            // Commands go into whatever level FindOrAddLevel returns for levelName.
            CmdLevel Level = interp.FindOrAddLevel(levelName, levelDescription);
            Level.AddCmd(new Cmd("CD", "<path> Change current save/load directory.", ChangeDirCmd));
            Level.AddCmd(new Cmd("LS", "List projects in current save/load directory.", ListDirCmd));
            Level.AddCmd(new Cmd("DEL", "<path> Delete a project file or empty dir.", DeleteCmd));
            Level.AddCmd(new Cmd("MKDIR", "Make new directory.", MkDirCmd));
            Level.AddCmd(new Cmd("RENAME", "<orig path> <new name> Rename a file or directory.", RenameCmd));
            Level.AddCmd(new Cmd("COPY", "<src path> <dest path> Copy a file to new directory.", CopyCmd));
            Level.AddCmd(new Cmd("SHOWDISKS", "Show available disks for diagnostic commands.", ShowDisksCmd));
            Level.AddCmd(new Cmd("SETDISK", "<drive letter> Set disk for diagnostic commands.", SetDiskCmd));
            Level.AddCmd(new Cmd("SETNOTES", "<file path> <string> Sets the notes for file archive.", SetNotesCmd));
            Level.AddCmd(new Cmd("GETNOTES", "<src path> Displays the notes for file archive.", GetNotesCmd));
            Level.AddCmd(new Cmd("LZIP", "<zip path> Show all entries in Zip archive.", ListZipCmd));
            Level.AddCmd(new Cmd("ZLESS", "<zip path> <filePath> type a zip file entry to terminal", ZipLessCmd));
        }
        #endregion
        #region commands

        protected virtual void ListDirCmd() // LS_Action
        {
            var contents = FileSystemFuncs.GetDirContents(m_browsePath, null);           
            Console.WriteLine("dir: {0}", m_browsePath.CurPos);
            foreach (DirItem item in contents)
            {
                // Directories are prefixed with "D", files with a blank.
                Console.WriteLine("{0}: {1}", item.IsDirectoryType ? "D" : " ", item.ItemName);
            }
        }

        protected virtual void DeleteCmd() // DEL 
        {
            string pathName = GetPathFromInterp();
            // The single path is wrapped in a one-item list and passed with an empty tuple list.
            FileSystemFuncs.UserDeleteFiles(new List<string> { pathName }, new List<Tuple<string, string>>());
        }

        protected virtual void ChangeDirCmd() // CD
        {
            string path = GetPathFromInterp();

            try
            {
                // GetPathFromInterp returns ".." unchanged, so it arrives here literally and moves
                // up one level instead of being combined with the current directory.
                if (path == "..")
                    m_browsePath = FileSystemFuncs.AscendBrowseDir(m_browsePath);
                else
                {
                    // m_browsePath is only reassigned after the call returns, so if it throws, the
                    // catch prints the message and the previous position stays in place.
                    m_browsePath = FileSystemFuncs.ChangeBrowseDir(m_browsePath, path, false);
                    // After descending, Limit is moved to the new directory as well.
                    m_browsePath.Limit = m_browsePath.CurPos;
                }
                Console.WriteLine("dir now {0}", m_browsePath.CurPos.FullName);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: {0}", e.Message);
            }
        }

        protected virtual void MkDirCmd() // MKDIR
        {
            string newPath;
            // The new folder is created inside the current browse directory.
            newPath = FileSystemFuncs.UserCreateNewFolder(m_browsePath.CurPos.FullName).FullName;
            Console.WriteLine("made new dir in {0}", newPath);
        }

        protected virtual void RenameCmd() // RENAME
        {
            string pathName = GetPathFromInterp();
            // The new name is taken as a raw token and is not resolved against the browse
            // directory, unlike the source path.
            string newName = Interp.Instance.GetToken();

            FileSystemFuncs.UserRenamePath(pathName, newName, new List<Tuple<string, string>>());
        }

        protected virtual void CopyCmd() // COPY
        {
            string pathName = GetPathFromInterp();
            // Both arguments are resolved, so a relative destination such as "backup" lands under
            // the current browse directory.
            string destPath = GetPathFromInterp();
            FileSystemFuncs.UserCopyFiles(new List<string> {pathName }, destPath, null);
        }

        protected void ShowDisksCmd()
        {
            var diskNames = FileSystemFuncs.DiskMgr.DiagGetAllDriveNames();
            Console.WriteLine("All Disks:");
            diskNames.ForEach(diskName => Console.WriteLine("{0}", diskName));
        }

        protected void SetDiskCmd()
        {
            string diskDrive = Interp.Instance.GetToken();

            // Only the first character is checked, so "D" and "D:" pass, while "1" prints "bad
            // drive letter".
            if (Char.IsLetter(diskDrive[0]))
            {
                if (FileSystemFuncs.DiskIsReady(diskDrive))
                {
                    // The same drive token is passed as both arguments.
                    m_browsePath = FileSystemFuncs.ChangeBrowseDrive(diskDrive, diskDrive);
                    Console.WriteLine(m_browsePath);
                }
                else
                    Console.WriteLine("this disk is not ready.");
            }
            else
            {
                Console.WriteLine("bad drive letter");
            }
        }

        protected void GetNotesCmd()
        {
            string pathName = GetPathFromInterp();

            Console.WriteLine("{0}: comment: {1}", pathName, FileSystemFuncs.GetComment(pathName));
        }

        protected void SetNotesCmd()
        {
            string pathName = GetPathFromInterp();
            string newNote = Interp.Instance.GetToken();

            FileSystemFuncs.SetComment(pathName, newNote);
            // The comment is read back after setting so the console shows the stored value.
            Console.WriteLine("set comment was: {0}", FileSystemFuncs.GetComment(pathName));
        }

        private void ListZipCmd()
        {
            string currZipPath = GetPathFromInterp();
         
            FileSystemFuncs.DiagPrintZipEntries(currZipPath);

        }
        private void ZipLessCmd()
        {
            string currZipPath = GetPathFromInterp();
            string currentFileName = Interp.Instance.GetToken();
            // The whole entry is written into memory and then decoded as UTF-8 in one piece.
            MemoryStream ms = new MemoryStream();
            
            FileSystemFuncs.ReadZipEntryToStream(currZipPath, currentFileName, ms);

            Console.WriteLine("File {0}: ", currentFileName);
            Console.WriteLine(System.Text.Encoding.UTF8.GetString(ms.ToArray()));

           
        }

        protected string GetPathFromInterp()
        {
            // Tokens are read in command order, so in two-argument commands the first call yields
            // the first argument.
            string pathName = Interp.Instance.GetToken();  // paths here can be relative or absolute;
            if (pathName == "..")
                return pathName;  // don't modify

            // A token counts as absolute only when its second character is a colon, e.g.
            // "D:\a.zip" is kept, while "a.zip" with CurPos "C:\Projects" becomes
            // "C:\Projects\a.zip".
            if (pathName.Length < 2 || pathName[1] != ':')  // if only base name is given, assume it's in current browse dir
                pathName = Path.Combine(m_browsePath.CurPos.FullName, pathName);

            return pathName;
        }
        #endregion
    }
}
