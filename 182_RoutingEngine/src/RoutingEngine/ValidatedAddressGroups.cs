/*
 * Base for the validated source and destination sets: keeps the validator's groups as arrays and a
 * flattened list of their component entries.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine {
  internal abstract class ValidatedAddressGroups {
    [NotNull]
    [ItemNotNull]
    private ValidatedAddress[][] addresses;
    [NotNull]
    [ItemNotNull]
    private ValidatedAddress[] flattenedAddresses;

    protected ValidatedAddressGroups([NotNull] [ItemNotNull] IEnumerable<ValidatedAddress[]> groups) {
      // Materialising the groups runs the lazy validation iterator here, so an under-qualified
      // address makes this constructor throw ArgumentException.
      Addresses = groups.ToArray();
      // Entries whose resolved address is not a component are left out of the flat list but stay
      // in Addresses.
      FlattenedAddresses = Addresses.SelectMany(group => group).Where(result => result.Address.IsComponent).ToArray();
    }

    [NotNull]
    [ItemNotNull]
    public ValidatedAddress[][] Addresses {
      get { return addresses; }
      private set { addresses = value; }
    }

    [NotNull]
    [ItemNotNull]
    public ValidatedAddress[] FlattenedAddresses {
      get { return flattenedAddresses; }
      private set { flattenedAddresses = value; }
    }
  }
}
