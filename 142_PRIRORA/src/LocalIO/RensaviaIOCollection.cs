/*
 * Describes a card layout of four channel-pair audio IO per card, each split into two
 * single-channel components. Names come from the shared PairNameBuilder, and the IOBuilder builds
 * one Io per name and labels its components through the RENSAVIA labeller. FirstChannel gives both
 * the pair names and the component labels the same channel numbering.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.Linq;

namespace LocalIO;

/// <summary>
/// IO collection of channel pairs with RENSAVIA component labels.
/// </summary>
internal sealed class RensaviaIOCollection : DeviceIOCollection
{
  public const Signals Signal = Signals.Audio;

  public const int IOCount = 4;

  public const int ComponentCount = 2;

  public const int ChannelsPerComponent = 1;

  /// <summary>
  /// Creates the IO collection for SolraLor.
  /// </summary>
  /// <param name="subHost">The sub-host.</param>
  public RensaviaIOCollection(SubHost subHost)
    : base(subHost, IOBuilder.Instance)
  {
  }

  private static readonly IONameBuilder NameBuilder = new PairNameBuilder() { ComponentsPerIO = ComponentCount, IOPerCard = IOCount };

  private static readonly ILabelsComponents ComponentLabeller = new RensaviaComponentLabeller();

  public void ApplyIONames(bool withPrefix)
  {
    NameBuilder.ApplyNames(this, withPrefix);
  }

  private static int FirstChannel(int index)
  {
    // Modulo and multiplication bind left to right, so this is (index % 4) * 2 + 1: index 0 gives
    // 1 and index 5 gives 3, and the numbering restarts on each card.
    return index % IOCount * ComponentCount + 1;
  }

  /// <summary>
  /// Creates the IO.
  /// </summary>
  private sealed class IOBuilder :
    DeviceIOBuilder
  {
    private IOBuilder()
      : base()
    {
    }

    public static readonly IOBuilder Instance = new();

    public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
    {
      return NameBuilder.BuildNames(true)
        .Select((name, index) => CreateIo(ioFamilyProfile, index, name))
        .Select(io => new DeviceIO(io, CreateComponents(io)))
        .ToArray();
    }

    private static Io
      CreateIo
      (
      IoFamilyProfile profile,
      int index,
      string name
      )
    {
      ushort number = (ushort)(index + 1);
      return new Io(profile.Slot, number, profile.IoStyle, name, Signal, ChannelsPerComponent);
    }

    private static Component[] CreateComponents(Io io)
    {
      // io.Index minus one is used as the zero-based index, and components 1 and 2 get labels for
      // firstChannel and firstChannel + 1.
      int firstChannel = FirstChannel(io.Index - 1);
      return Enumerable.Range(0, ComponentCount)
        .Select(i => new { componentNumber = (ushort)(i + 1), name = ComponentLabeller.GetShortLabel(firstChannel + i) })
        .Select(c => new Component(io, c.componentNumber, c.name, Signal, ChannelsPerComponent))
        .ToArray();
    }
  }

  /// <summary>
  /// Builds IO names.
  /// </summary>
  private sealed class PairNameBuilder :
    IONameBuilder
  {
    public PairNameBuilder()
      : base()
    {
    }

    protected override string GetIOName(int index)
    {
      int i = FirstChannel(index);
      // Index 1 gives "3/4", the two channels whose labels the IO's components carry.
      return string.Format("{0}/{1}", i, i + 1);
    }
  }
}
