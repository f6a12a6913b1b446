/*
 * Decides which of two paths comes first. EnablePane combines three RegistryManagerServerLayout
 * tests on a pair of regularities. LoadPage takes the tree's DeployIcon path and the selected path
 * and assigns them to primary and secondary. It uses the first rule that matches: membership in
 * PrintStub, then in DisconnectAspect, then EnablePane in each order. Both outputs stay null if
 * the tree is null or no rule matches.
 */
using PRIRORA.UIConfig;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
  public static class DialogContextServerLayout
  {
    public static bool EnablePane(AssignerRegularity first,
      AssignerRegularity second)
    {
      // Because && binds tighter than ||, this is true when ClonePath(first, second) holds, or
      // when ListStub(second) and CloseSolution(first) both hold.
      return RegistryManagerServerLayout.ClonePath(first, second) ||
        RegistryManagerServerLayout.ListStub(second) &&
        RegistryManagerServerLayout.CloseSolution(first);
    }

    public static void LoadPage(TextFileTree tree,
      RegularAndRegularity selected,
      out RegularAndRegularity primary, out RegularAndRegularity secondary)
    {
      primary = null;
      secondary = null;

      if (tree == null)
      {
        return;
      }

      // Both paths are rebuilt as new RegularAndRegularity objects, so the ContainsValue checks
      // and the outputs use these copies rather than the selected argument itself.
      RegularAndRegularity treePath = new RegularAndRegularity(tree.DeployIcon.Regularity, tree.DeployIcon.Regular);
      RegularAndRegularity selectedPath = new RegularAndRegularity
      (selected.Regularity, selected.Regular);

      // Rule order matters: a selected path found in PrintStub becomes primary even when the
      // EnablePane checks below would order the pair differently.
      if (tree.PrintStub.ContainsValue(selectedPath))
      {
        primary = selectedPath;
        secondary = treePath;
        return;
      }

      if (tree.DisconnectAspect.ContainsValue(selectedPath))
      {
        primary = treePath;
        secondary = selectedPath;
        return;
      }

      if (EnablePane(selectedPath.Regularity, treePath.Regularity))
      {
        primary = selectedPath;
        secondary = treePath;
        return;
      }

      // Reached only when the first EnablePane order fails. If this also fails, both outputs
      // remain null.
      if (EnablePane(treePath.Regularity, selectedPath.Regularity))
      {
        primary = treePath;
        secondary = selectedPath;
      }
    }
  }
}
