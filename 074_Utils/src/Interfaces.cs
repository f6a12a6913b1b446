#define CONTRACTS_FULL
namespace PRIRORA.UtilsLib {
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics.Contracts;

  #region General interfaces
  /// <summary>Used to execute any storage cleaning for an object.</summary>
  /// <remarks>
  /// The Reset method is responsible for reinitializing any class instance fields to
  /// their default instantiation values. The Free method is responsible for finally releasing
  /// any storage acquired from the OS.
  /// </remarks>
  public interface ActionList {
    /// <summary>
    /// Reset returns instance fields to their initial values, and the object stays usable
    /// afterwards.
    /// </summary>
    void Reset();

    /// <summary>
    /// Free releases storage obtained from the operating system, and so is meant as the final
    /// cleanup step.
    /// </summary>
    void Free();
  }

  /// <summary>Options used when activating an object.</summary>
  public enum ActivatorOptions {
    None = 0,

    /// <summary>
    /// These values share names and numbers with the matching members of DeviceTable, but the two
    /// enums are separate types.
    /// </summary>
    previousCategory = 1,

    nameCollection = 2,
  }

  /// <summary>Represents a component that can be enabled and given outlines.</summary>
  public interface ComponentToken {
    bool EnableDisk();

    void AddOutline();
  }

  /// <summary>
  /// Represents an object that can be deep cloned.
  /// </summary>
  public interface ServerProvider {
    /// <summary>
    /// Generates a deep clone of the current object.
    /// </summary>
    /// <returns>Deep cloned version of the current object</returns>
    object DeepClone();
  }
  #endregion
}
