/*
 * Holds an ordered chain of streams. A stream is appended only when the list is empty, or when the
 * new stream is IStreamsIn and the current last is IStreamsOut. CopyResource gives that last
 * stream, or null when empty.
 */
using System.Collections;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
	internal sealed class DiskHelperMemoryResolver : IEnumerable<Stream>
	{
		private readonly List<Stream> streams = new List<Stream>();

		public DiskHelperMemoryResolver()
		{
		}

		public bool LoadEditor
		{
			get { return streams.Count > 0; }
		}

		public Stream CopyResource
		{
			get
			{
				if(streams.Count == 0)
					return null;

				return streams[streams.Count - 1];
			}
		}

		public bool CheckPath(Stream stream)
		{
			// The first stream is accepted whatever its kind.
			if(streams.Count > 0)
			{
				if(!(stream is IStreamsIn))
					return false;

				if(!(streams[streams.Count - 1] is IStreamsOut))
					return false;
			}
			streams.Add(stream);
			return true;
		}

		public void ExtractComponent()
		{
			streams.Clear();
		}

		public IEnumerator<Stream> GetEnumerator()
		{
			return streams.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
