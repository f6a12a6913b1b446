/*
 * Keeps one static table that maps an assigner regularity to a default file id. The table is
 * filled by registration and read by lookups. Registration and lookup both lock the same
 * dictionary, so they can run from different threads. A regularity can be registered only once: a
 * second registration logs an error and keeps the first value. GetDefaultFileIdForRegularity wraps
 * the try-lookup and returns FileStorageFileId.Unknown, with an error trace, when nothing is
 * registered.
 */
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.NetworkTypes;

using TraceEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.GenericFunctionLib.GenericStorageLib
{
    /// <summary>
    /// Utility class which provides the mapping of Assigner Regularity to a canned/default FileStorageFileId
    /// </summary>
    public static class MementoFileStorageFileIdMap
    {
        private static readonly Dictionary<AssignerRegularity, FileStorageFileId> defaultsTable
            = new Dictionary<AssignerRegularity, FileStorageFileId>();
        
        /// <summary>
        /// First registration wins; registering A and then B for one regularity leaves A in place
        /// and logs an error.
        /// </summary>
        public static void RegisterDefaultFileIdForRegularity(AssignerRegularity regularity, FileStorageFileId fileId)
        {
            lock (defaultsTable)
            {
                if (!defaultsTable.ContainsKey(regularity))
                {
                    defaultsTable.Add(regularity, fileId);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, "RegisterDefaultFileIdForRegularity: Attempt to register duplicate entry for {0}", regularity);
                }
            }
        }

        public static bool TryGetDefaultFileIdForRegularity(AssignerRegularity regularity, out FileStorageFileId fileId)
        {
            lock (defaultsTable)
            {
                // When the regularity is absent the out value is the type's default, so callers
                // must check the returned bool.
                return defaultsTable.TryGetValue(regularity, out fileId);
            }
        }

        /// <summary>
        /// Unregistered regularities fall back to FileStorageFileId.Unknown and log an error instead
        /// of throwing.
        /// </summary>
        public static FileStorageFileId GetDefaultFileIdForRegularity(AssignerRegularity regularity)
        {
            FileStorageFileId fileId;
            if (!TryGetDefaultFileIdForRegularity(regularity, out fileId))
            {
                fileId = FileStorageFileId.Unknown;
                traceSource.TraceEvent(TraceEventType.Error, "GetDefaultFileIdForRegularity called with unregistered regularity {0}", regularity);
            }

            return fileId;
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("MementoFileStorageFileIdMap", SourceLevels.Information);
    }
}
