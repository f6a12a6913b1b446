namespace PRIRORA.IODevice
{
  /// <summary>
  /// Base class that never builds any add-ins.
  /// </summary>
  internal abstract class FormSiteServerLayout : ClientResolverServerLayout
  {
    /// <summary>
    /// Ctor.
    /// </summary>
    protected FormSiteServerLayout()
    {
    }


    /// <summary>
    /// Always returns an empty array.
    /// </summary>
    /// <param name="profile">N/A.</param>
    /// <returns>Empty array.</returns>
    public sealed override MenuContextServerLayout[] BuildAddin(PRIRORA.SolraLor.IoFamilyProfile profile)
    {
      // A new empty array is returned on each call, never null.
      return new MenuContextServerLayout[0];
    }
  }
}
