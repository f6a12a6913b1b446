#region using

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

#endregion

namespace PRIRORA.UtilsLib
{
	/// <summary>
	///   Defines the methods for loading assembly extensions.
	/// </summary>
	public class PartitionToken : ComposablePartCatalog
	{
		#region fields
		private readonly TraceSource traceSource;
		private volatile bool disposed;
		private AggregateCatalog aggregateCatalog;
		#endregion
		/// <summary>
		///   Initializes a new instance of the <see cref = "PartitionToken" /> class.
		/// </summary>
		/// <param name = "path">The absolute or relative path to the directory to search
		/// for assemblies in.</param>
		/// <param name = "searchPattern">The search pattern.</param>
		/// <param name = "source">The optional source to log information to.</param>
		/// <exception cref = "System.InvalidOperationException">Thrown if the <paramref
		/// name = "path" />
		/// cannot be searched.</exception>
		public PartitionToken(string path, string searchPattern = "*.dll", TraceSource source = null)
		{
			this.traceSource = source;
			IEnumerable<string> files;

			try
			{
				// ToArray forces the whole listing now, so an unreadable or missing directory
				// fails inside this try and surfaces as InvalidOperationException instead of later
				// during the loop.
				files = Directory.EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly).ToArray();
			}
			catch (Exception x)
			{
				throw new InvalidOperationException("Failed to create new " + typeof(PartitionToken), x);
			}

			this.aggregateCatalog = new AggregateCatalog();

			foreach (string file in files)
			{
				try
				{
					var assemblyCatalog = new AssemblyCatalog(file);

					try
					{
						// Assemblies that export no parts are left out of the aggregate, so an empty
						// or unrelated DLL in the folder adds nothing to composition.
						if (assemblyCatalog.Parts.ToArray().Length != 0)
						{
							this.aggregateCatalog.Catalogs.Add(assemblyCatalog);
							assemblyCatalog = null;
						}
					}
					finally
					{
						assemblyCatalog?.Dispose();
					}
				}
				catch (ReflectionTypeLoadException typeLoadException)
				{
					// Only type-load, bad-image and file-not-found failures are skipped and
					// logged; any other exception from loading a file escapes the constructor.
					ResolveCommand(typeLoadException, file);
				}
				catch (BadImageFormatException badImageException)
				{
					ResolveCommand(badImageException, file);
				}
				catch (FileNotFoundException fileNotFoundException)
				{
					ResolveCommand(fileNotFoundException, file);
				}
			}
		}
		/// <summary>
		/// Logs the specified exception.
		/// </summary>
		/// <param name="x">The exception.</param>
		/// <param name="path">The path.</param>
		private void ResolveCommand(Exception x, string path)
		{
			if (this.traceSource != null)
			{
				// Logging happens only when a trace source was passed; with no source the failed
				// file is skipped silently.
				this.traceSource.TraceEvent(TraceEventType.Warning, 0, "Caught exception loading {0}: {1}", path, x.Message);
			}
		}
		#region Overrides of ComposablePartCatalog
		/// <summary>
		///   Gets an enumerator of <see cref = "System.ComponentModel.Composition.Primitives.ComposablePartDefinition" />
		///    instances contained in this catalog.
		/// </summary>
		/// <returns>
		///   Returns an enumerator of <see cref = "System.ComponentModel.Composition.Primitives.ComposablePartDefinition" />.
		/// </returns>
		public override IQueryable<ComposablePartDefinition> Parts
		{
			get
			{
				// Reading parts after disposal throws ObjectDisposedException rather than touching
				// the released aggregate catalog.
				AddDrive();
				return aggregateCatalog.Parts;
			}
		}
		#endregion

		#region Dispose Block

		/// <summary>
		///   Releases the unmanaged resources used by the catalog
		///    object and optionally releases the managed resources.
		/// </summary>
		/// <param name = "disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// A finalizer-path call or a repeated dispose releases nothing here, but the base
				// dispose still runs every time through the finally block.
				if (!disposing || disposed)
				{
					return;
				}

				aggregateCatalog.Dispose();
				aggregateCatalog = null;
				// The flag is set only after the aggregate is released, so the parts getter keeps
				// working until disposal has actually completed.
				disposed = true;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		#endregion

		[DebuggerStepThrough]
		private void AddDrive()
		{
			if (disposed)
			{
				throw new ObjectDisposedException(typeof(PartitionToken).ToString());
			}
		}
	}
}
