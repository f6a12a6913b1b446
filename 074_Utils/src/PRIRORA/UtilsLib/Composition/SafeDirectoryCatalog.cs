/*
 * Builds a MEF catalog from the assemblies in one directory that match a search pattern. Each file
 * gets its own AssemblyCatalog, and only those that yield parts are kept inside an inner
 * AggregateCatalog. Files that throw type-load, bad-image or file-not-found errors are skipped and
 * reported to the optional trace source. A failure to list the directory aborts construction.
 * Parts are served from the inner catalog until disposal, after which reading them throws.
 */
namespace PRIRORA.UtilsLib.Composition
{
	using System;
	using System.IO;
	using System.ComponentModel.Composition.Hosting;
	using System.ComponentModel.Composition.Primitives;
	using System.Diagnostics;
	using System.Linq;
	using System.Reflection;

	/// <summary>
	/// Safe version of DirectoryCatalog wrapper for composition container.
	/// Skips assemblies that cannot be loaded and traces the reason.
	/// </summary>
	public class SafeDirectoryCatalog : ComposablePartCatalog
	{
		#region Constructor

		public SafeDirectoryCatalog(string directory, string searchPattern = "*.dll", TraceSource traceSource = null)
		{
			this.traceSource = traceSource;

			string[] files;
			try
			{
				// The list is built eagerly so that an enumeration error surfaces here and gets
				// wrapped, rather than later inside the loop.
				files = Directory.EnumerateFiles(directory, searchPattern, SearchOption.TopDirectoryOnly).ToArray();
			}
			catch(Exception ex)
			{
				throw new InvalidOperationException("Failed to create new " + typeof(SafeDirectoryCatalog), ex);
			}

			aggregateCatalog = new AggregateCatalog();
			foreach (string file in files)
			{
				try
				{
					AssemblyCatalog catalog = new AssemblyCatalog(file);
					try
					{
						// Enumerating Parts forces the assembly's types to load, so load failures
						// surface inside this try and are caught below. Assemblies with zero parts
						// are discarded.
						if (catalog.Parts.ToArray().Length > 0)
						{
							aggregateCatalog.Catalogs.Add(catalog);
							// Clearing the local hands ownership to the aggregate, so the finally
							// block disposes only the catalogs that were rejected.
							catalog = null;
						}
					}
					finally
					{
						catalog?.Dispose();
					}
				}
				catch (ReflectionTypeLoadException ex)
				{
					TraceLoadException(ex, file);
				}
				catch (BadImageFormatException ex)
				{
					TraceLoadException(ex, file);
				}
				catch (FileNotFoundException ex)
				{
					TraceLoadException(ex, file);
				}
			}
		}

		private void TraceLoadException(Exception exception, string fileName)
		{
			if (traceSource == null)
			{
				return;
			}
			traceSource.TraceEvent(TraceEventType.Warning, 0,
				"Caught exception loading {0}: {1}", fileName, exception.Message
			);
		}

		/// <summary>
		/// This overload is chosen for type-load failures and also lists each loader exception,
		/// indented under the summary line.
		/// </summary>
		private void TraceLoadException(ReflectionTypeLoadException exception, string fileName)
		{
			if (traceSource == null)
			{
				return;
			}

			traceSource.TraceEvent(TraceEventType.Warning, 0,
				"Caught exception loading {0}: {1}", fileName, exception.Message
			);
			traceSource.TraceEvent(TraceEventType.Warning, 0, "Loader exceptions are:");
			foreach(Exception loaderException in exception.LoaderExceptions)
			{
				if (traceSource == null)
				{
					return;
				}
				traceSource.TraceEvent(TraceEventType.Warning, 0, "    " + loaderException.Message);
			}
		}

		#endregion

		#region Public Properties

		public override IQueryable<ComposablePartDefinition> Parts
		{
			get {
				ThrowIfDisposed();
				return aggregateCatalog.Parts;
			}
		}

		#endregion

		#region Private Members

		readonly TraceSource traceSource;
		volatile bool disposed;
		AggregateCatalog aggregateCatalog;

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Makes repeated Dispose calls no-ops, while the finally block still forwards each
				// call to the base class.
				if (!disposing || disposed)
				{
					return;
				}

				aggregateCatalog.Dispose();
				aggregateCatalog = null;
				disposed = true;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		[DebuggerStepThrough]
		private void ThrowIfDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException(typeof(SafeDirectoryCatalog).ToString());
			}
		}

		#endregion
	}
}
