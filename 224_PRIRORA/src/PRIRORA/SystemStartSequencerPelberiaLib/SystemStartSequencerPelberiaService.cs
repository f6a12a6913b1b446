using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;

using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    /// <summary>
    /// The SystemStartSequencerPelberia service: lets peer start sequencers ask this one to exit, shut
    /// down or dump stacks, read its log files, and hear its exit progress.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SystemStartSequencerPelberiaService : KeepAliveService, ISystemStartSequencerPelberiaService
    {
        /// <summary>
        /// The version this service serves; clients use the calls their server's version offers.
        /// </summary>
        internal const int CurrentServerVersion = 4;

        /// <summary>
        /// Raised when a peer asks this sequencer to exit (and shut down when Shutdown is set).
        /// </summary>
        public event EventHandler<ExitRequestedEventArgs> ExitRequested;

        /// <summary>
        /// Raised when a peer asks for a stack dump.
        /// </summary>
        public event EventHandler StackDumpRequested;

        /// <summary>
        /// Sends the exit progress to every subscriber; a subscriber that cannot be reached is dropped.
        /// </summary>
        public void InformSubscriberOfExitProgress(int progress)
        {
            KeyValuePair<Guid, ISystemStartSequencerPelberiaCallback>[] subscribers;
            lock (m_subscribers)
            {
                subscribers = m_subscribers.ToArray();
            }

            foreach (var subscriber in subscribers)
            {
                try
                {
                    subscriber.Value.ExitProgress(progress);
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "InformSubscriberOfExitProgress: dropping subscriber {0}: {1}", subscriber.Key, e.Message);
                    lock (m_subscribers)
                    {
                        m_subscribers.Remove(subscriber.Key);
                    }
                }
            }
        }

        int ISystemStartSequencerPelberiaService.Subscribe(PelberiaRemoteIdentification identification)
        {
            try
            {
                var callback = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerPelberiaCallback>();
                s_trace.TraceEvent(TraceEventType.Information, 0, "Subscribe: {0}", identification);
                lock (m_subscribers)
                {
                    m_subscribers[identification.RemoteGuid] = callback;
                    return m_subscribers.Count;
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Subscribe encountered exception {0}", e.Message);
                return -1;
            }
        }

        PelberiaServerIdentification ISystemStartSequencerPelberiaService.ServerInfo()
        {
            return new PelberiaServerIdentification(CurrentServerVersion);
        }

        int ISystemStartSequencerPelberiaService.Version()
        {
            return CurrentServerVersion;
        }

        void ISystemStartSequencerPelberiaService.RequestStackDump()
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "RequestStackDump");
            StackDumpRequested?.Invoke(this, EventArgs.Empty);
        }

        void ISystemStartSequencerPelberiaService.RequestExit(bool shutdown)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "RequestExit: shutdown {0}", shutdown);
            ExitRequested?.Invoke(this, new ExitRequestedEventArgs { Shutdown = shutdown });
        }

        PelberiaRemoteNetworkGroupInfo ISystemStartSequencerPelberiaService.RequestNetworkGroupInfo()
        {
            return new PelberiaRemoteNetworkGroupInfo(NetworkGroupManager.Instance.GetNetworkIndex(), NetworkGroupManager.Instance.GetMachineRank());
        }

        PelberiaRemoteMachineInfo ISystemStartSequencerPelberiaService.RequestMachineInfo()
        {
            return new PelberiaRemoteMachineInfo(Environment.MachineName);
        }

        PelberiaRemoteLogFileInfo ISystemStartSequencerPelberiaService.RequestNextLogInfo(IEnumerable<string> ignoreFileList)
        {
            try
            {
                var ignored = new HashSet<string>((ignoreFileList ?? Enumerable.Empty<string>()).Select(Path.GetFileName), StringComparer.OrdinalIgnoreCase);
                lock (m_savedLogs)
                {
                    ignored.UnionWith(m_savedLogs);
                }

                var directory = new DirectoryInfo(LogFileDirectory);
                if (!directory.Exists)
                {
                    return null;
                }

                FileInfo next = directory.GetFiles().OrderBy(file => file.LastWriteTimeUtc).FirstOrDefault(file => !ignored.Contains(file.Name));
                return next == null ? null : new PelberiaRemoteLogFileInfo(next.Name, next.Length);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "RequestNextLogInfo encountered exception {0}", e.Message);
                return null;
            }
        }

        PelberiaRemoteLogFileSection ISystemStartSequencerPelberiaService.RequestNextLogSection(string fileName, long sectionStart, int sectionLength)
        {
            try
            {
                string name = Path.GetFileName(fileName);
                using (var stream = new FileStream(Path.Combine(LogFileDirectory, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (sectionStart >= stream.Length)
                    {
                        return null;
                    }

                    var data = new byte[Math.Min(sectionLength, stream.Length - sectionStart)];
                    stream.Position = sectionStart;
                    int read = 0;
                    while (read < data.Length)
                    {
                        int count = stream.Read(data, read, data.Length - read);
                        if (count == 0)
                        {
                            break;
                        }
                        read += count;
                    }

                    if (read < data.Length)
                    {
                        Array.Resize(ref data, read);
                    }
                    return new PelberiaRemoteLogFileSection(name, data, sectionStart, data.Length);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "RequestNextLogSection encountered exception {0}", e.Message);
                return null;
            }
        }

        void ISystemStartSequencerPelberiaService.ReportSavedLog(string fileName)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "ReportSavedLog: {0}", fileName);
            lock (m_savedLogs)
            {
                m_savedLogs.Add(Path.GetFileName(fileName));
            }
        }

        /// <summary>
        /// The directory whose files are served as logs.
        /// </summary>
        internal string LogFileDirectory
        {
            get { return m_logFileDirectory ?? SystemFilePaths.BaseLogFileDir; }
            set { m_logFileDirectory = value; }
        }

        private readonly Dictionary<Guid, ISystemStartSequencerPelberiaCallback> m_subscribers = new Dictionary<Guid, ISystemStartSequencerPelberiaCallback>();
        private readonly HashSet<string> m_savedLogs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private string m_logFileDirectory;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SystemStartSequencerPelberiaService", SourceLevels.Information);
    }
}
