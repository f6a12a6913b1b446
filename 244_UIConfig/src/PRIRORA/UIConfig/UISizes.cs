/*
 * Holds fixed UI layout sizes and converts between 1-based strip numbers on a numbered screen and
 * strip numbers across the whole surface. Each screen shows UIBankSize strips. Two values are
 * computed once from option flags.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using Options;

namespace PRIRORA.UIConfig
{
  public class UISizes
  {
    public const int UIOverviewZoomBanksPerPage = 4;
    public const int UINumControlBanks = 53;

    public const int UIBankSize = 12;
    public const int UIOverviewNumPagesPerSet = 8;

    public const int UIOverviewStandardBanksPerPage = 20;
    public const int UIOverviewStandardBanksColumnsPerPage = 4;
    public const int UIOverviewZoomBanksColumnsPerPage = 2;

    /// <summary>
    /// A base of 10, plus one for each enabled flag, so 10 to 12.
    /// </summary>
    public static readonly int FunctionPanelGroupSize = (10 + (Options.Options.HasFunctionPanelGroupEncoderPressLabels ? 1 : 0) + (Options.Options.HasBackstopPfl ? 1 : 0));

    public const int MatrixInputGUIBankSize = 8;

    public const int NumBusInStripDisplay = 8;

    public const int NumMuteGroupsInStripDisplay = 10;

    public const int MaxMainScreens = 2;

    /// <summary>
    /// Counts channel-view control locations only when separate views are enabled, else 1.
    /// </summary>
    private static readonly int channelViewCount = Options.Options.HasSeparateChannelViews ? AssignerControlLocationHelper.GetChannelViewControlLocations().Count() : 1;

    public static int MaxChannelViews { get { return channelViewCount; } }

    public static int ScreenStripToSurfaceStrip(int screenStrip, int screenNumber)
    {
      // Screen 2, strip 3 gives 12*1+3 = 15.
      return UIBankSize*(screenNumber - 1) + screenStrip;
    }

    public static int SurfaceStripToScreenStrip(int surfaceStrip, out int screenNumber)
    {
      // Reverses the mapping: surface strip 15 gives strip 3 on screen 2. Subtracting 1 first
      // keeps strip 12 on screen 1.
      int result = (surfaceStrip - 1) % UIBankSize + 1;
      screenNumber = (surfaceStrip - 1) / UIBankSize + 1;
      return result;
    }
  }
}
