/*
 * Mutable holder for one address and its validation result, filled by the validators through
 * object initialisers; ToString renders the address followed by the result in square brackets.
 */
using PRIRORA.SolraLor;
using JetBrains.Annotations;
using System.Text;

namespace PRIRORA.RoutingEngine {
  /// <summary>
  /// A <see cref="Address"/> paired with a <see cref="Result"/>.
  /// </summary>
  internal class ValidatedAddress {
    [NotNull]
    private Address address;
    [NotNull]
    private Result result;

    public ValidatedAddress() {
    }

    public Address Address {
      get { return address; }
      set { address = value; }
    }

    public Result Result {
      get { return result; }
      set { result = value; }
    }

    public override string ToString() {
      return new StringBuilder().Append(Address).Append(" [").Append(Result).Append("]").ToString();
    }
  }
}
