/*
 * Runs an object query against the root\cimv2 WMI namespace on the local machine and keeps what it
 * returns. The constructor only wraps the query text. Run builds a searcher, fetches the
 * collection, caches its count and copies each result into Objects. Failures are traced rather
 * than thrown. Dispose releases the copied objects, then the collection and the searcher.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

#endregion

namespace PRIRORA.UtilsLib
{
    public class WmiQuery : IDisposable
    {
        private readonly TraceSource trace;
        private readonly ObjectQuery query;
        private ManagementObjectSearcher searcher;
        private ManagementObjectCollection results;
        private readonly List<ManagementObject> objects;
        /// <summary>
        /// Holds the result count from the latest Get and stays 0 until a Run succeeds. Results and
        /// Print both check it.
        /// </summary>
        private int count;

        private bool disposed;

        public WmiQuery(string query, TraceSource trace)
        {
            this.trace = trace;
            this.query = new ObjectQuery(query);
            objects = new List<ManagementObject>();
        }

        /// <summary>
        /// Calls Dispose(false), which does no cleanup, so WMI objects are released only by an
        /// explicit Dispose.
        /// </summary>
        ~WmiQuery()
        {
            Dispose(false);
        }

        public int Count => count;

        /// <summary>
        /// Returns null rather than an empty collection when nothing matched or Run has not
        /// succeeded.
        /// </summary>
        public ManagementObjectCollection Results => count == 0 ? null : results;

        public List<ManagementObject> Objects => objects;

        public void Run()
        {
            try
            {
                var scope = new ManagementScope("\\\\.\\ROOT\\cimv2");
                // Releases the previous run's collection and searcher before replacing them, so
                // repeated Run calls do not leak them.
                results?.Dispose();
                searcher?.Dispose();
                searcher = new ManagementObjectSearcher(scope, query);
                results = searcher.Get();
                count = results.Count;
                if (count != 0)
                {
                    // The as-cast stores null for any result that is not a ManagementObject. The
                    // list is never cleared, so a later Run appends to earlier entries.
                    foreach (ManagementBaseObject result in results) objects.Add(result as ManagementObject);
                }
            }
            catch (Exception e)
            {
                // The exception is only traced, so Run returns normally and Count keeps whatever
                // value it had before the failing step.
                trace.TraceEvent(TraceEventType.Error, 0, "WmiQuery.Run() threw {0}", e);
            }
        }

        /// <summary>
        /// Writes each result as MOF text between two separator lines, or only the separators when
        /// there are no results.
        /// </summary>
        public void Print()
        {
            Console.WriteLine("***********************************");
            if (count != 0)
                foreach (ManagementBaseObject result in results)
                    Console.WriteLine(result.GetText(TextFormat.Mof));
            Console.WriteLine("***********************************");
        }

        public override string ToString()
        {
            // Example: three matches give the query string followed by " with 3 results".
            return query.QueryString + " with " + count + " results";
        }

        /// <summary>
        /// All work happens on the disposing path, which holds the disposed check, so the finalizer
        /// path returns without touching managed WMI objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (disposed)
                {
                    return;
                }

                // Each copied object is disposed before the collection and searcher that produced
                // it.
                objects?.ForEach(delegate(ManagementObject managementObject) { managementObject.Dispose(); });

                results?.Dispose();

                searcher?.Dispose();

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
