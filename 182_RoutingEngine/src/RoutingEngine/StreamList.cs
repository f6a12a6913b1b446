using System.Collections.Generic;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// It is expected that only one instance of this class is used during <see cref="Route"/> creation
	/// or activation.
	/// </summary>
	/// <remarks>
	/// Instances of this class are not thread safe.
	/// </remarks>
	internal sealed class StreamList : IEnumerable<Stream>
	{
		private readonly List<Stream> streams =
			new List<Stream>();

		/// <summary>
		/// Creates an empty <see cref="StreamList"/>.
		/// </summary>
		public StreamList()
		{

		}

		/// <summary>
		/// Gets a value indicating whether this instance contains any <see cref="PRIRORA.RoutingEngine.Streaming.Stream"/>.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance contains at least one <see cref="PRIRORA.RoutingEngine.Streaming.Stream"/>,
		/// otherwise <c>false</c>.
		/// </value>
		public bool HasStreams
		{
			get { return streams.Count > 0; }
		}

		/// <summary>
		/// Gets the last added <see cref="PRIRORA.RoutingEngine.Streaming.Stream"/>.
		/// </summary>
		/// <value>
		/// The last added <see cref="PRIRORA.RoutingEngine.Streaming.Stream"/>, or <c>null</c> if this instance
		/// contains no streams.
		/// </value>
		public Stream LastStream
		{
			// Returns null rather than throwing when empty, so callers must check it before use.
			get { return ((streams.Count == 0) ? (null) : (streams[streams.Count - 1])); }
		}

		/// <summary>
		/// Appends the specified <see cref="PRIRORA.RoutingEngine.Streaming.Stream"/>.
		/// </summary>
		/// <param name="stream">The <see cref="PRIRORA.RoutingEngine.Streaming.Stream"/> being appended.</param>
		/// <returns><c>true</c> if the specified <see cref="PRIRORA.RoutingEngine.Streaming.Stream"/> is appended
		/// to the tail of the collection, <c>false</c> otherwise.</returns>
		public bool Append(Stream stream)
		{
			// The first stream is accepted unconditionally; every later one must take input and
			// follow a stream that gives output, so a rejected stream leaves the list unchanged.
			if (this.streams.Count > 0) {
				// We already have streams, so there has to be an upstream link.  We won't check
				// that the link goes in the right direction or connects to the right
				// places, because all of that is checked within streams constructed by PRIRORA.RoutingEngine.
				if (!(stream is IStreamsIn))
					return false;
				// Checks the current tail, not the new stream, so the pair must be out-then-in to
				// be linked.
				if (!(this.streams[this.streams.Count - 1] is IStreamsOut))
					return false;
			}

			this.streams.Add(stream);
			return true;
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		public void Clear()
		{
			streams.Clear();
		}

		/// <summary>
		/// Returns an enumerator that iterates from head to tail of the contained streams.
		/// </summary>
		/// <returns>
		/// An enumerator that can be used to iterate through the contained streams.
		/// </returns>
		public IEnumerator<Stream> GetEnumerator()
		{
			return streams.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
