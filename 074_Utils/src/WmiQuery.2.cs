namespace PRIRORA.UtilsLib
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Management;

	/// <summary>
	/// Wraps management objects.
	/// </summary>
	public class WmiQuery : IDisposable
	{
		private readonly TraceSource traceSource;
		private readonly ObjectQuery query;
		private ManagementObjectSearcher searcher;
		private ManagementObjectCollection results;
		private readonly List<ManagementObject> disposables;
		private int count;

		private bool disposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="WmiQuery"/> class.
		/// Searches using a passed-in query.
		/// </summary>
		/// <param name="query">how to search.</param>
		/// <param name="traceSource">tracing.</param>
		public WmiQuery(string query, TraceSource traceSource)
		{
			this.traceSource = traceSource;
			this.query = new ObjectQuery(query);
			this.disposables = new List<ManagementObject>();
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="WmiQuery"/> class.
		/// </summary>
		~WmiQuery()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			this.Dispose(false);
		}

		/// <summary>
		/// Gets size property.
		/// </summary>
		public int Size
		{
			get { return this.count; }
		}

		/// <summary>
		/// Gets current property.
		/// </summary>
		public ManagementObjectCollection Current
		{
			get
			{
				// Returns null when the query matched nothing or Run failed or has not run, so
				// callers must check before enumerating.
				if (this.count == 0) return null;
				return this.results;
			}
		}

		/// <summary>
		/// Gets the disposables.
		/// </summary>
		public List<ManagementObject> GetDisposables
		{
			get { return this.disposables; }
		}

		/// <summary>
		/// Runs the query.
		/// </summary>
		public void Run()
		{
			try
			{
				// Always the local machine's root\cimv2 namespace; the query string cannot pick
				// another namespace.
				var scope = new ManagementScope(@"\\.\ROOT\cimv2");
				this.results?.Dispose();
				this.searcher?.Dispose();
				this.searcher = new ManagementObjectSearcher(scope, this.query);
				this.results = this.searcher.Get();
				// Reading Count walks the whole result set once, so the later enumeration below
				// starts a second pass.
				this.count = this.results.Count;
				if (this.count != 0)
				{
					// Each object is kept in disposables so Dispose can release it;
					// non-ManagementObject entries are added as null.
					foreach (ManagementBaseObject mo in this.results)
					{
						this.disposables.Add(mo as ManagementObject);
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are only traced, leaving count at zero so Size, Current and Print
				// behave as if nothing matched.
				this.traceSource.TraceEvent(TraceEventType.Error, 0, "WmiQuery.Run() threw {0}", ex);
			}
		}

		/// <summary>
		/// Prints to console.
		/// </summary>
		public void Print()
		{
			Console.WriteLine("***********************************");
			// Skipped when count is zero, which also covers the case where results was never
			// assigned.
			if (this.count != 0)
			{
				foreach (ManagementBaseObject mo in this.results)
				{
					Console.WriteLine(mo.GetText(TextFormat.Mof));
				}
			}

			Console.WriteLine("***********************************");
		}

		/// <summary>
		/// To string method.
		/// </summary>
		/// <returns>string.</returns>
		public override string ToString()
		{
			return this.query.QueryString + " with " + this.count + " results";
		}

		/// <summary>
		/// Part of the Dispose pattern.
		/// </summary>
		/// <param name="disposing">dispose pattern.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Only the explicit Dispose path releases anything; the finalizer call does nothing.
			if (disposing)
			{
				// Code to dispose the managed resources of the class
				if (this.disposed)
				{
					return;
				}

				if (this.disposables != null)
				{
					// Objects are released before the collection and searcher that produced them.
					this.disposables.ForEach(ManagementObject => ManagementObject.Dispose());
				}

				if (this.results != null)
				{
					this.results.Dispose();
				}

				if (this.searcher != null)
				{
					this.searcher.Dispose();
				}

				// release any references held.
				this.disposed = true;
			}
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			// Call Dispose(true)
			this.Dispose(true);

			// Take yourself off of the Finalization queue
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}
	}
}
