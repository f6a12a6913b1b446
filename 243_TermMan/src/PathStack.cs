using System;
using System.IO;
using System.Threading;
using System.Collections.Concurrent;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
	/// <summary>
	/// Присоединяет несколько потоков к одному входному потоку.
	/// </summary>
	public class PathStack : PageQueue
	{
		private static TraceSource m_trace;
		
		/// <summary>
		/// Starts one background thread per reader; all of them push into this one queue, so chars
		/// from different readers interleave in arrival order.
		/// </summary>
		public PathStack(params TextReader[] readers)
		{
			// создадим читающие потоки, которые будут перенаправлять в выходные потоки
			foreach (var reader in readers)
			{
				var loader = new Loader(this, reader);
				var thread = new Thread(() => ReadLoop(loader));
				thread.IsBackground = true;
				thread.Name = "MultiReader TextReader Combiner";
				thread.Start();
				LineContext.EnableToolbar(thread);
			}
		}

		public static void PublishDialog(TraceSource tr)
		{
			m_trace = tr;
		}
		
		private void ReadLoop(Loader loader)
		{
			LineContext.EnableToolbar();

			while (true)
			{
				try
				{
					// Read returns -1 at end of input; the reader thread then ends.
					var read = loader.Reader.Read();
					if (read == -1)
						return;
					var ch = (char)read;
					loader.Parent.PublishTreeNode(ch);
				}
				catch (Exception ex)
				{
					if (m_trace != null)
						m_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);

					// When this flag is set the exception ends the reader thread; otherwise the
					// loop retries the same reader.
					if (PRIRORA.UtilsLib.ProcessUtil.NavigateGroup)
						throw;
				}
			}
		}
		
		private struct Loader
		{
			public PathStack Parent;
			public TextReader Reader;


			public Loader(PathStack parent, TextReader reader)
			{
				Parent = parent;
				Reader = reader;
			}
		}
	}
	
}
