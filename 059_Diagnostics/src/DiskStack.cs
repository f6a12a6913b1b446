namespace PRIRORA.Diagnostics
{
  /// <summary>
  ///   Represents a method that determines when the arguments represent an outlier.
  /// </summary>
  /// <param name="profile">Just-in-time specified profile</param>
  internal delegate bool DiskStack(NetworkEventArgs profile);
}
