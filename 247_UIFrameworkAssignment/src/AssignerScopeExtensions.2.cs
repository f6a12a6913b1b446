using JetBrains.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assignment
{
  /// <summary>
  /// Provides extension methods for creating control and function ids within an assigner scope.
  /// </summary>
  internal static class AssignerScopeExtensions
  {
    /// <summary>
    /// Creates a ControlId for the given name using the scope's name prefix, regularity, regular attribute and index.
    /// </summary>
    /// <param name="scope">The assigner scope</param>
    /// <param name="name">Unique ControlId name</param>
    /// <returns>Returns the created ControlId</returns>
    public static ControlId CreateControlId(
      [NotNull] this AssignerScope scope,
      string name )
    {
      // The control name is the scope prefix followed by the given name, so names only need to be
      // unique within one scope; the other three scope values are copied unchanged.
      return new ControlId(
        scope.NamePrefix + name,
        scope.Regularity,
        scope.Regular,
        scope.Index );
    }

    /// <summary>
    /// Creates a ControlGroupId for the given name using the scope's name prefix, regularity, regular attribute and index.
    /// </summary>
    /// <param name="scope">The assigner scope</param>
    /// <param name="name">Unique ControlGroupId name</param>
    /// <returns>Returns the created ControlGroupId</returns>
    public static ControlGroupId CreateControlGroupId(
      [NotNull] this AssignerScope scope,
      string name = "" )
    {
      // With the default empty name the group id name is just the scope prefix, which gives one
      // unnamed group per scope.
      return new ControlGroupId(
        scope.NamePrefix + name,
        scope.Regularity,
        scope.Regular,
        scope.Index );
    }

    /// <summary>
    /// Creates a NetworkFunctionId for the given name using the scope's regularity, regular attribute and index and the given location.
    /// </summary>
    /// <param name="scope">The assigner scope</param>
    /// <param name="name">FunctionId name</param>
    /// <param name="location">AssignerFunctionLocation of the function</param>
    /// <returns>Returns the created NetworkFunctionId</returns>
    public static NetworkFunctionId CreateFunctionId(
      [NotNull] this AssignerScope scope,
      string name,
      AssignerFunctionLocation location = AssignerFunctionLocation.AudioServer )
    {
      // Unlike the other factories, the name is used as given without the scope prefix, so two
      // scopes sharing regularity, regular and index produce the same function id for the same
      // name.
      return new NetworkFunctionId(
        name,
        scope.Regularity,
        scope.Regular,
        scope.Index,
        location );
    }

    /// <summary>
    /// Creates a FunctionGroupId for the given name using the scope's name prefix, regularity, regular attribute and index.
    /// </summary>
    /// <param name="scope">The assigner scope</param>
    /// <param name="name">Unique FunctionGroupId name</param>
    /// <returns>Returns the created FunctionGroupId</returns>
    public static FunctionGroupId CreateFunctionGroupId(
      [NotNull] this AssignerScope scope,
      string name = "" )
    {
      // As with control groups, an empty name yields the bare scope prefix as the group name.
      return new FunctionGroupId(
        scope.NamePrefix + name,
        scope.Regularity,
        scope.Regular,
        scope.Index );
    }
  }
}
