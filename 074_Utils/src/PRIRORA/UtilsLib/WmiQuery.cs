namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Management;

    /// <summary>
    /// Base class for WMI querying of system properties.
    /// </summary>
    public class WmiQuery : IDisposable
    {
        /// <summary>
        /// The TraceSource.
        /// </summary>
        private readonly TraceSource trace;

        /// <summary>
        ///  the WMI query object
        /// </summary>
        private readonly ObjectQuery queryObject;

        /// <summary>
        ///  the searcher to use with the WMI query object.
        /// </summary>
        private ManagementObjectSearcher searcher;

        /// <summary>
        /// The results from the search
        /// </summary>
        private ManagementObjectCollection results;

        /// <summary>
        /// A list version of the results
        /// </summary>
        private readonly List<ManagementObject> resultsList;

        /// <summary>
        /// The number of results returned by running the query
        /// </summary>
        private int numResults;

        /// <summary>
        /// Has dispose been called?
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="WmiQuery"/> class.
        /// </summary>
        /// <param name="queryString">The WMI query string.
        /// For help on available queries see the application Wmi Code Creator at
        /// http://www.microsoft.com/downloads/details.aspx?FamilyID=2cc30e2c-7d78-4b90-986f-0cab6e22e2db&displaylang=en
        /// </param>
        /// <param name="trace">
        /// The trace.
        /// </param>
        public WmiQuery(string queryString, TraceSource trace)
        {
            this.trace = trace;

            // Define a new WMI query object
            this.queryObject = new ObjectQuery(queryString);

            // init the list
            this.resultsList = new List<ManagementObject>();
        }

        /// <summary>
        /// Gets the number of results the WMI query retreived from the system.
        /// </summary>
        /// <value>
        /// The number of results.
        /// </value>
        public int NumResults
        {
            get
            {
                return this.numResults;
            }
        }

        /// <summary>
        /// Gets the objects returned by the WMI query
        /// </summary>
        public ManagementObjectCollection Objects
        {
            get
            {
                // Null rather than an empty collection when the query found nothing or Run has not
                // succeeded.
                return this.numResults != 0 ? this.results : null;
            }
        }

        /// <summary>
        /// Gets the results list.
        /// </summary>
        public List<ManagementObject> ResultsList
        {
            get
            {
                return this.resultsList;
            }
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        public void Run()
        {
            try
            {
                // The ManagementScope represents the system 
                var wmiScope = new ManagementScope(@"\\.\ROOT\cimv2");

                // Define a searcher for the WMI scope and object query
                this.results?.Dispose();
                this.searcher?.Dispose();
                this.searcher = new ManagementObjectSearcher(wmiScope, this.queryObject);

                // The results of the search are returned to Objects 
                this.results = this.searcher.Get();

                // How many results did we get?
                this.numResults = this.results.Count;

                // if we have results store them in a list
                if (this.numResults != 0)
                {
                    // Run appends without clearing, so calling it twice duplicates entries in
                    // ResultsList.
                    foreach (ManagementBaseObject o in this.results)
                    {
                        // Items that are not ManagementObject are added as null, and Dispose would
                        // then throw on them.
                        this.resultsList.Add(o as ManagementObject);
                    }
                }
            }
            catch (Exception e)
            {
                // Something unexpected happened! Inform the developer...
                this.trace.TraceEvent(TraceEventType.Error, 0, "WmiQuery.Run() threw {0}", e);
            }
        }

        /// <summary>
        /// Shows the results to console.
        /// </summary>
        public void ShowResultsToConsole()
        {
            Console.WriteLine("***********************************");

            if (this.numResults != 0)
            {
                // Re-enumerates the stored collection rather than using ResultsList, so output
                // reflects the same underlying search.
                foreach (ManagementBaseObject o in this.results)
                {
                    Console.WriteLine(o.GetText(TextFormat.Mof));
                }
            }

            Console.WriteLine("***********************************");
        }

        /// <summary>
        /// returns the query string used for this WMI query as a string
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Shows the result count from the last Run, which is 0 before Run is called.
            return this.queryObject.QueryString + " with " + this.numResults + " results";
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="canDisposeOfManagedObjects"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool canDisposeOfManagedObjects)
        {
            if (!this.disposed)
            {
                // Only the explicit Dispose path releases WMI objects; there is no finalizer
                // calling this with false.
                if (canDisposeOfManagedObjects)
                {
                    // dispose of managed resources
                    if (this.resultsList != null)
                    {
                        // List items are disposed before the collection that produced them.
                        this.resultsList.ForEach(mo => mo.Dispose());
                    }

                    // dispose of managed resources
                    if (this.results != null)
                    {
                        this.results.Dispose();
                    }

                    // dispose of managed resources
                    if (this.searcher != null)
                    {
                        this.searcher.Dispose();
                    }
                }

                // Set even when nothing was released, so later calls do nothing.
                this.disposed = true;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // dispose of managed and unmanaged resources
            this.Dispose(true);
        }
    }
}
