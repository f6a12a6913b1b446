/*
 * Describes a card layout of 16 single-channel audio IO per card, each with one component. The
 * shared IndexNameBuilder produces prefixed names for each card prefix, and the IOBuilder turns
 * each name into an Io and its component. ApplyIONames later renames the collection's inputs and
 * outputs from the same builder, with or without the card prefix.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.Globalization;
using System.Linq;

namespace LocalIO;

/// <summary>
/// IO collection of single-channel IO.
/// </summary>
internal sealed class MonoIOCollection :
  DeviceIOCollection
{
  public const Signals Signal = Signals.Audio;

  public const int IOCount = 16;

  public const int ComponentCount = 1;

  public const int ChannelsPerComponent = 1;

  /// <summary>
  /// Creates the IO collection for SolraLor.
  /// </summary>
  /// <param name="subHost">The sub-host.</param>
  public MonoIOCollection(SubHost subHost)
    : base(subHost, IOBuilder.Instance)
  {
  }

  private static readonly IONameBuilder NameBuilder = new IndexNameBuilder() { ComponentsPerIO = ComponentCount, IOPerCard = IOCount };

  public void ApplyIONames(bool withPrefix)
  {
    NameBuilder.ApplyNames(this, withPrefix);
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
        .Select(io => new DeviceIO(io, new[] { CreateComponent(io) }))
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
      // The number is one-based across all cards, so the first IO of the second card is 17, while
      // its name restarts at 1.
      ushort number = (ushort)(index + 1);
      return new Io(profile.Slot, number, profile.IoStyle, name, Signal, ChannelsPerComponent);
    }

    private static Component CreateComponent(Io io)
    {
      return new Component(io, 1, "1", Signal, ChannelsPerComponent);
    }
  }

  /// <summary>
  /// Builds IO names.
  /// </summary>
  private sealed class IndexNameBuilder :
    IONameBuilder
  {
    public IndexNameBuilder()
      : base()
    {
    }

    protected override string GetIOName(int index)
    {
      // Reduces the global index to a position on its card: index 17 gives 17 % 16 + 1 = 2.
      return (index % IOPerCard + 1).ToString(CultureInfo.InvariantCulture);
    }
  }
}
