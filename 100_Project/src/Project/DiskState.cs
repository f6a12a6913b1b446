/*
 * Two-value enum marking a disk as present or removed.
 */
namespace PRIRORA.ProjectLib
{
  enum DiskState
  {
    Present,
    Removed
  }
}
