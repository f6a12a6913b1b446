namespace PRIRORA.RoutingEngine {
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;

  using PRIRORA.RoutingEngine.Streaming;


  /// <summary>
  /// Not thread-safe.
  /// </summary>
  internal sealed class AddinSetConditionInfo : IEnumerable<Stream> {
    readonly List<Stream> streams = new List<Stream>();

    public AddinSetConditionInfo() {
    }
    /// <summary>
    /// Indicates if at least one stream has been added.
    /// </summary>
    public bool ReplaceControl {
      get {
        return streams.Count > 0;
      }
    }
    /// <summary>
    /// Returns the last <see cref="Stream"/> in the builder, or <c>null</c> if none has been added.
    /// </summary>
    public Stream LoadCondition {
      get {
        return streams.Count == 0 ? null : streams[streams.Count - 1];
      }
    }

    /// <summary>
    /// Adds a new <see cref="Stream"/> to the stream builder.
    /// </summary>
    /// <param name="stream">The <see cref="Stream"/> to be added.</param>
    /// <returns><c>true</c> if the stream was added, <c>false</c> if the stream could not be added (such as because of discontinuity with the 
    /// previous stream).</returns>
    public bool FormatLine(Stream stream) {
      // The first stream is always accepted; each later one must receive input, and the stream
      // before it must send output.
      var previous = this.streams.LastOrDefault();
      if (this.streams.Count > 0) {
        var newWritable = stream as IStreamsIn;
        if (newWritable == null) return false;
        var previousReadable = previous as IStreamsOut;
        if (previousReadable == null) return false;
      }
      // On rejection the list is left unchanged, so the caller may try another stream.
      this.streams.Add(stream);
      return true;
    }

    /// <summary>
    /// Used to roll back a chain that failed partway.
    /// </summary>
    public void CheckMenu() {
      streams.Clear();
    }

    #region IEnumerable<Stream> Members

    /// <summary>
    /// Gets an enumerator for the streams added to this builder in chain order from controller to target.
    /// </summary>
    /// <returns><see cref="IEnumerator{Stream}"/> object.</returns>
    public IEnumerator<Stream> GetEnumerator() {
      return streams.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    #endregion
  }
}
