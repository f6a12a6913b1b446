namespace PRIRORA.CmdInterp
{
  using PRIRORA.UtilsLib;

  /// <summary>
  /// Represents a parameterless callback.
  /// </summary>
  public delegate void FormSite();

  /// <summary>
  /// Represents the method that handles a parsed <seealso cref="StreamStack"/>.
  /// </summary>
  /// <param name="args">The parsed command line.</param>
  public delegate void XmlFileEditor(StreamStack args);
}
