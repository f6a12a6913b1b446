/*
 * Only Internal2 and Ts300SmallScreen count as small displays; every other screen does not.
 */
namespace PRIRORA.NetworkTypes
{
  public static class ScreenIDHelpers
        {
            public static bool IsSmallDisplay(this ScreenID screenId) =>
                screenId == ScreenID.Internal2 ||
                screenId == ScreenID.Ts300SmallScreen;
        }
}
