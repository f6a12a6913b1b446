/*
 * Uses a small file holding a process id as a lock on a shared file system area across processes.
 * SearchServer opens or creates the flag file exclusively and writes the current process id into
 * its first four bytes. If the file already named a different process that is still running, it
 * restores that id and throws FileOpException. OrderDisk makes the same check and deletes the file
 * unless a different, still running process is recorded in it. A stored id whose process is gone
 * counts as stale and is taken over or removed, and every other exception is logged and swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
	/// <summary>
	/// A wrapper that writes a filesystem "flag" file and deletes the flag file again,
	/// thus acting as a barrier against simultaneous access to the filesystem by multiple instances of
	/// "this" class.
	/// 
	/// Process ids are used to guard against abnormal process termination and also
	/// against attempts to share the "show file system" between running instances of this software.
	/// </summary>
    class DiskScope
    {
        private const int BufferSize = 8192;
        /// <summary>
        /// Serializes calls on this instance only; exclusion between processes comes from opening
        /// the file with FileShare.None.
        /// </summary>
        private readonly object syncRoot = new object();

        public DiskScope()
        {
        }


        private static readonly SeverityTraceSource flagFileTrace = new SeverityTraceSource("FlagFile", SourceLevels.Warning, true, false);
        public void SearchServer(string flagFilePath)
        {

            try
            {
                lock (syncRoot)
                {
                    // OpenOrCreate means a missing file is created empty. FileShare.None makes a
                    // concurrent open by another process fail, and that failure lands in the
                    // general catch below, where it is only logged.
                    using (FileStream fileStream = new FileStream(flagFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, BufferSize, FileOptions.None))
                    {
                        int ownPid = Process.GetCurrentProcess().Id;

                        byte[] array = new byte[4];
                        fileStream.Seek(0L, SeekOrigin.Begin);
                        // The old contents are read before the own id overwrites them. Fewer than
                        // four bytes, as with a newly created empty file, skips every check and
                        // simply claims the file.
                        int bytesRead = fileStream.Read(array, 0, 4);
                        fileStream.Seek(0L, SeekOrigin.Begin);
                        // BitConverter writes the id in the machine's byte order, the same order
                        // ToInt32 uses to read it back. Example: the file holds 1234 and this
                        // process is 5678, so 5678 is written and then 1234 is checked.
                        fileStream.Write(BitConverter.GetBytes(ownPid), 0, 4);

                        flagFileTrace.TraceEvent(TraceEventType.Information, 0, "Setting flag file {0} with PID {1}", new object[]
						{
							flagFilePath,
							ownPid
						});

                        // When a live owner is found, its id is written back before the
                        // exception is thrown, so the file keeps holding the owner's id.
                        if (bytesRead == 4)
                        {
                            int storedPid = BitConverter.ToInt32(array, 0);
                            if (storedPid != ownPid)
                            {
                                if (IsProcessRunning(storedPid))
                                {
                                    fileStream.Seek(0L, SeekOrigin.Begin);
                                    fileStream.Write(array, 0, 4);
                                    Process owner = Process.GetProcessById(storedPid);
                                    flagFileTrace.TraceEvent(TraceEventType.Error, 0, "SetFlagfile: flag file {0} conflicting PID detected! '{1}-{2}'", new object[]
									{
										flagFilePath,
										owner.ProcessName,
										storedPid
									});
                                    throw new FileOpException("Conflicting PID access to showfile system");
                                }

                                // For a stale id the new id already written stays, so in the
                                // example 5678 becomes the owner.
                                flagFileTrace.TraceEvent(TraceEventType.Information, 0, "SetFlagfile: flag file {0} conflicting PID {1} is stale", new object[]
								{
									flagFilePath,
									storedPid
								});
                            }
                            else
                            {
                                flagFileTrace.TraceEvent(TraceEventType.Verbose, 0, "SetFlagfile: flag file {0} pid matches this process", new object[]
								{
									flagFilePath
								});
                            }
                        }
                    }
                }
            }
            catch (FileOpException)
            {
                // Rethrown so the conflict reaches the caller, while the catch below absorbs every
                // other failure.
                throw;
            }
            catch (Exception ex)
            {
                flagFileTrace.TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", new object[]
				{
					flagFilePath,
					ex
				});
            }
        }

        public void OrderDisk(string flagFilePath)
        {

            try
            {
                lock (syncRoot)
                {
                    // A missing flag file means there is nothing to release, so the call returns
                    // without any trace.
                    if (File.Exists(flagFilePath))
                    {
                        // The flag is removed only after this stream is disposed without a
                        // conflict, so it is kept when another live process owns it.
                        using (FileStream fileStream = new FileStream(flagFilePath, FileMode.Open, FileAccess.Read, FileShare.None, BufferSize, FileOptions.None))
                        {
                            int ownPid = Process.GetCurrentProcess().Id;

                            byte[] array = new byte[4];
                            fileStream.Seek(0L, SeekOrigin.Begin);
                            int bytesRead = fileStream.Read(array, 0, 4);
                            // A file shorter than four bytes is deleted without any ownership
                            // check.
                            if (bytesRead == 4)
                            {
                                int storedPid = BitConverter.ToInt32(array, 0);
                                if (storedPid != ownPid)
                                {
                                    if (IsProcessRunning(storedPid))
                                    {
                                        Process owner = Process.GetProcessById(storedPid);
                                        flagFileTrace.TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile: flag file {0} conflicting PID detected! '{1}-{2}'", new object[]
										{
											flagFilePath,
											owner.ProcessName,
											storedPid
										});
                                        throw new FileOpException("Conflicting PID access to showfile system");
                                    }

                                    flagFileTrace.TraceEvent(TraceEventType.Information, 0, "DeleteFlagfile: flag file {0} conflicting PID {1} is stale", new object[]
									{
										flagFilePath,
										storedPid
									});
                                }
                                else
                                {
                                    flagFileTrace.TraceEvent(TraceEventType.Verbose, 0, "DeleteFlagfile: flag file {0} pid matches this process", new object[]
									{
										flagFilePath
									});
                                }
                            }

                        }
                        // Reached for a matching id, a stale id or a short file; a FileOpException
                        // thrown inside the using block skips the delete.
                        File.Delete(flagFilePath);

                    }
                }
            }
            catch (FileOpException)
            {
                throw;
            }
            catch (Exception ex)
            {
                flagFileTrace.TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", new object[]
				{
					ex
				});
            }
        }
        /// <summary>
        /// Scans the full process list instead of looking the id up directly, so an id with no
        /// process simply gives false.
        /// </summary>
        private bool IsProcessRunning(int processId)
        {

            return Process.GetProcesses().Any(x => x.Id == processId);
        }
    }
}
