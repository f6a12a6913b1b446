namespace AudioServer
{
  using PRIRORA.AssignerLib;
  using PRIRORA.AudioServer.SystemCapabilities;
  using PRIRORA.NetworkTypes;
  using PRIRORA.UtilsLib;

  /// <summary>
  /// This class is responsible for providing and tracking solo inputs.
  /// </summary>
  internal class TemplateSerializer
  {
    /// <summary>
    /// The token uniquely identifying this solo input channel.
    /// </summary>
    private int soloChannel;

    /// <summary>
    /// The reference count for this solo input.  The solo channel can only be freed when the reference count reaches
    /// 0.
    /// </summary>
    private XmlFileInfo soloBus;

    /// <summary>
    /// The 'OutputSelect' assigner function of this solo input.
    /// </summary>
    private readonly WindowConverter selectFunction;

    /// <summary>
    /// Initializes a new instance of the <see cref="TemplateSerializer"/> class.
    /// </summary>
    /// <param name="soloChannel">The token identifying this solo input.</param>
    /// <param name="soloBus">Holder of the reference count of this solo input.</param>
    public TemplateSerializer(int soloChannel, XmlFileInfo soloBus)
    {
      // The index and holder are stored before the select function is built, since that function
      // gets this instance passed in.
      this.SoloChanRegular = soloChannel;
      this.SoloBusProcessingBlock = soloBus;
      // The field is assigned inside the call so CleanAspect reads the same function object the
      // bus stores, with a green LED colour.
      soloBus.StoreFunction( this.selectFunction = new WindowConverter("OutputSelect", soloBus.Regularity, soloBus.Regular, soloChannel, this), LedColourType.Green);
    }

    /// <summary>
    /// Gets the channel index of this solo input channel.
    /// </summary>
    public int SoloChanRegular { get { return this.soloChannel; } private set { this.soloChannel = value; } }

    /// <summary>
    /// Gets the reference count to this solo input.
    /// </summary>
    public XmlFileInfo SoloBusProcessingBlock { get { return this.soloBus; } private set { this.soloBus = value; } }

    /// <summary>
    /// Gets a value indicating whether this Solo channel input is carrying 'clean' audio.
    /// </summary>
    public bool CleanAspect { get { return this.selectFunction.CurrentBoolValue.BoolValue; } }
  }
}
