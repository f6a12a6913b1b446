/*
 * Registers console commands under a named interpreter level that drive FileSystemFuncs from a
 * single browse position. Each command reads its arguments as tokens from the singleton Interp and
 * prints its results to the console. Most path arguments go through GetPathFromInterp, which
 * resolves them against the current directory. The constructor starts at initDir, limited by that
 * directory's drive root, and registers the commands right away.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// The file system diagnostics class builds a very usable interface for unit testing the WM file namespace.
    /// </summary>
    public class FileSystemDiags
    {
        /// <summary>
        /// The position shared by all commands. Only CD and SETDISK replace it.
        /// </summary>
        protected LimitDirInfo m_browsePath;

        public FileSystemDiags(string initDir, string levelName, string levelDescription)
        {
            m_browsePath = new LimitDirInfo(initDir, new DirectoryInfo(initDir).Root.Name);
            AddCommands(levelName, levelDescription);
        }

        protected void AddCommands(string levelName, string levelDescription)
        {
            var levelPath = Singleton<Interp>.Instance.FindOrAddLevel(levelName, levelDescription);

            levelPath.AddCmd(new Cmd("CD", "<path> Change current save/load directory.", ChangeDirCmd));
            levelPath.AddCmd(new Cmd("LS", "List projects in current save/load directory.", ListDirCmd));
            levelPath.AddCmd(new Cmd("DEL", "<path> Delete a project file or empty dir.", DeleteCmd));
            levelPath.AddCmd(new Cmd("MKDIR", "Make new directory.", MkDirCmd));
            levelPath.AddCmd(new Cmd("RENAME", "<orig path> <new name> Rename a file or directory.", RenameCmd));
            levelPath.AddCmd(new Cmd("COPY", "<src path> <dest path> Copy a file to new directory.", CopyCmd));
            levelPath.AddCmd(new Cmd("SHOWDISKS", "Show available disks for diagnostic commands.", ShowDisksCmd));
            levelPath.AddCmd(new Cmd("SETDISK", "<drive letter> Set disk for diagnostic commands.", SetDiskCmd));
            levelPath.AddCmd(new Cmd("SETNOTES", "<file path> <string> Sets the notes for file archive.", SetNotesCmd));
            levelPath.AddCmd(new Cmd("GETNOTES", "<src path> Displays the notes for file archive.", GetNotesCmd));
            levelPath.AddCmd(new Cmd("LZIP", "<zip path> Show all entries in Zip archive.", ListZipEntriesCmd));
            levelPath.AddCmd(new Cmd("ZLESS", "<zip path> <filePath> type a zip file entry to terminal", TypeZipEntryCmd));
        }

        protected virtual void ListDirCmd()
        {
            // A null filter pattern is passed, and each line is flagged "D" for directories.
            var listEntries = FileSystemFuncs.GetDirContents(m_browsePath, null);
            System.Console.WriteLine("dir: {0}", m_browsePath.CurPos);
            foreach (DirItem dirItem in listEntries)
                System.Console.WriteLine("{0}: {1}", dirItem.IsDirectoryType ? "D" : " ", dirItem.ItemName);
        }

        protected virtual void DeleteCmd()
        {
            string toDelete = GetPathFromInterp();
            // An empty banned list is passed, so no path is excluded from deletion.
            FileSystemFuncs.UserDeleteFiles(new List<string> {toDelete}, new List<Tuple<string, string>>());
        }

        protected virtual void ChangeDirCmd()
        {
            string isNew = GetPathFromInterp();
            try
            {
                // ".." ascends. Any other path descends and then narrows the limit to the new
                // directory. Errors are printed, not thrown.
                if (isNew == "..") m_browsePath = FileSystemFuncs.AscendBrowseDir(m_browsePath);
                else
                {
                    m_browsePath = FileSystemFuncs.ChangeBrowseDir(m_browsePath, isNew, false);
                    m_browsePath.Limit = m_browsePath.CurPos;
                }
                System.Console.WriteLine("dir now {0}", m_browsePath.CurPos.FullName);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("Error: {0}", e.Message);
            }
        }

        protected virtual void MkDirCmd()
        {
            // The folder is created inside the current directory, and the printed path is the one
            // UserCreateNewFolder returns.
            string newPath = FileSystemFuncs.UserCreateNewFolder(m_browsePath.CurPos.FullName).FullName;
            System.Console.WriteLine("made new dir in {0}", newPath);
        }

        protected virtual void RenameCmd()
        {
            string toRename = GetPathFromInterp();
            // The new name is taken as a raw token and is not resolved against the current
            // directory.
            string newName = Singleton<Interp>.Instance.GetToken();
            FileSystemFuncs.UserRenamePath(toRename, newName, new List<Tuple<string, string>> ());
        }

        protected virtual void CopyCmd()
        {
            string toCopy = GetPathFromInterp();
            // Both source and destination are resolved relative to the current directory, and no
            // extension filter is passed.
            string copyLocat = GetPathFromInterp();
            FileSystemFuncs.UserCopyFiles(new List<string> {toCopy}, copyLocat, null);
        }

        protected void ShowDisksCmd()
        {
            List<string> driveNames = FileSystemFuncs.DiskMgr.DiagGetAllDriveNames();
            System.Console.WriteLine("All Disks:");
            driveNames.ForEach(driveName => { System.Console.WriteLine("{0}", driveName); });
        }

        protected void SetDiskCmd()
        {
            var disk = Singleton<Interp>.Instance.GetToken();

            // An empty token throws here. The readiness check runs before the browse position
            // changes.
            if (char.IsLetter(disk[0])){
                if (FileSystemFuncs.DiskIsReady(disk)){
                m_browsePath = FileSystemFuncs.ChangeBrowseDrive(disk, disk);
                System.Console.WriteLine(m_browsePath);
            }
            else{
                System.Console.WriteLine("this disk is not ready.");
            }
            }else{
                System.Console.WriteLine("bad drive letter");
            }
        }

        protected void GetNotesCmd()
        {
            string src = GetPathFromInterp();

            System.Console.WriteLine("{0}: comment: {1}", src, FileSystemFuncs.GetComment(src));
        }

        protected void SetNotesCmd()
        {
            string src = GetPathFromInterp();
            var note = Singleton<Interp>.Instance.GetToken();

            FileSystemFuncs.SetComment(src, note);
            // Reads the comment back so the console shows the value that was actually stored.
            System.Console.WriteLine("set comment was: {0}", FileSystemFuncs.GetComment(src));
        }

        private void ListZipEntriesCmd()
        {
            string zipPath = GetPathFromInterp();
            FileSystemFuncs.DiagPrintZipEntries(zipPath);
        }

        private void TypeZipEntryCmd()
        {
            string zipPath = GetPathFromInterp();
            string filePath = Singleton<Interp>.Instance.GetToken();
            var stream = new MemoryStream();

            FileSystemFuncs.ReadZipEntryToStream(zipPath, filePath, stream);
            System.Console.WriteLine("File {0}: ", filePath);
            // The entry is read fully into memory and decoded as UTF-8 text.
            System.Console.WriteLine(Encoding.UTF8.GetString(stream.ToArray()));
        }

        protected string GetPathFromInterp()
        {
            var path = Singleton<Interp>.Instance.GetToken();

            // ".." passes through unchanged so that CD can detect it.
            if (path == "..") return path;

            // assume relative path
            if (path.Length < 2 || path[1] != Path.VolumeSeparatorChar)
                path = Path.Combine(m_browsePath.CurPos.FullName, path);
            return path;
        }
    }
}
