/*
 * Generates per-card IO names and writes them onto a device's IO: BuildNames produces the names
 * and ApplyNames assigns them in order.
 */
using PRIRORA.IODevice;
using System.Collections.Generic;
using System.Linq;

namespace LocalIO
{
  /// <summary>
  /// Builds IO names.
  /// </summary>
  internal abstract class IONameBuilder
  {
    private int ioPerCard;

    private int componentsPerIO;

    protected abstract string GetIOName(int index);

    protected IONameBuilder()
      : base()
    {
    }

    public int IOPerCard
    {
      get
      {
        return ioPerCard;
      }
      set
      {
        ioPerCard = value;
      }
    }

    public int ComponentsPerIO
    {
      get
      {
        return componentsPerIO;
      }
      set
      {
        componentsPerIO = value;
      }
    }

    public void ApplyNames(DeviceIOCollection collection, bool withPrefix)
    {
      string[] names = BuildNames(withPrefix).ToArray();
      IEnumerable<DeviceIO>[] ioGroups = { collection.Inputs, collection.Outputs };
      // Inputs and outputs are each zipped from the first name, so input n and output n get the
      // same name, and any IO beyond the name count keeps its current name.
      foreach (var pair in ioGroups
        .Select(group => group.Select(deviceIO => deviceIO.NetIO))
        .SelectMany(ios => ios.Zip(names, (io, name) => new { io, name })))
      {
        pair.io.Name = pair.name;
      }
    }

    public IEnumerable<string> BuildNames(bool withPrefix)
    {
      // Card k covers global indices from k*IOPerCard up to but not including (k+1)*IOPerCard;
      // with 16 per card, card 1 gives 16 to 31.
      return PRIRORA.LocalIO.Constants.IOCardNamePrefixes.SelectMany((string prefix, int card) =>
        Enumerable.Range(card * IOPerCard, IOPerCard)
          .Select(GetIOName)
          .Select(name => withPrefix ? prefix + name : name));
    }
  }
}
