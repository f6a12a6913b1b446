/*
 * MEF part catalog over the assembly files in one directory. The constructor lists the matching
 * top-level files and wraps each one in an AssemblyCatalog. It keeps only the catalogs that have
 * parts, in an inner AggregateCatalog. Type-load, bad-image and file-not-found failures skip the
 * file and are logged as warnings to the optional TraceSource. Parts delegates to the aggregate
 * until Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
	public class ToolboxResolver : ComposablePartCatalog
	{
		private readonly TraceSource traceSource;
		private volatile bool disposed = false;
		private AggregateCatalog catalog;

		public ToolboxResolver(String directory, String searchPattern = "*.dll", TraceSource traceSource = null)
		{
			this.traceSource = traceSource;
			IEnumerable<String> files;
			try {
				// ToArray forces enumeration here, so directory errors surface inside this try and
				// are wrapped as InvalidOperationException.
				files = Directory.EnumerateFiles(directory, searchPattern, SearchOption.TopDirectoryOnly).ToArray();
			}
			catch (Exception ex) {
				throw new InvalidOperationException("Failed to create new " + typeof(ToolboxResolver), ex);
			}

			catalog = new AggregateCatalog();
			foreach(String file in files) {
				try {
					AssemblyCatalog assemblyCatalog = new AssemblyCatalog(file);
					try {
						// Enumerating Parts inspects the assembly's types. A catalog with zero
						// parts is skipped, and the finally block disposes it.
						if (assemblyCatalog.Parts.ToArray().Length == 0) {
							continue;
						}
						catalog.Catalogs.Add(assemblyCatalog);
						// Clearing the local hands ownership to the aggregate, so the finally
						// block disposes only catalogs that were skipped or threw.
						assemblyCatalog = null;
					}
					finally {
						assemblyCatalog?.Dispose();
					}
				}
				catch (ReflectionTypeLoadException typeLoadException) {
					LogLoadFailure(typeLoadException, file);
				}
				catch (BadImageFormatException badImageException) {
					LogLoadFailure(badImageException, file);
				}
				catch (FileNotFoundException fileNotFoundException) {
					LogLoadFailure(fileNotFoundException, file);
				}
			}
		}

		private void LogLoadFailure(Exception exception, String file)
		{
			if (this.traceSource == null) {
				return;
			}
			this.traceSource.TraceEvent(TraceEventType.Warning, 0, "Caught exception loading {0}: {1}", new object[] { file, exception.Message });
		}

		/// <summary>
		/// Overload for ReflectionTypeLoadException: besides the top message, it logs each
		/// LoaderExceptions entry indented four spaces. It logs nothing without a trace source.
		/// </summary>
		private void LogLoadFailure(ReflectionTypeLoadException exception, String file)
		{
			if (this.traceSource == null) {

			}
			else {
				this.traceSource.TraceEvent(TraceEventType.Warning, 0, "Caught exception loading {0}: {1}", new object[] { file, exception.Message });
			}
			if (this.traceSource == null) {

			}
			else {
				this.traceSource.TraceEvent(TraceEventType.Warning, 0, "Loader exceptions are:");
			}
			Exception[] loaderExceptions = exception.LoaderExceptions;
			for (Int32 i = 0; i < loaderExceptions.Length; i += 1) {
				Exception loaderException = loaderExceptions[i];
				if (this.traceSource == null) {

				}
				else {
					this.traceSource.TraceEvent(TraceEventType.Warning, 0, "    " + loaderException.Message);
				}
			}
		}


        public override IQueryable<ComposablePartDefinition> Parts
        {
			get {
				ThrowIfDisposed();
				return catalog.Parts;
			}
		}


        protected override void Dispose(Boolean disposing)
        {
			try {
				// Only the first disposing call releases the aggregate. Repeat calls and
				// non-disposing calls go straight to the base.
				if (!disposing || disposed) {
					return;
				}
				catalog.Dispose();
				catalog = null;
				disposed = true;
			}
			finally {
				base.Dispose(disposing);
			}
		}

		[DebuggerStepThrough]
		private void ThrowIfDisposed()
		{
			if (disposed) {
				throw new ObjectDisposedException(typeof(ToolboxResolver).ToString());
			}
		}
	}
}
