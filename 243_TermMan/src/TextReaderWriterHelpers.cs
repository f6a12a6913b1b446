/*
 * QueueManager is a TextReader over a 256-character ring buffer: DisposeAction stores characters,
 * and a semaphore counts how many are waiting for Read. ControlCollection starts one background
 * thread per source reader, and each thread copies characters into that buffer until its source
 * ends, so Read returns the sources' characters interleaved. SymbolTable is a lock-guarded stack
 * of reusable instances. BitmapHelper is a TextWriter that copies each write into a pooled Chunk
 * and queues it; a background thread writes and flushes each chunk to every target, and pending
 * counts the chunks not yet written so DisposeAction(timeout) can wait for the queue to drain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
	public class QueueManager : TextReader
	{
		/// <summary>
		/// Both indices are bytes, so incrementing past 255 wraps to 0, which makes the 256-slot
		/// buffer a ring.
		/// </summary>
		byte writeIndex;
		byte readIndex;
		char[] buffer = new char[ 256 ];
		/// <summary>
		/// Starts at zero, so readers block until the first character is stored.
		/// </summary>
		Semaphore available = new Semaphore( 0, int.MaxValue );

		public QueueManager()
		{
		}

		public void DisposeAction( char ch )
		{
			// Serializes the feeder threads, which all write into one buffer; the read methods do
			// not take this lock.
			lock( buffer )
			{
				buffer[ writeIndex++ ] = ch;
				// Released only after the character is stored, so a woken reader finds it in
				// place.
				available.Release( 1 );
			}
		}

		public override int Peek()
		{
			// Peek waits until a character is queued, and leaves it to Read.
			available.WaitOne();
			// Giving back the count taken by WaitOne leaves the character available for the next
			// Read.
			available.Release( 1 );
			return buffer[ readIndex ];
		}

		public override int Read()
		{
			available.WaitOne();
			// The cast value is always 0 to 65535, so this reader never reports end of input with
			// -1.
			return buffer[ readIndex++ ];
		}
	}	

	public class ControlCollection : QueueManager
	{
		public ControlCollection( params TextReader[] readers )
		{
			Thread thread;
			foreach( var reader in readers )
			{
				var link = new ReaderLink( this, reader );
				// link is declared inside the loop, so each lambda captures its own reader rather
				// than the last one.
				thread = new Thread( () => ReadLoop( link ) );
				thread.IsBackground = true;
				thread.Name = "MultiReader TextReader Combiner";
				thread.Start();
				Utils.ProjectStack.QuoteCondition( thread );
			}
		}

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "MultiReader", true );

		/// <summary>
		/// Reads characters from a TextReader and puts them to the queue. 
		/// </summary>
		private void ReadLoop( ReaderLink link )
		{
			Utils.ProjectStack.QuoteCondition();
			while( true )
			{
				try
				{
					var read = link.Source.Read();
					// A negative value ends only this source's thread; the other sources keep
					// feeding the queue.
					if( read < 0 )
						return;
					var ch = (char)read;
					link.Target.DisposeAction( ch );
				}
				catch( Exception e )
				{
					traceSource.TraceEvent( TraceEventType.Error, 0, "Unhandled exception: {0}", e );
					// When ProcessUtil.AddPlugin is true, the rethrow ends this thread; otherwise
					// the error is traced and reading continues.
					if( ProcessUtil.AddPlugin )
						throw;
				}
			}
		}

		private struct ReaderLink
		{
			public ControlCollection Target;
			public TextReader Source;

			public ReaderLink( ControlCollection target, TextReader source )
			{
				Target = target;
				Source = source;
			}
		}
	}
	
	public class SymbolTable<T0> where T0 : new()
	{
		readonly System.Collections.Generic.Stack<T0> pool = new System.Collections.Generic.Stack<T0>();
		readonly object sync = new object();

		public SymbolTable()
		{
		}

		/// <summary>
		/// Returns a generic instance from the pool or creates one
		/// </summary>
		/// <returns></returns>
		public T0 DisposeWindow()
		{
			// An empty pool creates a new instance through the new() constraint; returned items
			// are reused last-in, first-out.
			lock( sync )
				return pool.Count == 0 ? new T0() : pool.Pop();
		}

		public void CopyAddin( T0 item )
		{
			lock( sync )
				pool.Push( item );
		}
	}

	public class BitmapHelper : TextWriter
	{
		SeverityTraceSource traceSource;
		readonly SymbolTable<Chunk> chunkPool = new SymbolTable<Chunk>();
		readonly List<TextWriter> targets = new List<TextWriter>();
		readonly BlockingCollection<Chunk> queue = new BlockingCollection<Chunk>();
		int pending;

		/// <summary>
		/// All <paramref name="writers"/> get the same character stream from this writer. 
		/// </summary>
		/// <param name="writers">TextWriters to get the character stream.</param>
		public BitmapHelper( string name, params TextWriter[] writers )
		{
			targets.AddRange( writers );
			var instance = new Thread( WriteLoop );
			instance.Name = name;
			instance.IsBackground = true;
			instance.Start();
			Utils.ProjectStack.QuoteCondition( instance );
		}

		public void BatchBuildActivator()
		{
			// traceSource stays null until this runs, so WriteLoop traces errors only after it has
			// been called.
			traceSource = new SeverityTraceSource( "MultiWriter", true );
		}

		public bool DisposeAction( int timeout )
		{
			int start = Environment.TickCount;
			while( Thread.VolatileRead( ref pending ) > 0 && Environment.TickCount < start + timeout ) Thread.Sleep( 100 );
			return Thread.VolatileRead( ref pending ) == 0;
		}

		/// <summary>
		/// The inner writer thread
		/// </summary>
		private void WriteLoop()
		{
			Utils.ProjectStack.QuoteCondition();
			while( true )
			{
				try
				{
					// We took a buffer
					var instance = queue.Take();
					try
					{
						// The same lock as QuoteCondition and Encoding, so targets cannot change
						// while it is being iterated.
						lock( this ) // protect writers here
						{
							foreach( var writer in targets )
							{
								writer.Write( instance.Buf, instance.Index, instance.Count ); // Write the buffer to all writers
								writer.Flush();
							}
						}
					}
					finally
					{
						// In finally, so a failing writer still lets DisposeAction's wait finish.
						Interlocked.Decrement( ref pending );
					}
					// release buffer on all write on queue
					instance.CopyAddin();
					chunkPool.CopyAddin( instance );
				}
				catch( Exception e )
				{
					if( traceSource != null )
						traceSource.TraceEvent( TraceEventType.Error, 0, "Unhandled exception: {0}", e );
					if( ProcessUtil.AddPlugin )
						throw;
				}
			}
		}

		// Adds TextWriter target
		public void QuoteCondition( TextWriter writer )
		{
			lock( this )
				targets.Add( writer );
		}

		public override void Write( char[] buffer, int index, int count )
		{
			var data = chunkPool.DisposeWindow();
			// The caller's characters are copied before queuing, so changing the array afterwards
			// does not change the output.
			data.Buf = new char[ count ];
			Array.Copy( buffer, index, data.Buf, 0, count );
			data.Index = 0;
			data.Count = count;
			// Incremented before Add, so the writer thread can never decrement a chunk that has
			// not yet been counted.
			Interlocked.Increment( ref pending );
			queue.Add( data );
		}

		public override void Write( char chr )
		{
			// Each single character becomes its own chunk and its own write and flush on every
			// target.
			Write( new char[] { chr }, 0, 1 );
		}

		public override Encoding Encoding
		{
			get
			{
				lock( this )
					return targets[ 0 ].Encoding;
			}
		}

		private class Chunk
		{
			char[] buf;
			int index, count;

			public char[] Buf { get { return buf; } set { buf = value; } }
			public int Index { get { return index; } set { index = value; } }
			public int Count { get { return count; } set { count = value; } }

			public void CopyAddin()
			{
				Buf = null;
				Index = 0;
				Count = 0;
			}
		}
	}
}
