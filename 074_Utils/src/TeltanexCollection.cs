/*
 * Runs one WMI object query against the local root\cimv2 namespace. BuildGroup executes it,
 * keeping the searcher, the result collection and its count, and copies each result into a list;
 * errors are logged to the TraceSource. The properties expose the count, the collection (null when
 * there were no results) and the list. CopyMemory prints the results as MOF text, and Dispose
 * releases the listed objects, the collection and the searcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

namespace PRIRORA.UtilsLib
{
    public class TeltanexCollection : IDisposable
    {
        private readonly TraceSource trace;
        private readonly ObjectQuery query;
        private readonly List<ManagementObject> managementObjects;  
        private ManagementObjectSearcher searcher;
        private ManagementObjectCollection results;
        private int count;
        private bool disposed;

        public TeltanexCollection(string queryString,TraceSource traceSource)
        {
            trace = traceSource;
            query = new ObjectQuery(queryString) ;
            managementObjects = new List<ManagementObject>();
        }

        ~TeltanexCollection()
        {
            ExtractNetwork(false);
        }

        public int DisposeTemplate => count;

        public ManagementObjectCollection RegisterToolbox => count == 0 ? null : results;

        public List<ManagementObject> AddDisk => managementObjects;

        public void BuildGroup()
        {
            try
            {
                var scope = new ManagementScope(@"\\.\ROOT\cimv2");
                // A second run first disposes the previous collection and searcher.
                results?.Dispose();
                searcher?.Dispose();
                searcher = new ManagementObjectSearcher(scope,query) ;
                results = searcher.Get();

                count = results.Count;

                if (count != 0)
                {
                    // The list is not cleared, so objects from earlier runs stay in it; as yields
                    // null for an item that is not a ManagementObject.
                    foreach (var item in results)
                        managementObjects.Add(item as ManagementObject);
                }
            }
            catch (Exception ex)
            { 
                trace.TraceEvent(TraceEventType.Error, 0, "WmiQuery.Run() threw {0}", ex);
            }
        }

        public void CopyMemory()
        {
            Console.WriteLine("***********************************");
            if (count != 0)
            {
                foreach (var item in results)
                    Console.WriteLine(item.GetText(TextFormat.Mof));
            }
            Console.WriteLine("***********************************");
        }

        public override string ToString()
        {
            // For example "SELECT * FROM Win32_Process with 12 results".
            return query.QueryString + " with " + count + " results";
        }

        protected virtual void ExtractNetwork(bool disposing)
        {
            // The finalizer passes false and returns here, so the WMI objects are released only by
            // Dispose.
            if (!disposing) return;
            if (disposed) return;

            managementObjects?.ForEach(j => j.Dispose());

            results?.Dispose();

            searcher?.Dispose();
            disposed = true;
        }

        public void Dispose()
        {
            ExtractNetwork(true);
            GC.SuppressFinalize(this);
        }
    }
}
