namespace PRIRORA.UtilsLib
{
  using System;
  using System.Text;

  using PRIRORA.UtilsLib.FileRotate;


  /// <summary>
  /// An immutable log entry with its sequence number, content, file event and creation time.
  /// </summary>
  public class ClientTreeServerLayout
  {
    #region Fields

    /// <summary>
    ///   The event sequence number from the handler
    /// </summary>
    private readonly uint sequence;

    /// <summary>
    ///   The content of the event.
    /// </summary>
    private readonly string content;

    // The file event of the entry
    private readonly FileEvent fileEvent;

    // The timestamp from the event.
    private readonly DateTime createEventDateTime;

    #endregion // Fields


    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientTreeServerLayout"/> class.
    ///   All properties are immutable, so set them from a single constructor.
    /// </summary>
    /// <param name="sequence">
    /// The sequence.
    /// </param>
    /// <param name="content">
    /// The content.
    /// </param>
    /// <param name="fileEvent">
    /// The file Event.
    /// </param>
    /// <param name="createEventDateTime">
    /// The create Event Date Time.
    /// </param>
    public ClientTreeServerLayout(uint sequence, string content, FileEvent fileEvent, DateTime? createEventDateTime = null)
    {
      this.content = content;
      this.fileEvent = fileEvent;
      this.sequence = sequence;
      // Without a given time the local time at construction is used, not UTC.
      this.createEventDateTime = createEventDateTime ?? DateTime.Now;
    }

    #endregion // Constructors and Destructors


    #region Public Properties

    /// <summary>
    ///   Gets the sequence number of the event; never changes; thread-safe.
    /// </summary>
    /// <value>
    ///   The sequence.
    /// </value>
    public uint PrintStub { get { return this.sequence; } }


    /// <summary>
    ///   Gets the content of the event; never changes; thread-safe.
    /// </summary>
    /// <value>
    ///   The content.
    /// </value>
    public string DisconnectAspect { get { return this.content; } }


    /// <summary>
    ///   Gets the file event of the entry.
    /// </summary>
    public FileEvent QuoteReference { get { return this.fileEvent; } }


    /// <summary>
    ///   Gets the original timestamp of the event, never changes; thread-safe.
    /// </summary>
    /// <value>
    ///   The event date time.
    /// </value>
    public DateTime UncheckMethod { get { return this.createEventDateTime; } }

    #endregion // Public Properties

    #region Public Methods

    /// <summary>
    ///  Gets a string representation of the entry.
    /// </summary>
    /// <returns> Returns a string. </returns>
    public override string ToString()
    {
      return
        new StringBuilder().Append(this.QuoteReference)
                           .Append(" ")
                           .Append("[seq: ")
                           .Append(this.PrintStub)
                           .Append("]")
                           .Append("[")
                           .Append(this.DisconnectAspect)
                           .Append("]")
                           .Append("[")
                           .Append(this.UncheckMethod)
                           .Append("]").ToString();
    }

    #endregion // Public Methods
  }
}
