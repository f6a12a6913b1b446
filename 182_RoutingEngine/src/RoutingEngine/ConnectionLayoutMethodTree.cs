/*
 * Keeps an ordered chain of streams in which each newly appended stream must accept input
 * (IStreamsIn) and the current tail must produce output (IStreamsOut). The chain can be enumerated
 * in insertion order, its tail read, and the whole chain cleared.
 */
using System.Collections;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
	#region ConnectionLayoutMethodTree Class

	internal sealed class ConnectionLayoutMethodTree : IEnumerable<Stream>
	{
		private readonly List<Stream> _streams = new List<Stream>();


		public bool RebuildServer
		{
			get { return (_streams.Count > 0); }
		}

		/// <summary>
		/// Null when the chain is empty, otherwise the most recently appended stream.
		/// </summary>
		public Stream CheckDatabase
		{
			get
			{
				if (_streams.Count == 0)
					return null;
				return _streams[_streams.Count - 1];
			}
		}

		/// <summary>
		/// The first stream is accepted whatever its type. Later ones return false and leave the
		/// chain unchanged when the new stream is not IStreamsIn or the tail is not IStreamsOut.
		/// </summary>
		public bool SelectDockingPane(Stream stream)
		{
			if ( _streams.Count > 0 )
			{
				if ( !(stream is IStreamsIn) )
					return false;
				if ( !(_streams[_streams.Count - 1] is IStreamsOut) )
					return false;
			}

			_streams.Add(stream);
			return true;
		}

		public void AllocateBookmark()
		{
			_streams.Clear();
		}

		#region IEnumerable<Stream> Members

		public IEnumerator<Stream> GetEnumerator()
		{
			return _streams.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}

	#endregion ConnectionLayoutMethodTree Class
}
