/*
 * Delegate type that decides whether one profile record passes a filter.
 */
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
  internal delegate bool ProfileFilter(IProfileInfo profile);
}
