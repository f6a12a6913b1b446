/*
 * Builds and names the local audio I/O that the program exposes, and supplies the settings used to
 * reach an I/O's memory. Four small immutable generic pair types carry values through LINQ
 * pipelines and compare by value. Two DeviceIOCollection subclasses build their I/O from a static
 * name generator: one gives each I/O two components named as a channel pair, the other gives each
 * I/O one component. The abstract generator yields per-card names for every card prefix and can
 * rename a collection's inputs and then its outputs. A MADI range publishes one router card host
 * per connector, and a memory context returns fixed block and encoding settings.
 */
namespace PRIRORA.LocalIO
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Globalization;
  using System.Linq;
  using System.Text;

  using PRIRORA.AudioEngineLib;
  using PRIRORA.BulkIO;
  using PRIRORA.BulkIO.GenericControl;
  using PRIRORA.ConsoleIO;
  using PRIRORA.IODevice;
  using PRIRORA.IODevice.Memory;
  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.Severity;

  #endregion

  /// <summary>
  /// Immutable pair of a component number and a label, compared by value. CreateLabel builds one
  /// for each component slot, and CreateComponent unpacks it.
  /// </summary>
  internal sealed class DomainServiceGroupAttribute<T0, T1>
  {
    /// <summary>
    /// Hidden from the debugger's variable view, so only the public property is shown.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 componentNumberValue;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 nameValue;

    [DebuggerHidden]
    public DomainServiceGroupAttribute(T0 componentNumber, T1 name)
    {
      this.componentNumberValue = componentNumber;
      this.nameValue = name;
    }

    public T0 componentNumber
    {
      get
      {
        return this.componentNumberValue;
      }
    }

    public T1 name
    {
      get
      {
        return this.nameValue;
      }
    }

    [DebuggerHidden]
    public override bool Equals(object value)
    {
      // The as cast yields null for any other type, and for a different pairing of type arguments,
      // so those compare unequal.
      var other = value as DomainServiceGroupAttribute<T0, T1>;

      // EqualityComparer<T>.Default accepts null field values, so two pairs whose fields are both
      // null compare equal instead of throwing.
      return other != null && EqualityComparer<T0>.Default.Equals(this.componentNumberValue, other.componentNumberValue)
             && EqualityComparer<T1>.Default.Equals(this.nameValue, other.nameValue);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
      // Combines the two field hashes by seeding, multiplying by a fixed factor and adding each
      // field's hash in order. Swapping the two values therefore usually changes the result. The
      // seed differs from the one used by each other pair type.
      return (unchecked((-1153445195 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.componentNumberValue)) * -1521134295)
             + EqualityComparer<T1>.Default.GetHashCode(this.nameValue);
    }

    [DebuggerHidden]
    public override string ToString()
    {
      // The doubled braces print literal braces. A null field gives a null string from
      // ?.ToString(), which string.Format prints as empty text.
      return string.Format(null, "{{ componentNumber = {0}, name = {1} }}", new object[] { this.componentNumberValue?.ToString(), this.nameValue?.ToString() });
    }
  }

  /// <summary>
  /// Immutable input/component pair with the same value equality, hashing and text form as the
  /// other pair types, but with its own hash seed.
  /// </summary>
  internal sealed class NodeSettingsGroupAttribute<T0, T1>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 inputValue;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 componentValue;

    [DebuggerHidden]
    public NodeSettingsGroupAttribute(T0 input, T1 component)
    {
      this.inputValue = input;
      this.componentValue = component;
    }

    public T0 input
    {
      get
      {
        return this.inputValue;
      }
    }

    public T1 component
    {
      get
      {
        return this.componentValue;
      }
    }

    [DebuggerHidden]
    public override bool Equals(object value)
    {
      var other = value as NodeSettingsGroupAttribute<T0, T1>;

      return other != null && EqualityComparer<T0>.Default.Equals(this.inputValue, other.inputValue)
             && EqualityComparer<T1>.Default.Equals(this.componentValue, other.componentValue);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
      // Same hash pattern as the other pair types, with this type's own seed.
      return (unchecked((-1892794519 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.inputValue)) * -1521134295)
             + EqualityComparer<T1>.Default.GetHashCode(this.componentValue);
    }

    [DebuggerHidden]
    public override string ToString()
    {
      return string.Format(null, "{{ input = {0}, component = {1} }}", new object[] { this.inputValue?.ToString(), this.componentValue?.ToString() });
    }
  }

  /// <summary>
  /// Immutable output/component pair built the same way as the other pair types.
  /// </summary>
  internal sealed class TreeNodeSetGroupAttribute<T0, T1>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 outputValue;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 componentValue;

    [DebuggerHidden]
    public TreeNodeSetGroupAttribute(T0 output, T1 component)
    {
      this.outputValue = output;
      this.componentValue = component;
    }

    public T0 output
    {
      get
      {
        return this.outputValue;
      }
    }

    public T1 component
    {
      get
      {
        return this.componentValue;
      }
    }

    [DebuggerHidden]
    public override bool Equals(object value)
    {
      var other = value as TreeNodeSetGroupAttribute<T0, T1>;

      return other != null && EqualityComparer<T0>.Default.Equals(this.outputValue, other.outputValue)
             && EqualityComparer<T1>.Default.Equals(this.componentValue, other.componentValue);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
      return (unchecked((624679550 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.outputValue)) * -1521134295)
             + EqualityComparer<T1>.Default.GetHashCode(this.componentValue);
    }

    [DebuggerHidden]
    public override string ToString()
    {
      return string.Format(null, "{{ output = {0}, component = {1} }}", new object[] { this.outputValue?.ToString(), this.componentValue?.ToString() });
    }
  }

  /// <summary>
  /// Immutable pairing of an I/O with a name. NamePairer produces these, and ApplyNames reads them
  /// back to set each name.
  /// </summary>
  internal sealed class CommandLayoutGroupAttribute<T0, T1>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 ioValue;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 nameValue;

    [DebuggerHidden]
    public CommandLayoutGroupAttribute(T0 io, T1 name)
    {
      this.ioValue = io;
      this.nameValue = name;
    }

    public T0 io
    {
      get
      {
        return this.ioValue;
      }
    }

    public T1 name
    {
      get
      {
        return this.nameValue;
      }
    }

    [DebuggerHidden]
    public override bool Equals(object value)
    {
      var other = value as CommandLayoutGroupAttribute<T0, T1>;

      // Both the I/O and the name must match under their default comparers for two pairings to be
      // equal.
      return other != null && EqualityComparer<T0>.Default.Equals(this.ioValue, other.ioValue)
             && EqualityComparer<T1>.Default.Equals(this.nameValue, other.nameValue);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
      return (unchecked((-1260742051 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.ioValue)) * -1521134295)
             + EqualityComparer<T1>.Default.GetHashCode(this.nameValue);
    }

    [DebuggerHidden]
    public override string ToString()
    {
      return string.Format(null, "{{ io = {0}, name = {1} }}", new object[] { this.ioValue?.ToString(), this.nameValue?.ToString() });
    }
  }

  /// <summary>
  /// I/O collection in which every I/O holds two components and is named after the channel pair it
  /// covers, for example "1/2" or "3/4".
  /// </summary>
  internal sealed class DirectoryOptionsGroupAttribute : DeviceIOCollection
  {
    #region Constants

    public const Signals timerMap = Signals.LocalAudioPort;

    /// <summary>
    /// Matches the IOPerCard value given to nameGenerator below.
    /// </summary>
    public const int variablePosition = 4;

    /// <summary>
    /// Number of components created for each I/O in CreateComponents. It matches ComponentsPerIO in
    /// nameGenerator.
    /// </summary>
    public const int optionsCount = 2;

    public const int lineToken = 1;

    #endregion

    #region Static Fields

    /// <summary>
    /// Shared by the builder, which names new I/O, and by ChangeDevice, which renames existing I/O.
    /// Both paths therefore produce the same name sequence.
    /// </summary>
    private static readonly DomainHelperGroupAttribute nameGenerator = new DirectoryOptionsGroupAttribute.PairNameGenerator
                                                                       {
                                                                         ComponentsPerIO = 2,
                                                                         IOPerCard = 4
                                                                       };

    /// <summary>
    /// Shared labeller that gives each component a short label from its absolute channel number.
    /// </summary>
    private static readonly ILabelsComponents labeller = new RensaviaComponentLabeller();

    #endregion

    #region Constructors

    /// <summary>
    /// Passes the singleton Builder to the base class, which calls BuildDeviceIO to create this
    /// collection's I/O.
    /// </summary>
    public DirectoryOptionsGroupAttribute(SubHost subHost)
      : base(subHost, DirectoryOptionsGroupAttribute.Builder.Instance)
    {
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Renames the collection's existing inputs and outputs in place. usePrefix chooses whether the
    /// card prefix is put in front of each name.
    /// </summary>
    public void ChangeDevice(bool usePrefix)
    {
      DirectoryOptionsGroupAttribute.nameGenerator.ApplyNames(this, usePrefix);
    }

    #endregion

    /// <summary>
    /// Maps an overall I/O index to the first channel of its pair within a card. With four pairs
    /// per card, index 5 gives 5 % 4 = 1, then 1 * 2 + 1 = 3, so that I/O covers channels 3 and 4.
    /// </summary>
    private static int GetFirstChannel(int ioIndex)
    {
      return ((ioIndex % 4) * 2) + 1;
    }

    #region Nested Type: Builder

    private sealed class Builder : DeviceIOBuilder
    {
      #region Fields

      /// <summary>
      /// Single shared instance handed to every collection through the base constructor. The
      /// private constructor stops other instances from being made.
      /// </summary>
      public static readonly DirectoryOptionsGroupAttribute.Builder Instance =
        new DirectoryOptionsGroupAttribute.Builder();

      #endregion

      #region Methods

      /// <summary>
      /// Turns every generated name, always with its prefix, into an I/O. The indexed Select
      /// overload passes each name's position across all cards as ioIndex. Each I/O is then wrapped
      /// with its two components. The result has one DeviceIO per name.
      /// </summary>
      public sealed override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
      {
        var factory = new IoFactory();
        factory.profile = ioFamilyProfile;

        return DirectoryOptionsGroupAttribute.nameGenerator.GetNames(true)
                                             .Select(factory.Create)
                                             .Select(io => new DeviceIO(io, DirectoryOptionsGroupAttribute.Builder.CreateComponents(io)))
                                             .ToArray();
      }

      private Builder()
      {
      }

      private static Io CreateIo(IoFamilyProfile profile, int ioIndex, string name)
      {
        // I/O indices are 1-based, so position 0 becomes index 1.
        var index = (ushort)(ioIndex + 1);

        return new Io(profile.Slot, index, profile.IoStyle, name, DirectoryOptionsGroupAttribute.timerMap, 1);
      }

      private static Component[] CreateComponents(Io io)
      {
        var factory = new ComponentFactory();
        factory.io = io;

        // Recovers the 0-based position from the I/O's 1-based index. For example, an I/O created
        // at position 5 has index 6, giving position 5 again and a first channel of 3.
        var ioIndex = ((Domain)factory.io).Index - 1;
        factory.firstChannel = DirectoryOptionsGroupAttribute.GetFirstChannel(ioIndex);

        // Offsets 0 and 1 become components numbered 1 and 2. Their labels come from channels
        // firstChannel and firstChannel + 1.
        return Enumerable.Range(0, DirectoryOptionsGroupAttribute.optionsCount)
                         .Select(factory.CreateLabel)
                         .Select(factory.CreateComponent)
                         .ToArray();
      }

      #endregion

      #region Nested Type: IoFactory

      /// <summary>
      /// Holds the profile so that Create can serve as the (name, index) selector in BuildDeviceIO.
      /// </summary>
      private sealed class IoFactory
      {
        #region Fields

        public IoFamilyProfile profile;

        #endregion

        #region Methods

        internal Io Create(string name, int ioIndex)
        {
          return DirectoryOptionsGroupAttribute.Builder.CreateIo(this.profile, ioIndex,
                                                                 name);
        }

        #endregion
      }

      #endregion

      #region Nested Type: ComponentFactory

      /// <summary>
      /// Holds the I/O and its first channel so that its two methods can serve as selectors in
      /// CreateComponents. Both fields must be set before the query runs.
      /// </summary>
      private sealed class ComponentFactory
      {
        public int firstChannel;

        public Io io;

        internal DomainServiceGroupAttribute<ushort, string> CreateLabel(int offset)
        {
          // The component number is 1-based, while the label uses the absolute channel. With a
          // first channel of 3, offset 1 gives number 2 and the label for channel 4.
          return new DomainServiceGroupAttribute<ushort, string>((ushort)(offset + 1),
                                                                  DirectoryOptionsGroupAttribute.labeller.GetShortLabel(
                                                                                                                        this.firstChannel
                                                                                                                        + offset));
        }

        internal Component CreateComponent(DomainServiceGroupAttribute<ushort, string> label)
        {
          return new Component(io, label.componentNumber, label.name, DirectoryOptionsGroupAttribute.timerMap, 1);
        }
      }

      #endregion
    }

    #endregion

    #region Nested Type: PairNameGenerator

    /// <summary>
    /// Names each I/O after its channel pair, using the same channel arithmetic as the components.
    /// </summary>
    private sealed class PairNameGenerator : DomainHelperGroupAttribute
    {
      #region Methods

      public PairNameGenerator()
      {
      }

      protected sealed override string GetIoName(int ioIndex)
      {
        var firstChannel = DirectoryOptionsGroupAttribute.GetFirstChannel(ioIndex);

        // Position 0 gives "1/2", and position 6 gives 6 % 4 = 2, so first channel 5 and the name
        // "5/6".
        return string.Format("{0}/{1}", firstChannel, firstChannel + 1);
      }

      #endregion
    }

    #endregion
  }

  /// <summary>
  /// I/O collection in which every I/O holds a single component, with sixteen I/O per card, each
  /// named by its 1-based number within its card.
  /// </summary>
  internal sealed class StoreHelperGroupAttribute : DeviceIOCollection
  {
    #region Constants

    public const Signals timerMap = Signals.LocalAudioPort;

    /// <summary>
    /// Matches the IOPerCard value given to nameGenerator below.
    /// </summary>
    public const int variablePosition = 16;

    public const int optionsCount = 1;

    public const int lineToken = 1;

    #endregion

    #region Static Fields

    private static readonly DomainHelperGroupAttribute nameGenerator = new StoreHelperGroupAttribute.SingleNameGenerator
                                                                       {
                                                                         ComponentsPerIO = 1,
                                                                         IOPerCard = 16
                                                                       };

    #endregion

    #region Constructors

    public StoreHelperGroupAttribute(SubHost subHost)
      : base(subHost, StoreHelperGroupAttribute.Builder.Instance)
    {
    }

    #endregion

    #region Public methods

    public void ChangeDevice(bool usePrefix)
    {
      StoreHelperGroupAttribute.nameGenerator.ApplyNames(this, usePrefix);
    }

    #endregion

    #region Nested Type: Builder

    private sealed class Builder : DeviceIOBuilder
    {
      #region Fields

      public static readonly StoreHelperGroupAttribute.Builder Instance =
        new StoreHelperGroupAttribute.Builder();

      #endregion

      #region Methods

      public sealed override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
      {
        var factory = new IoFactory();
        factory.profile = ioFamilyProfile;

        // Same pipeline as the pair collection: each prefixed name at its overall position becomes
        // an I/O with a one-element component array.
        return StoreHelperGroupAttribute.nameGenerator.GetNames(true)
                                        .Select(factory.Create)
                                        .Select(io => new DeviceIO(io, new[] { StoreHelperGroupAttribute.Builder.CreateComponent(io) }))
                                        .ToArray();
      }

      private Builder()
      {
      }

      private static Io CreateIo(IoFamilyProfile profile, int ioIndex, string name)
      {
        var index = (ushort)(ioIndex + 1);

        return new Io(profile.Slot, index, profile.IoStyle, name, StoreHelperGroupAttribute.timerMap, 1);
      }

      private static Component CreateComponent(Io io)
      {
        // Each I/O's only component is always number 1 with the name "1".
        return new Component(io, 1, "1", StoreHelperGroupAttribute.timerMap, 1);
      }

      #endregion

      #region Nested Type: IoFactory

      private sealed class IoFactory
      {
        #region Fields

        public IoFamilyProfile profile;

        #endregion

        #region Methods

        internal Io Create(string name, int ioIndex)
        {
          return StoreHelperGroupAttribute.Builder.CreateIo(
                                                            this.profile, ioIndex,
                                                            name);
        }

        #endregion
      }

      #endregion
    }

    #endregion

    #region Nested Type: SingleNameGenerator

    private sealed class SingleNameGenerator : DomainHelperGroupAttribute
    {
      #region Methods

      public SingleNameGenerator()
      {
      }

      /// <summary>
      /// Numbers restart on every card. With 16 per card, position 17 gives 17 % 16 + 1 = 2, named
      /// "2".
      /// </summary>
      protected sealed override string GetIoName(int ioIndex)
      {
        return ((ioIndex % this.IOPerCard) + 1).ToString(CultureInfo.InvariantCulture);
      }

      #endregion
    }

    #endregion
  }

  /// <summary>
  /// Generates I/O names card by card and applies them to a collection. Subclasses supply the
  /// per-position name, and the properties set how many I/O each card holds.
  /// </summary>
  internal abstract class DomainHelperGroupAttribute
  {
    #region Fields

    private int ioPerCard;
    private int componentsPerIO;

    #endregion

    #region Public Properties

    public int IOPerCard
    {
      get
      {
        return this.ioPerCard;
      }
      set
      {
        this.ioPerCard = value;
      }
    }

    public int ComponentsPerIO
    {
      get
      {
        return this.componentsPerIO;
      }
      set
      {
        this.componentsPerIO = value;
      }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// The names are copied into an array once, so the inputs and the outputs can each be paired
    /// from the start of the same list. Zip stops at the shorter side, so extra I/O keep their
    /// names and extra names go unused.
    /// </summary>
    public void ApplyNames(DeviceIOCollection collection, bool usePrefix)
    {
      var pairer = new NamePairer();
      pairer.names = this.GetNames(usePrefix).ToArray();

      var ioSets = new IEnumerable<DeviceIO>[]
                   {
                     collection.Inputs,
                     collection.Outputs
                   };

      // Inputs are renamed first and outputs second. Each set restarts at the first name, so input
      // n and output n receive the same name.
      var pairs = ioSets.Select(set => set.Select(deviceIO => deviceIO.NetIO))
                        .SelectMany(pairer.Pair);

      foreach (var pair in pairs)
      {
        ((Domain)pair.io).Name = pair.name;
      }
    }

    /// <summary>
    /// Returns the name for an overall I/O position, counted across all cards.
    /// </summary>
    protected abstract string GetIoName(int ioIndex);

    public IEnumerable<string> GetNames(bool usePrefix)
    {
      var generator = new CardNameGenerator();
      generator.owner = this;
      generator.usePrefix = usePrefix;

      // The indexed SelectMany overload passes each prefix's position as its card index, so card k
      // covers positions k * IOPerCard up to, but not including, (k + 1) * IOPerCard. The sequence
      // is lazy and built again on each enumeration.
      return Constants.IOCardNamePrefixes.SelectMany(generator.GetNames);
    }

    #endregion

    protected DomainHelperGroupAttribute()
    {
    }

    #region Nested Type: PrefixApplier

    /// <summary>
    /// Prepends one card's prefix to each name, but only when the owning generator was asked to use
    /// prefixes.
    /// </summary>
    private sealed class PrefixApplier
    {
      #region Fields

      public string prefix;

      public DomainHelperGroupAttribute.CardNameGenerator owner;

      #endregion

      #region Methods

      internal string Apply(string name)
      {
        // usePrefix is read when the names are enumerated, not when the applier is created.
        if (!this.owner.usePrefix)
        {
          return name;
        }

        return this.prefix + name;
      }

      #endregion
    }

    #endregion

    #region Nested Type: CardNameGenerator

    /// <summary>
    /// Produces the names for one card, given its prefix and index, on behalf of the owning
    /// generator.
    /// </summary>
    private sealed class CardNameGenerator
    {
      #region Fields

      public DomainHelperGroupAttribute owner;

      public bool usePrefix;

      #endregion

      #region Methods

      internal IEnumerable<string> GetNames(string prefix, int cardIndex)
      {
        var applier = new PrefixApplier();
        applier.owner = this;
        applier.prefix = prefix;

        // With IOPerCard 4, card 1 covers positions 4 to 7. For the pair generator these become
        // "1/2" through "7/8", each with the prefix added if one was requested.
        return Enumerable.Range(cardIndex * this.owner.IOPerCard, this.owner.IOPerCard)
                         .Select(this.owner.GetIoName)
                         .Select(applier.Apply);
      }

      #endregion
    }

    #endregion

    #region Nested Type: NamePairer

    /// <summary>
    /// Pairs I/O with names in order for ApplyNames. The names array must be set before Pair is
    /// called.
    /// </summary>
    private sealed class NamePairer
    {
      #region Fields

      public string[] names;

      #endregion

      #region Methods

      internal IEnumerable<CommandLayoutGroupAttribute<Io, string>> Pair(IEnumerable<Io> ios)
      {
        return ios.Zip(this.names, (io, name) => new CommandLayoutGroupAttribute<Io, string>(io, name));
      }

      #endregion
    }

    #endregion
  }

  /// <summary>
  /// MADI I/O range over the audio engine's internal MADI connectors. It can publish one router
  /// card host for each connector.
  /// </summary>
  internal sealed class GroupTreeGroupAttribute : MadiIoRange
  {
    #region Fields

    private readonly IEnvironment environment;

    #endregion

    #region Constructors

    /// <summary>
    /// The base class gets the internal connector indices, the shared console sample-rate status
    /// and a default TDM scheme.
    /// </summary>
    public GroupTreeGroupAttribute(IEnvironment environment)
      : base(AudioEngine.InternalMadiConnectorIndices, ConsoleSampleRateStatus.Instance, default(TdmScheme))
    {
      this.environment = environment;
    }

    #endregion

    #region Public methods

    public RouterCardHost[] PublishGroup()
    {
      // The indexed Select overload gives each host its connector's position as its index, in
      // connector order.
      return MadiConnectors.Select(CreateHost).ToArray();
    }

    #endregion

    private RouterCardHost CreateHost(MadiConnector connector, int index)
    {
      return new RouterCardHost(index, this.environment, connector);
    }
  }

  /// <summary>
  /// Memory context for a single I/O. It pairs that I/O's memory controller with a ReaderWriter and
  /// returns fixed block and encoding settings.
  /// </summary>
  internal sealed class XmlFileContextGroupAttribute : IMemoryContext
  {
    #region Fields

    private readonly MemoryController memoryController;

    private readonly ReaderWriter readerWriter;

    #endregion

    #region Constructors

    public XmlFileContextGroupAttribute(int ioIndex)
    {
      // Looks up the controller for this I/O index on the audio engine singleton. It is assigned
      // before the ReaderWriter is given this context, so the controller is already set at that
      // point.
      this.memoryController = CleanLineAndClearServer.GetIOMemoryController(ioIndex);
      this.readerWriter = new ReaderWriter(this);
    }

    #endregion

    #region Public Properties

    public static AudioEngine CleanLineAndClearServer
    {
      get
      {
        return AudioEngine.Instance;
      }
    }

    public ReaderWriter RebuildControlAndClearServer
    {
      get
      {
        return this.readerWriter;
      }
    }

    #endregion

    #region IMemoryContext Members

    /// <summary>
    /// Encoding.Unicode is UTF-16 little-endian, so each text character takes two bytes in memory.
    /// </summary>
    public Encoding TextEncoding
    {
      get
      {
        return Encoding.Unicode;
      }
    }

    /// <summary>
    /// Blocks are 1024 bytes long and start at offset 0, because BlockOffset always returns 0.
    /// </summary>
    public uint BlockSize
    {
      get
      {
        return 1024;
      }
    }

    public uint BlockOffset
    {
      get
      {
        return 0;
      }
    }

    public MemoryController MemoryController
    {
      get
      {
        return this.memoryController;
      }
    }

    /// <summary>
    /// Implemented explicitly and always null, so this context reports no daisy-chained element.
    /// </summary>
    IDaisyChainable IMemoryContext.DaisyChainElement
    {
      get
      {
        return null;
      }
    }

    /// <summary>
    /// Trace output goes through the shared InternalIODriver trace source rather than one per
    /// context.
    /// </summary>
    public SeverityTraceSource Trace
    {
      get
      {
        return InternalIODriver.Trace;
      }
    }

    #endregion
  }
}
