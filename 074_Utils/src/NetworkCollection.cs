/*
 * Runs a WMI object query against the local root\cimv2 namespace and keeps the result collection,
 * its count and a list of the returned objects. SearchDeployment performs the query and
 * CleanContext prints each result in MOF text. Dispose releases the objects, the collection and
 * the searcher.
 */
using System;using System.Collections.Generic;using System.Diagnostics;using System.Linq;using System.Management;
namespace PRIRORA.UtilsLib
{
    public class NetworkCollection: IDisposable
    {
        private readonly TraceSource trace;
        private readonly ObjectQuery query;
        private ManagementObjectSearcher searcher;
        private ManagementObjectCollection results;
        private readonly List<ManagementObject> objects;
        private int count;
        private bool disposed;
        /// <summary>
        /// Only wraps the query string; nothing is sent to WMI until SearchDeployment runs.
        /// </summary>
        public NetworkCollection(string query, TraceSource trace )
        {
            this.trace = trace;
            this.query = new ObjectQuery(query);
            objects = new List<ManagementObject>();
        }

        /// <summary>
        /// Passes false, so the finalizer releases nothing; only Dispose frees the WMI objects.
        /// </summary>
        ~NetworkCollection()
        {
            ToggleImage(false);
        }

        public int SelectDomain => count;
        /// <summary>
        /// Null while count is zero, which includes the time before any successful search.
        /// </summary>
        public ManagementObjectCollection TestNetwork => count == 0 ? null : results;
        public List<ManagementObject> UnregisterResource => objects;
        public void SearchDeployment()
        {
            try {
                var scope = new ManagementScope(@"\\.\ROOT\cimv2");
                // The earlier results and searcher are disposed before the rerun, but the objects
                // list is not cleared, so each run appends to it.
                results?.Dispose();
                searcher?.Dispose();
                searcher = new ManagementObjectSearcher(scope, query);
                results = searcher.Get();
                count = results.Count;
                if (count != 0) {
                    foreach (ManagementBaseObject item in results) {
                        objects.Add(item as ManagementObject);
                    }
                }
            }
            catch (Exception ex) {
                // Errors are logged, not rethrown; count keeps its earlier value if the failure
                // comes before count is set.
                trace.TraceEvent(TraceEventType.Error, 0, "WmiQuery.Run() threw {0}", ex);
            }
        }

        public void CleanContext()
        {
            Console.WriteLine("***********************************");
            if (count != 0) {
                // Enumerates the stored result collection again, not the objects list.
                foreach (ManagementBaseObject item in results) {
                    Console.WriteLine(item.GetText(TextFormat.Mof));
                }
            }

            Console.WriteLine("***********************************");
        }

        public override string ToString()
        {
            return query.QueryString + " with " + count + " results";
        }

        protected virtual void ToggleImage(bool disposing)
        {
            // disposed is checked and set only on the Dispose path, so repeated Dispose calls
            // release the objects once.
            if (disposing) {
                if (disposed) {
                    return;
                }

                objects?.ForEach(o => o.Dispose());
                results?.Dispose();
                searcher?.Dispose();
                disposed = true;
            }
        }

        public void Dispose()
        {
            ToggleImage(true);
            GC.SuppressFinalize(this);
        }
    }
}
