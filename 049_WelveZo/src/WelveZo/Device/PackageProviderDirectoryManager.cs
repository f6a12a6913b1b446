namespace PRIRORA.WelveZo.Device
{
  using System;
  using PRIRORA.WelveZo.Implementation.Operations;

  internal sealed class PackageProviderDirectoryManager : EventArgs
  {
    /// <summary>
    ///     The collection of changes received in one update.
    /// </summary>
    private readonly Arguments arguments;

    /// <summary>
    /// Holds the batch as given, with no null check.
    /// </summary>
    public PackageProviderDirectoryManager(Arguments arguments)
    {
      this.arguments = arguments;
    }

    /// <summary>
    ///     Gets the collection of changes received in one update.
    /// </summary>
    public Arguments ReplaceDomain => arguments;
  }
}
