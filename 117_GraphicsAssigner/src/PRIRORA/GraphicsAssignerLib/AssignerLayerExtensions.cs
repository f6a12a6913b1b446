using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.DisplayUtils;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.GraphicsAssignerLib
{
  /// <summary>
  /// Extension methods for IAssignerLayer
  /// </summary>
  public static class AssignerLayerExtensions
  {
    /// <summary>
    /// Gets the list of regulars for the bank that has the bank regular passed in.
    /// Returns null if the regular is invalid, otherwise returns the list of regulars.
    /// If there is an incomplete final bank countain less than 12, the list
    /// is padded with entries with a regularity of AssignerRegularity.NotSet and
    /// a regular of 0. This is intended to allow a 12-button graphic to be assigned
    /// to banks that don't contain 12 functions.
    /// </summary>
    public static List<RegularAndRegularity> BankContent(
      this IAssignerLayer layer, int bankRegular)
    {
      // Bank regulars map onto 12-entry blocks: the bank at index 2 covers entries 24 to 35, and
      // if the layer has 30 entries it yields entries 24 to 29 plus 6 none pads.
      if (bankRegular < AssignerRegularityHelper.Min(AssignerRegularity.PerBank))
      {
        return null;
      }
      int counter = AssignerRegularityHelper.ToIndex(
        AssignerRegularity.PerBank, bankRegular)*12;
      int end = counter + 12;
      int endOfRegulars = layer.GetNumberOfRegulars();
      // A bank that begins at or past the end of the layer has no content, so null is returned
      // rather than 12 pads.
      if (counter >= endOfRegulars)
      {
        return null;
      }
      List<RegularAndRegularity> toReturn = new List<RegularAndRegularity>();
      for (;counter < end && counter < endOfRegulars; counter++)
      {
        int regular;
        AssignerRegularity regularity;
        // Entries for which GetRegular fails are skipped, which can make the list short; the
        // padding below brings it back up to 12.
        if (layer.GetRegular(counter, out regular, out regularity))
        {
          toReturn.Add(new RegularAndRegularity(regularity, regular));
        }
      }

      // pad with none to 12 on a partial bank
      if (toReturn.Count%12 != 0)
      {
        // The loop starts at the current count, so with 6 entries it adds 6 pads and stops at 12.
        for (int counter2 = toReturn.Count%12; counter2 < 12; counter2++)
        {
          toReturn.Add(new RegularAndRegularity(AssignerRegularity.NotSet, 0));
        }
      }
      return toReturn;
    }

    // called by XML code to name banks without explicit names. Ought to
    // be OK to drop in brackets in future tho.
    public const string MiscBankName = "Misc";
    public const LedColourType MiscBankColour = LedColourType.White;

    // Gets the name for the range of entries passed in.
    public static string RangeName(this IAssignerLayer layer, int begin, int end)
    {
      int regular;
      AssignerRegularity regularity;

      List<int> regulars = new List<int>();
      List<AssignerRegularity> regularities = new List<AssignerRegularity>();

      // if there's content in the first entry and it's not "none" do as
      // usual
      if (
      layer.GetRegular(begin, out regular, out regularity) &&
        regularity != AssignerRegularity.NotSet)
      {
        // grab each entry's regular and type for the regular, if
        // there's content [as_opposed_to_none]
        for (int counter2 = begin; counter2 < end; counter2++)
        {
          int regular2;
          AssignerRegularity regularity2;
          // The return value is ignored here; a failed read uses whatever the out values hold.
          layer.GetRegular(counter2, out regular2, out regularity2);
          int num2 = PathNumMapViewer.TheViewer.GetDisplayNumber(
            regularity2, regular2);
          if (regularity2 != AssignerRegularity.NotSet)
          {
            regulars.Add(num2);
            regularities.Add(regularity2);
          }
        }

        // mixed bank types
        if (regularities.Distinct().Count() != 1)
        {
          return MiscBankName;
        }

        // Passes true, so RangeName uses the long labels, while LongRangeName below passes false
        // and uses the short ones.
        return BuildBankName(regulars, regularities, true);
      }
      return string.Empty;
    }

    // Gets the default that would be created for the bank that 
    // has the bank regular passed in.
    public static string DefaultBankName(this IAssignerLayer layer, int bankRegular)
    {
      int counter = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBank, bankRegular)*12;
      int end = counter + 12;
      return RangeName(layer, counter, end);
    }


    // Gets the name for the range of entries passed in.
    // This one uses the long-form naming of functions.
    public static string LongRangeName(this IAssignerLayer layer, int begin, int end)
    {
      List<int> regulars = new List<int>();
      List<AssignerRegularity> regularities = new List<AssignerRegularity>();

      // grab all the regs and regularities for the regular enumerated
      for (int counter2 = begin; counter2 < end; counter2++)
      {
        int regular2;
        AssignerRegularity regularity2;
        if (layer.GetRegular(counter2, out regular2, out regularity2))
        {
          // but only for non zero regularities...
          if (regularity2 != AssignerRegularity.NotSet)
          {
            regulars.Add(PathNumMapViewer.TheViewer.GetDisplayNumber(regularity2, regular2));
            regularities.Add(regularity2);
          }
        }
      }
      // if none return string.Empty
      if (regulars.Count == 0)
      {
        return string.Empty;
      }

      // build the name
      string toReturn = BuildBankName(regulars, regularities, false);

      // if its too long return misc
      return toReturn.Length > 60 ?
        MiscBankName : toReturn;
    }

    /// <summary>
    /// Returns true if for regularity nextButtonRegularity, the display numbers
    /// from rIndex to nextButtonRegular are consecutive. Returns false if
    /// going from one to the other skips a number that is in use.
    /// </summary>
    static bool CanOrderConsecutively(
      AssignerRegularity nextButtonRegularity, int rIndex,
      int nextButtonRegular)
    {
      // Display numbers that are adjacent, such as 4 then 5, are always consecutive. For 4 then 7,
      // the pair counts as consecutive only when 5 and 6 are not used by that regularity, so
      // unused gaps can be bridged by a range.
      if (rIndex + 1 == nextButtonRegular)
      {
        return true;
      }
      else
      {
        HashSet<int> usedValues =
          new HashSet<int>(
            PathNumMapViewer.TheViewer.GetDisplayNumbers(
              nextButtonRegularity).Distinct());
        for (int counter3 = rIndex + 1; counter3 < nextButtonRegular; counter3++)
        {
          if (usedValues.Contains(counter3))
          {
            // impossible!
            return false;
          }
        }
        return true;
      }
    }

    /// <summary>
    /// Builds names like "MC 1-4,6 | CH 2". regulars and regularities must be parallel lists of the
    /// same length, grouped by regularity, and the label comes from the first entry of each run.
    /// Empty lists give an empty string.
    /// </summary>
    public static string BuildBankName(
      List<int> regulars, List<AssignerRegularity> regularities,
      bool useLongRegularityNames)
    {
      int count = regulars.Count;
      StringBuilder sb = new StringBuilder();

      for (int index = 0; index < count; index++)
      {
        if (index == 0) // first one, so we just want e.g. "MC 1
        {
          sb.Append(
            useLongRegularityNames ?
              AssignerRegularityHelper.LongLabel(regularities[index]) + 
                " " + 
                regulars[index] :
              AssignerRegularityHelper.Label(regularities[index]) + 
                " " + 
                regulars[index]);
        }
        else if (regularities[index] != regularities[index - 1])
        {
          sb.Append(
            useLongRegularityNames ?
              " | " + 
                AssignerRegularityHelper.LongLabel(regularities[index]) + 
                " " + 
                regulars[index] :
              " | " + 
                AssignerRegularityHelper.Label(regularities[index]) + 
                " " + 
                regulars[index]);
        }
        // Each pass writes either a range end ("-n") or a single ",n", then may add one more ",n"
        // when that number does not start a range. For 1,2,3,7,8 this gives "1-3,7-8", and for
        // 1,5,6 it gives "1,5-6" (when 2 to 4 are in use).
        while (index < count - 1 && regularities[index + 1] == regularities[index])
        {
          if (CanOrderConsecutively(regularities[index], regulars[index], regulars[index + 1]))
          {
            index++;
            while (
              index < count - 1 && regularities[index + 1] == regularities[index] &&
              CanOrderConsecutively(regularities[index], regulars[index], regulars[index + 1]))
            {
              index++;
            }
            sb.Append("-" + regulars[index]);
          }
          else
          {
            index++;
            sb.Append("," + regulars[index]);
          }
          if (index < count - 1 && regularities[index + 1] == regularities[index] &&
            !CanOrderConsecutively(regularities[index], regulars[index], regulars[index + 1]))
          {
            index++;
            sb.Append("," + regulars[index]);
          }
        }
      }
      return sb.ToString();
    }

    // Gets the name of the bank that has the bank regular passed in.
    public static string LongBankName(this IAssignerLayer layer, int bankRegular)
    {
      int counter = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBank, bankRegular)*12;
      int end = counter + 12;
      return LongRangeName(layer, counter, end);
    }

    // Gets the default colour for the bank with the regular passed in.
    public static LedColourType DefaultBankColour(this IAssignerLayer layer, int bankRegular)
    {
      // note this implementation grabs the colour of the first non-none
      // entry in the bank.
      int regular;
      AssignerRegularity regularity;

      int counter = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBank, bankRegular)*12;
      // The colour comes only from the bank's first entry; a none or unreadable first entry gives
      // the misc colour even when later entries have content.
      if (
      layer.GetRegular(counter, out regular, out regularity) &&
        regularity != AssignerRegularity.NotSet)
      {
        // Master and channel functions are always blue, whatever the regularity colour table
        // holds.
        if (regularity == AssignerRegularity.NotSet ||
              regularity == AssignerRegularity.NotSet)
        {
          return LedColourType.Blue;
        }
        // else
        return ColourConstants.MasterRegularityDefaultColours.TryGetValueOrDefault(
          regularity, MiscBankColour);
      }
      // else it must have only contained AssignerRegularity.NotSet entries
      return MiscBankColour;
    }

    // Returns the number of banks in the layer
    public static int NoOfBanks(this IAssignerLayer layer)
    {
      // Rounds up, so a partial last bank counts as a whole one: 30 entries make 3 banks.
      int noOfBanks = layer.GetNumberOfRegulars()/12;
      if (layer.GetNumberOfRegulars()%12 != 0)
      {
        noOfBanks++;
      }
      return noOfBanks;
    }

    public static string DefaultLayerName(this IAssignerLayer layer)
    {
      // Names the whole layer as a single range, so any layer mixing regularities is named with
      // the generic bank name.
      return RangeName(layer, 0, layer.GetNumberOfRegulars());
    }
  }
}
