namespace PRIRORA.UtilsLib.Composition
{
	using System;
	using System.ComponentModel.Composition;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.ComponentModel.Composition.Hosting;
	using System.ComponentModel.Composition.Primitives;

	public static class BootstrapComposition
	{
		public static CompositionContainer Run<TComponent>(
#if TRACE
			TraceSource traceSource
#endif
		)
		{
			var container = BuildContainer(
#if TRACE
				traceSource
#endif
			);
			try
			{
				return Run<TComponent>(
					container
#if TRACE
					, traceSource
#endif
				);
			}
			catch
			{
				var catalog = container.Catalog;
				container.Dispose();
				if (catalog != null)
					catalog.Dispose();
				throw;
			}
		}

		public static CompositionContainer Run<TComponent>(
			this CompositionContainer container
#if TRACE
			,TraceSource traceSource
#endif
		)
		{
			PriroraAssert.Assert(container != null);

			try
			{
#if TRACE
				if (traceSource != null)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, String.Format("{0}.{1} calling ComposeParts on {2}",
						typeof(BootstrapComposition).Name, "Run", typeof(TComponent))
					);
				}
#endif
				container.ComposeParts(new InitComponentImporter<TComponent>());
			}
			catch (CompositionException exception)
			{
#if TRACE
				if (traceSource != null)
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, exception.ToString());
				}
				else
#endif
				{
					Console.WriteLine(exception.ToString());
				}

				throw;
			}
			return container;
		}

		public static CompositionContainer BuildContainer(
#if TRACE
			TraceSource traceSource
#endif
		)
		{
			string exeDir = ProcessUtil.ExecutableDirectory;
			return new CompositionContainer(
				new AggregateCatalog(
					new SafeDirectoryCatalog(exeDir, "*.dll"
#if TRACE
						, traceSource
#endif
					),
					new SafeDirectoryCatalog(exeDir, "*.exe"
#if TRACE
						, traceSource
#endif
					)
				)
			);
		}
	}
}
