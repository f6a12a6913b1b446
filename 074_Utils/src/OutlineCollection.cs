#define CONTRACTS_FULL
namespace PRIRORA.UtilsLib {
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics.Contracts;
  using System.Linq;

  #region General interfaces
  /// <summary>Defines a standard XML deserialization method.</summary>
  public interface OutlineCollection {
    #region Methods
    /// <summary>Generates an object from its XML representation.</summary>
    /// <param name="serializer">An object of an unknown class type.</param>
    void OnXmlDeserialization(object serializer);
    #endregion
  }
  #endregion
}
