/*
 * Presents two snapshot filters as one. A store or recall is allowed only when both filters allow
 * it, a regularity and section counts as inquired of when either filter asks, and a section is
 * hidden only when both hide it. Every setter and Reset is passed to both filters, and change
 * notifications from either filter are raised again as this object's own events. The primary
 * filter comes from the constructor, and SetSecondaryFilter must run before any query or setter,
 * because these dereference the secondary filter. ForgetFilters drops both subscriptions, and
 * ShowCmd prints the combined result as a table on the console.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.CueAutomation
{
  public class FilterCombiner : ISnapshotFilter
  {
    /// <summary>
    /// Subscribes to the primary filter at once, so a null primaryFilter fails here. The diagnostic
    /// command is registered only when a command level is passed.
    /// </summary>
    public FilterCombiner(ISnapshotFilter primaryFilter, CmdLevel level = null)
    {
      m_primaryFilter = primaryFilter;
      primaryFilter.FilterChanged += PrimaryFilterChanged;
      primaryFilter.DisplayChanged += PrimaryDisplayChanged;
      m_secondaryFilter = null;

      if (level != null)
      {
        AddDiagnostics(level);
      }
    }

    /// <summary>
    /// Unsubscribes from both filters and clears both references. Afterwards every query or setter
    /// fails on the null primary reference, and a second call fails as well, because it
    /// dereferences the cleared primary.
    /// </summary>
    public void ForgetFilters()
    {
      m_primaryFilter.FilterChanged -= PrimaryFilterChanged;
      m_primaryFilter.DisplayChanged -= PrimaryDisplayChanged;
      m_primaryFilter = null;

      if (m_secondaryFilter != null)
      {
        m_secondaryFilter.FilterChanged -= SecondaryFilterChanged;
        m_secondaryFilter.DisplayChanged -= SecondaryDisplayChanged;
        m_secondaryFilter = null;
      }
    }

    void AddDiagnostics(CmdLevel level)
    {
      level.AddCmd(new Cmd("SHOWCOMbined", "Show combined snapshot filter here on the terminal!",
        ShowCmd));
    }

    /// <summary>
    /// An optional integer argument picks one regularity; with no argument, or with 0, every
    /// regularity gets one rolled-up row. A non-zero value must be a valid index into
    /// s_regularityNames, because the single-regularity rows index the array with it.
    /// </summary>
    internal void ShowCmd()
    {
      AssignerRegularity showRegularity = 0;
      if (!Singleton<PRIRORA.CmdInterp.Interp>.Instance.EndOfLine())
      {
        int ar;
        Singleton<PRIRORA.CmdInterp.Interp>.Instance.GetInt(out ar);
        showRegularity = (AssignerRegularity) ar;
      }

      // The longest regularity name sets the width of the row labels.
      var maxRegularityNamesLength = 0;
      maxRegularityNamesLength = Math.Max(maxRegularityNamesLength,
        s_regularityNames.Select(name => name.Length).Max());

      var maxAutoSectionNamesLength = 0;
      maxAutoSectionNamesLength = Math.Max(maxAutoSectionNamesLength,
        s_sectionNames.Select(name => name.Length).Max());
      // Pads the shared static array in place so every section name has the same length; later
      // calls find the same maximum, so padding again changes nothing. Left padding bottom-aligns
      // the names in the vertical header.
      for (var sectionIndex = 0; sectionIndex < s_sectionNames.Length; sectionIndex++)
        s_sectionNames[sectionIndex] = s_sectionNames[sectionIndex].PadLeft(maxAutoSectionNamesLength);

      Console.WriteLine("Rolled-up global filter - S=Store, R=Recall, B=Both, N=Neither, ?=Mixed");
      // The indent matches the width of the row labels: the label plus one space in rolled-up
      // rows, or the label plus a space, a three-wide regular number and a space (five characters)
      // in single-regularity rows.
      int showIndent = 1;
      if (showRegularity != 0)
        showIndent = 5;
      string showIndentStr = "";
      showIndentStr = showIndentStr.PadLeft(maxRegularityNamesLength + showIndent);
      // Prints the section names vertically, one character row per pass. With names "A" and "Bcd"
      // padded to "  A" and "Bcd", the rows printed after the indent are " B", " c" and "Ad".
      for (int j = 0; j < maxAutoSectionNamesLength; j++)
      {
        Console.Write("{0}", showIndentStr);
        for (int k = 0; k < s_sectionNames.Length; k++)
        {
          Console.Write("{0}", s_sectionNames[k][j]);
          if (k == s_sectionNames.Length - 1)
            Console.WriteLine("");
        }
      }

      if (showRegularity == 0)
      {
        // Each index is cast to the enum, which matches the GetNames order only while the enum
        // values run 0, 1, 2 and so on without gaps.
        for (var regNum = 0; regNum < s_regularityNames.Length; regNum++)
        {
          Console.Write("{0} ", s_regularityNames[regNum].PadLeft(maxRegularityNamesLength));
          for (var sectNum = 0; sectNum < s_sectionNames.Length; sectNum++)
          {
            var showMix = String.Empty;
            // Walks every regular in the regularity's range. When Max is int.MaxValue the upper
            // bound becomes 0, which keeps regular++ from overflowing and looping forever, so such
            // a range is only sampled from Min up to 0.
            for (int regular = 
                      AssignerRegularityHelper.Min((AssignerRegularity) regNum);
                    regular <= (AssignerRegularityHelper.Max((AssignerRegularity) regNum) < int.MaxValue
                                 ? AssignerRegularityHelper.Max((AssignerRegularity) regNum)
                                 : 0);
                    regular++)
            {
              // S means store only, R recall only, B both and N neither, for this single regular.
              string onlyState = Store(regular, (AssignerRegularity) regNum, (AutoSection) sectNum)
                ? (Recall(regular, (AssignerRegularity) regNum, (AutoSection) sectNum) ? "B" : "S")
                : (Recall(regular, (AssignerRegularity) regNum, (AutoSection) sectNum) ? "R" : "N");
              // The first regular seeds the cell, and any later regular with a different letter
              // turns it into "?" and ends the scan. If the range is empty, the cell stays an
              // empty string and writes nothing.
              if (String.IsNullOrEmpty(showMix))
              {
                showMix = onlyState;
                continue;
              }

              if (onlyState != showMix)
              {
                showMix = "?";
                break;
              }
            }

            Console.Write("{0}", showMix);
            if (sectNum == s_sectionNames.Length - 1)
              Console.WriteLine("");
          }
        }

        return;
      }


      // Single-regularity view: one row per regular in the range, with the same int.MaxValue cap
      // as the rolled-up view.
      for (var regular =
          AssignerRegularityHelper.Min(showRegularity);
        regular <= (AssignerRegularityHelper.Max(showRegularity) < int.MaxValue
          ? AssignerRegularityHelper.Max(showRegularity)
          : 0);
        regular++)
      {
        // The regular number is right-aligned in three characters, which matches the indent of 5
        // chosen for this view.
        Console.Write("{0} {1,3} ", s_regularityNames[(int) showRegularity].PadLeft(maxRegularityNamesLength), regular);
        for (var sectNum = 0; sectNum < s_sectionNames.Length; sectNum++)
        {
          Console.Write("{0}",
            Store(regular, showRegularity, (AutoSection) sectNum)
              ? (Recall(regular, showRegularity, (AutoSection) sectNum) ? "B" : "S")
              : (Recall(regular, showRegularity, (AutoSection) sectNum) ? "R" : "N"));
          if (sectNum == s_sectionNames.Length - 1)
            Console.WriteLine("");
        }
      }
    }

    /// <summary>
    /// Uses the non-short-circuit &amp; so both filters are always asked, even when the primary
    /// already refuses. The result is true only when both allow the store; Recall below works the
    /// same way.
    /// </summary>
    public bool Store(int regular, AssignerRegularity regularity, AutoSection autoSection)
    {
      return
        m_primaryFilter.Store(regular, regularity, autoSection) &
        m_secondaryFilter.Store(regular, regularity, autoSection);
    }

    public bool Recall(int regular, AssignerRegularity regularity, AutoSection autoSection)
    {
      return
        m_primaryFilter.Recall(regular, regularity, autoSection) &
        m_secondaryFilter.Recall(regular, regularity, autoSection);
    }

    /// <summary>
    /// The || stops at the primary when it already inquires, so the secondary is asked only when
    /// the primary does not.
    /// </summary>
    public bool InquiredOf(AssignerRegularity regularity, AutoSection autoSection)
    {
      return
        m_primaryFilter.InquiredOf(regularity, autoSection) ||
        m_secondaryFilter.InquiredOf(regularity, autoSection);
    }

    /// <summary>
    /// A section is hidden only when both filters hide it; the secondary is not asked when the
    /// primary shows the section.
    /// </summary>
    public bool SectionHidden(AutoSection autoSection)
    {
      return
        m_primaryFilter.SectionHidden(autoSection) &&
        m_secondaryFilter.SectionHidden(autoSection);
    }

    /// <summary>
    /// The same value goes to both filters, primary first; the other setters and Reset follow the
    /// same order.
    /// </summary>
    public void SetSectionStore(AutoSection autoSection, bool? store)
    {
      m_primaryFilter.SetSectionStore(autoSection, store);
      m_secondaryFilter.SetSectionStore(autoSection, store);
    }

    public void SetSectionRecall(AutoSection autoSection, bool? recall)
    {
      m_primaryFilter.SetSectionRecall(autoSection, recall);
      m_secondaryFilter.SetSectionRecall(autoSection, recall);
    }

    public void SetRegularitySectionStore(AssignerRegularity regularity, AutoSection autoSection, bool? store)
    {
      m_primaryFilter.SetRegularitySectionStore(regularity, autoSection, store);
      m_secondaryFilter.SetRegularitySectionStore(regularity, autoSection, store);
    }

    public void SetRegularitySectionRecall(AssignerRegularity regularity, AutoSection autoSection,
      bool? recall)
    {
      m_primaryFilter.SetRegularitySectionRecall(regularity, autoSection, recall);
      m_secondaryFilter.SetRegularitySectionRecall(regularity, autoSection, recall);
    }

    public void Reset()
    {
      m_primaryFilter.Reset();
      m_secondaryFilter.Reset();
    }

    /// <summary>
    /// The primary and secondary handlers raise the same combined events, so listeners cannot tell
    /// which filter changed. The ?. makes raising with no listeners do nothing.
    /// </summary>
    private void PrimaryFilterChanged()
    {
      FilterChanged?.Invoke();
    }

    private void SecondaryFilterChanged()
    {
      FilterChanged?.Invoke();
    }

    private void PrimaryDisplayChanged()
    {
      DisplayChanged?.Invoke();
    }

    private void SecondaryDisplayChanged()
    {
      DisplayChanged?.Invoke();
    }

    /// <summary>
    /// Removes the handlers from any previous secondary before subscribing to the new one, so each
    /// change is forwarded once. Passing the current secondary again unsubscribes and resubscribes
    /// it, which leaves one subscription.
    /// </summary>
    public void SetSecondaryFilter(ISnapshotFilter secondaryFilter)
    {
      PriroraAssert.Assert(secondaryFilter != null);

      // unsubscribe from existing filter if present
      if (m_secondaryFilter != null)
      {
        m_secondaryFilter.FilterChanged -= SecondaryFilterChanged;
        m_secondaryFilter.DisplayChanged -= SecondaryDisplayChanged;
      }

      // subscribe to secondary
      m_secondaryFilter = secondaryFilter;
      m_secondaryFilter.FilterChanged += SecondaryFilterChanged;
      m_secondaryFilter.DisplayChanged += SecondaryDisplayChanged;
    }

    public event Action FilterChanged;
    public event Action DisplayChanged;


    private ISnapshotFilter m_primaryFilter;
    private ISnapshotFilter m_secondaryFilter;

    /// <summary>
    /// Built once per type. The names come in the order of the underlying enum values, and ShowCmd
    /// relies on that order when it casts indices.
    /// </summary>
    private static readonly string[] s_regularityNames = Enum.GetNames(typeof(AssignerRegularity));
    private static readonly string[] s_sectionNames = Enum.GetNames(typeof(AutoSection));
  }
}
