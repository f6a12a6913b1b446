namespace PRIRORA.UtilsLib
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition.Hosting;
	using System.ComponentModel.Composition.Primitives;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Reflection;

	/// <summary>
	/// A catalog of parts that are discovered from a directory in the file system.
	/// </summary>
	public class SafeDirectoryCatalog : ComposablePartCatalog
	{
		private AggregateCatalog catalog;
		private volatile bool isDisposed;
		private readonly TraceSource trace;

		/// <summary>
		/// Initializes a new instance of the <see cref="SafeDirectoryCatalog" /> class.
		/// </summary>
		/// <param name="path">The directory of assemblies to search for parts.</param>
		/// <exception cref="InvalidOperationException">
		/// <paramref name="path" /> is invalid.
		/// </exception>
		public SafeDirectoryCatalog(string path, string searchPattern = "*.dll", TraceSource trace = null)
		{
			this.trace = trace;
			IEnumerable<string> files;

			try
			{
				// ToArray forces the enumeration inside the try, so a missing or inaccessible
				// folder is reported as InvalidOperationException.
				files = Directory.EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly).ToArray();
			}
			catch (Exception exc)
			{
				throw new InvalidOperationException("Failed to create new " + typeof(SafeDirectoryCatalog), exc);
			}

			this.catalog = new AggregateCatalog();
			foreach (var file in files)
			{
				try
				{
					var assemblyCatalog = new AssemblyCatalog(file);
					try
					{
						// Assemblies without parts are left out so the aggregate holds only catalogs
						// that contribute exports.
						if (assemblyCatalog.Parts.ToArray().Length > 0)
						{
							this.catalog.Catalogs.Add(assemblyCatalog);
							assemblyCatalog = null;
						}
					}
					finally
					{
						assemblyCatalog?.Dispose();
					}
				}
				catch (ReflectionTypeLoadException ex)
				{
					this.LogLoadFailure(ex, file);
				}
				catch (BadImageFormatException ex)
				{
					this.LogLoadFailure(ex, file);
				}
				catch (FileNotFoundException ex)
				{
					this.LogLoadFailure(ex, file);
				}
			}
		}

		private void LogLoadFailure(Exception exception, string file)
		{
			if (this.trace != null)
				this.trace.TraceEvent(TraceEventType.Warning, 0, "Caught exception loading {0}: {1}", file, exception.Message);
		}

		/// <summary>
		/// Gets the queryable interface for this catalog.
		/// </summary>
		public override IQueryable<ComposablePartDefinition> Parts
		{
			get
			{
				this.ThrowIfDisposed();
				return this.catalog.Parts;
			}
		}

		#region IDisposable
		/// <summary>
		/// Dispose the catalog.
		/// </summary>
		/// <param name="disposing"><see langword="true" />if the method is invoked directly or indirectly by a user's code, including when an explicit using block is used; otherwise, <see langword="false" />.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// A second Dispose call returns early, so the inner catalog is disposed once.
				if (!disposing || this.isDisposed)
				{
					return;
				}

				this.catalog.Dispose();
				this.catalog = null;
				this.isDisposed = true;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		#endregion

		[DebuggerStepThrough]
		private void ThrowIfDisposed()
		{
			if (this.isDisposed)
			{
				throw new ObjectDisposedException(typeof(SafeDirectoryCatalog).ToString());
			}
		}
	}
}
