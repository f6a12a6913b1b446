/*
 * Turns a tree of group and terminal nodes into nested control and function groups. AddChildrenTo
 * walks a group node's children and hands each to AddTo, which picks an overload by runtime type.
 * A terminal adds its control id and function id to the current groups. A group node creates a new
 * control group and function group, attaches them to the parents, then recurses into its own
 * children. The control tree and the function tree are built in lockstep, one step of the walk at
 * a time.
 */
using JetBrains.Annotations;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace UIFramework.Assignment
{
  /// <summary>
  /// Provides methods for filling control and function groups from a node tree.
  /// </summary>
  internal static class NodeTreeExtensions
  {
    /// <summary>
    ///   Adds the controls and functions of the child nodes of the provided group node to the given control and function groups.
    /// </summary>
    [AssertionMethod]
    public static void AddChildrenTo(
      [NotNull] this GroupNode groupNode,
      [NotNull] ControlGroup controlGroup,
      [NotNull] FunctionGroup functionGroup )
    {
      PriroraAssert.Assert( groupNode != null, "groupNode != null" );
      PriroraAssert.Assert( controlGroup != null, "controlGroup != null" );
      PriroraAssert.Assert( functionGroup != null, "functionGroup != null" );

      // A group node with no added children yields an empty sequence, so it adds nothing here.
      foreach ( var childNode in groupNode.Children )
      {
        childNode.AddTo( controlGroup, functionGroup );
      }
    }

    [AssertionMethod]
    private static void AddTo(
      this Node node,
      [NotNull] ControlGroup controlGroup,
      [NotNull] FunctionGroup functionGroup )
    {
      PriroraAssert.Assert( node != null, "node != null" );
      PriroraAssert.Assert( controlGroup != null, "controlGroup != null" );
      PriroraAssert.Assert( functionGroup != null, "functionGroup != null" );

      // A node of any other subclass matches neither case and is skipped without error.
      switch ( node )
      {
        case TerminalNode terminalNode:
          AddTo( terminalNode, controlGroup, functionGroup );
          break;
        case GroupNode groupNode:
          AddTo( groupNode, controlGroup, functionGroup );
          break;
      }
    }

    [AssertionMethod]
    private static void AddTo(
      this TerminalNode terminalNode,
      [NotNull] ControlGroup controlGroup,
      [NotNull] FunctionGroup functionGroup )
    {
      PriroraAssert.Assert( terminalNode != null, "terminalNode != null" );
      PriroraAssert.Assert( controlGroup != null, "controlGroup != null" );
      PriroraAssert.Assert( functionGroup != null, "functionGroup != null" );

      controlGroup.AddControl( terminalNode.ControlId );
      // A terminal without a function id still adds GroupBuilder.NoFunctionId, so each added
      // control gets a matching function entry.
      functionGroup.AddFunction( terminalNode.FunctionId ?? GroupBuilder.NoFunctionId );
    }

    [AssertionMethod]
    private static void AddTo(
      this GroupNode groupNode,
      [NotNull] ControlGroup parentControlGroup,
      [NotNull] FunctionGroup parentFunctionGroup )
    {
      PriroraAssert.Assert( groupNode != null, "groupNode != null" );
      PriroraAssert.Assert( parentControlGroup != null, "parentControlGroup != null" );
      PriroraAssert.Assert( parentFunctionGroup != null, "parentFunctionGroup != null" );

      var controlGroup = new ControlGroup( groupNode.ControlGroupId );
      // The function group id can be null, since GroupNode accepts null for it, and it is passed
      // on unchanged.
      var functionGroup = new FunctionGroup( groupNode.FunctionGroupId );

      parentControlGroup.AddControlGroup( controlGroup );
      parentFunctionGroup.AddFunctionGroup(functionGroup);

      // For a group A holding terminal T and group B, this fills A with T and a nested B,
      // recursing once per tree level.
      groupNode.AddChildrenTo( controlGroup, functionGroup );
    }
  }
}
