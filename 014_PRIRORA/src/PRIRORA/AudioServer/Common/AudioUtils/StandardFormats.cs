using NetTypes = PRIRORA.NetworkTypes;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
  /// <summary>
  /// PRIRORA fixed channel formats.
  /// </summary>
  public class StandardFormats : UtilsLib.EarlyStaticConstruction
  {
    /// <summary>
    /// Built once in the static constructor and never reassigned, so every caller shares the same
    /// instance.
    /// </summary>
    static readonly Format monoFormat;

    /// <summary>
    /// Standard Mono format.
    /// </summary>
    public static Format MonoFormat { get { return monoFormat; } }
    static readonly Format stereoFormat;

    /// <summary>
    /// Standard 2.0 format.
    /// </summary>
    public static Format StereoFormat { get { return stereoFormat; } }

    /// <summary>
    /// Builds every fixed format in order of speaker count. Judging by the component names, the
    /// last three numbers are positions: -1 left, 0 centre and 1 right; 0 front to 1 rear; 0 ear
    /// level and 1 top. Height formats exist only when the matching speaker options are on when
    /// this runs.
    /// </summary>
    static StandardFormats()
    {
      // One list is reused for every format. It must be cleared before each new set of components,
      // or a format would inherit the speakers of the one before it.
      List<FormatComponent> list = new List<FormatComponent>();
      const NetTypes.FormatComponentType Main = NetTypes.FormatComponentType.Xyz;
      const NetTypes.FormatComponentType LFE = NetTypes.FormatComponentType.Sub;

      // mono not defined in PRIRORA card set so use M and Mono
      list.Add(new FormatComponent("Mono", "M", "Mono", Main, 0, 0, 0));
      // Mono and Stereo are the only formats kept in fields. The results of the other MakeFormat
      // calls are not stored here.
      monoFormat = Format.MakeFormat("Mono", "Mono", "M", list);
            list.Clear();

      list.Add(new FormatComponent("Stereo Left", "L", "Left", Main,
        -1, 0, 0));
      list.Add(new FormatComponent("Stereo Right", "R", "Right", Main,
        1, 0, 0));
      stereoFormat = Format.MakeFormat("Stereo", "Stereo", "ST",
        list);
      list.Clear();

      list.Add(new FormatComponent("LCR Left", "L", "Left", Main, -1, 0,
        0));
      list.Add(new FormatComponent("LCR Centre", "C", "Centre", Main,
        0, 0,
        0));
      list.Add(new FormatComponent("LCR Right", "R", "Right", Main, 1
        , 0, 0));
      // The return value is dropped. LCR is reached only through whatever MakeFormat itself does
      // with it, not through a property of this class.
      Format.MakeFormat("LCR", "LCR", "LCR", list);
      list.Clear();

      list.Add(new FormatComponent("4.0 Left", "L", "Left", Main, -1,
        0, 0));
      list.Add(new FormatComponent("4.0 Right", "R", "Right", Main,
        1, 0,
        0));
      list.Add(new FormatComponent("4.0 LeftSurround", "Ls",
        "Left Surround", Main, -1, 1, 0));
      list.Add(new FormatComponent("4.0 RightSurround", "Rs",
        "Right Surround", Main, 1, 1, 0));
      Format.MakeFormat("4.0", "4.0", "4.0", list);
      // the 5.1 dtd style format
      list.Clear();

      list.Add(new FormatComponent("5.1 Left", "L", "Left", Main, -1,
        0, 0));
      list.Add(new FormatComponent("5.1 Right", "R", "Right", Main,
        1, 0,
        0));
      list.Add(new FormatComponent("5.1 Centre", "C", "Centre", Main,
        0, 0,
        0));
      // LFE is the only component built with the LFE type. Its position is 0, 0, 0, the same as
      // Centre, so the type is what tells the two apart.
      list.Add(new FormatComponent("5.1 LFE", "LF", "LFE", LFE, 0,
        0, 0));
      list.Add(new FormatComponent("5.1 LeftSurround", "Ls",
        "Left Surround", Main, -1, 1, 0));
      list.Add(new FormatComponent("5.1 RightSurround", "Rs",
        "Right Surround", Main, 1, 1, 0));
      Format.MakeFormat("5.1", "5.1", "5.1", list);

      // 7.1 needs side speakers. The side pair sits at depth 0.5, between the front (0) and rear
      // (1) pairs.
      if (Options.Options.SupportsSideSpeakers)
      {
        // 7.1 as pro toolsformat
        list.Clear();

        list.Add(new FormatComponent("7.1 Left", "L", "Left", Main, -1,
          0, 0));
        list.Add(new FormatComponent("7.1 Right", "R", "Right", Main,
          1, 0,
          0));
        list.Add(new FormatComponent("7.1 Centre", "C", "Centre", Main,
          0, 0, 0));
        list.Add(new FormatComponent("7.1 LFE", "LF", "LFE", LFE, 0,
          0, 0));
        // With side speakers the 5.1 surrounds become two pairs: Lss/Rss at depth 0.5 and Lrs/Rrs
        // at depth 1.
        list.Add(new FormatComponent("7.1 LeftSideSurround", "Lss",
          "Left Side Surround", Main, -1, 0.5, 0));
        list.Add(new FormatComponent("7.1 RightSideSurround", "Rss",
          "Right Side Surround", Main, 1, 0.5, 0));
        list.Add(new FormatComponent("7.1 LeftRearSurround", "Lrs",
          "Left Rear Surround", Main, -1, 1, 0));
        list.Add(new FormatComponent("7.1 RightRearSurround", "Rrs",
          "Right Rear Surround", Main, 1, 1, 0));
        Format.MakeFormat("7.1", "7.1", "7.1", list);
      }

      // All top-speaker formats are built under this check. The 7.1.x and 9.1.x formats also need
      // the side and wide checks nested below it.
      if (Options.Options.SupportsTopSpeakers)
      {
        // 5.1.2
        list.Clear();
        list.Add(new FormatComponent("5.1.2 Left", "L", "Left", Main, -1,
          0, 0));
        list.Add(new FormatComponent("5.1.2 Right", "R", "Right", Main,
          1, 0,
          0));
        list.Add(new FormatComponent("5.1.2 Centre", "C", "Centre", Main,
          0, 0,
          0));
        list.Add(new FormatComponent("5.1.2 LFE", "LF", "LFE", LFE, 0,
          0, 0));
        list.Add(new FormatComponent("5.1.2 LeftSurround", "Ls",
          "Left Surround", Main, -1, 1, 0));
        list.Add(new FormatComponent("5.1.2 RightSurround", "Rs",
          "Right Surround", Main, 1, 1, 0));
        // The 5.1.2 top pair sits at mid depth 0.5. The 5.1.4 formats instead use front (0) and
        // rear (1) top pairs.
        list.Add(new FormatComponent("5.1.2 LeftTopSurround", "Lts",
          "Left Top Surround", Main, -1, 0.5, 1));
        list.Add(new FormatComponent("5.1.2 RightTopSurround", "Rts",
          "Right Top Surround", Main, 1, 0.5, 1));     
        Format.MakeFormat("5.1.2", "5.1.2", "5.1.2", list);

        // 5.1.4
        list.Clear();

        list.Add(new FormatComponent("5.1.4 Left", "L", "Left", Main, -1,
          0, 0));
        list.Add(new FormatComponent("5.1.4 Right", "R", "Right", Main,
          1, 0,
          0));
        list.Add(new FormatComponent("5.1.4 Centre", "C", "Centre", Main,
          0, 0,
          0));
        list.Add(new FormatComponent("5.1.4 LFE", "LF", "LFE", LFE, 0,
          0, 0));
        list.Add(new FormatComponent("5.1.4 LeftSurround", "Ls",
          "Left Surround", Main, -1, 1, 0));
        list.Add(new FormatComponent("5.1.4 RightSurround", "Rs",
          "Right Surround", Main, 1, 1, 0));
        list.Add(new FormatComponent("5.1.4 LeftTopFront", "Ltf",
          "Left Top Front", Main, -1, 0, 1));
        list.Add(new FormatComponent("5.1.4 RightTopFront", "Rtf",
          "Right Top Front", Main, 1, 0, 1));
        list.Add(new FormatComponent("5.1.4 LeftTopRear", "Ltr",
          "Left Top Rear", Main, -1, 1, 1));
        list.Add(new FormatComponent("5.1.4 RightTopRear", "Rtr",
          "Right Top Rear", Main, 1, 1, 1));
        Format.MakeFormat("5.1.4", "5.1.4", "5.1.4", list);

        // 7.1.2 and 7.1.4 are built only when both top and side speakers are supported.
        if (Options.Options.SupportsSideSpeakers)
        {
          // 7.1.2
          list.Clear();
          list.Add(new FormatComponent("7.1.2 Left", "L", "Left", Main, -1,
            0, 0));
          list.Add(new FormatComponent("7.1.2 Right", "R", "Right", Main,
            1, 0,
            0));
          list.Add(new FormatComponent("7.1.2 Centre", "C", "Centre", Main,
            0, 0,
            0));
          list.Add(new FormatComponent("7.1.2 LFE", "LF", "LFE", LFE, 0,
            0, 0));
          list.Add(new FormatComponent(
            "7.1.2 LeftSideSurround", "Lss", "Left Side Surround", Main, -1,
            0.5, 0));
          list.Add(new FormatComponent(
            "7.1.2 RightSideSurround", "Rss", "Right Side Surround", Main, 1,
            0.5, 0));
          list.Add(new FormatComponent(
            "7.1.2 LeftRearSurround", "Lrs", "Left Rear Surround", Main, -1, 1,
            0));
          list.Add(new FormatComponent(
            "7.1.2 RightRearSurround", "Rrs", "Right Rear Surround", Main, 1, 1,
            0));
          list.Add(new FormatComponent("7.1.2 LeftTopSurround", "Lts",
            "Left Top Surround", Main, -1, 0.5, 1));
          list.Add(new FormatComponent("7.1.2 RightTopSurround", "Rts",
            "Right Top Surround", Main, 1, 0.5, 1));
          Format.MakeFormat("7.1.2", "7.1.2", "7.1.2", list);

          // 7.1.4
          list.Clear();
          list.Add(new FormatComponent("7.1.4 Left", "L", "Left", Main, -1,
            0, 0));
          list.Add(new FormatComponent("7.1.4 Right", "R", "Right", Main,
            1, 0,
            0));
          list.Add(new FormatComponent("7.1.4 Centre", "C", "Centre", Main,
            0, 0,
            0));
          list.Add(new FormatComponent("7.1.4 LFE", "LF", "LFE", LFE, 0,
            0, 0));
          list.Add(new FormatComponent(
            "7.1.4 LeftSideSurround", "Lss", "Left Side Surround", Main, -1,
            0.5, 0));
          list.Add(new FormatComponent(
            "7.1.4 RightSideSurround", "Rss", "Right Side Surround", Main, 1,
            0.5, 0));
          list.Add(new FormatComponent(
            "7.1.4 LeftRearSurround", "Lrs", "Left Rear Surround", Main, -1, 1,
            0));
          list.Add(new FormatComponent(
            "7.1.4 RightRearSurround", "Rrs", "Right Rear Surround", Main, 1, 1,
            0));
          list.Add(new FormatComponent("7.1.4 LeftTopFront", "Ltf",
            "Left Top Front", Main, -1, 0, 1));
          list.Add(new FormatComponent("7.1.4 RightTopFront", "Rtf",
            "Right Top Front", Main, 1, 0, 1));
          list.Add(new FormatComponent("7.1.4 LeftTopRear", "Ltr",
            "Left Top Rear", Main, -1, 1, 1));
          list.Add(new FormatComponent("7.1.4 RightTopRear", "Rtr",
            "Right Top Rear", Main, 1, 1, 1));
          Format.MakeFormat("7.1.4", "7.1.4", "7.1.4", list);

          // The 9.1.x formats need top, side and wide speakers all enabled.
          if (Options.Options.SupportsWideSpeakers)
          {
            // 9.1.2
            list.Clear();
            list.Add(new FormatComponent("9.1.2 Left", "L", "Left", Main, -1,
              0, 0));
            list.Add(new FormatComponent("9.1.2 Right", "R", "Right", Main,
              1, 0,
              0));
            list.Add(new FormatComponent("9.1.2 Centre", "C", "Centre", Main,
              0, 0,
              0));
            list.Add(new FormatComponent("9.1.2 LFE", "LF", "LFE", LFE, 0,
              0, 0));
            // Wide speakers sit at depth 0.16, between the front pair (0) and the side pair (0.5).
            list.Add(new FormatComponent(
              "9.1.2 LeftWide", "Lw", "Left Wide", Main, -1, 0.16,
              0));
            list.Add(new FormatComponent(
              "9.1.2 RightWide", "Rw", "Right Wide", Main, 1, 0.16,
              0));
            list.Add(new FormatComponent(
              "9.1.2 LeftSideSurround", "Lss", "Left Side Surround", Main, -1,
              0.5, 0));
            list.Add(new FormatComponent(
              "9.1.2 RightSideSurround", "Rss", "Right Side Surround", Main, 1,
              0.5, 0));
            list.Add(new FormatComponent(
              "9.1.2 LeftRearSurround", "Lrs", "Left Rear Surround", Main, -1, 1,
              0));
            list.Add(new FormatComponent(
              "9.1.2 RightRearSurround", "Rrs", "Right Rear Surround", Main, 1, 1,
              0));
            list.Add(new FormatComponent("9.1.2 LeftTopSurround", "Lts",
              "Left Top Surround", Main, -1, 0.5, 1));
            list.Add(new FormatComponent("9.1.2 RightTopSurround", "Rts",
              "Right Top Surround", Main, 1, 0.5, 1));
            Format.MakeFormat("9.1.2", "9.1.2", "9.1.2", list);

            // 9.1.4
            list.Clear();

            list.Add(new FormatComponent("9.1.4 Left", "L", "Left", Main,
              -1, 0, 0));
            list.Add(new FormatComponent("9.1.4 Right", "R", "Right", Main,
              1, 0, 0));
            list.Add(new FormatComponent("9.1.4 Centre", "C", "Centre",
              Main, 0, 0, 0));
            list.Add(new FormatComponent("9.1.4 LFE", "LF", "LFE", LFE, 0,
              0, 0));
            list.Add(new FormatComponent("9.1.4 LeftWide", "Lw",
              "Left Wide", Main, -1, 0.16, 0));
            list.Add(new FormatComponent("9.1.4 RightWide", "Rw",
              "Right Wide", Main, 1, 0.16, 0));
            list.Add(new FormatComponent("9.1.4 LeftSideSurround", "Lss",
              "Left Side Surround", Main, -1, 0.5, 0));
            list.Add(new FormatComponent("9.1.4 RightSideSurround", "Rss",
              "Right Side Surround", Main, 1, 0.5, 0));
            list.Add(new FormatComponent("9.1.4 LeftRearSurround", "Lrs",
              "Left Rear Surround", Main, -1, 1, 0));
            list.Add(new FormatComponent("9.1.4 RightRearSurround", "Rrs",
              "Right Rear Surround", Main, 1, 1, 0));
            list.Add(new FormatComponent("9.1.4 LeftTopFront", "Ltf",
              "Left Top Front", Main, -1, 0, 1));
            list.Add(new FormatComponent("9.1.4 RightTopFront", "Rtf",
              "Right Top Front", Main, 1, 0, 1));
            list.Add(new FormatComponent("9.1.4 LeftTopRear", "Ltr",
              "Left Top Rear", Main, -1, 1, 1));
            list.Add(new FormatComponent("9.1.4 RightTopRear", "Rtr",
              "Right Top Rear", Main, 1, 1, 1));
            Format.MakeFormat("9.1.4", "9.1.4", "9.1.4", list);

            // 9.1.6
            list.Clear();

            list.Add(new FormatComponent("9.1.6 Left", "L", "Left", Main,
              -1, 0, 0));
            list.Add(new FormatComponent("9.1.6 Right", "R", "Right", Main,
              1, 0, 0));
            list.Add(new FormatComponent("9.1.6 Centre", "C", "Centre",
              Main, 0, 0, 0));
            list.Add(new FormatComponent("9.1.6 LFE", "LF", "LFE", LFE, 0,
              0, 0));
            list.Add(new FormatComponent("9.1.6 LeftWide", "Lw",
              "Left Wide", Main, -1, 0.16, 0));
            list.Add(new FormatComponent("9.1.6 RightWide", "Rw",
              "Right Wide", Main, 1, 0.16, 0));
            list.Add(new FormatComponent("9.1.6 LeftSideSurround", "Lss",
              "Left Side Surround", Main, -1, 0.5, 0));
            list.Add(new FormatComponent("9.1.6 RightSideSurround", "Rss",
              "Right Side Surround", Main, 1, 0.5, 0));
            list.Add(new FormatComponent("9.1.6 LeftRearSurround", "Lrs",
              "Left Rear Surround", Main, -1, 1, 0));
            list.Add(new FormatComponent("9.1.6 RightRearSurround", "Rrs",
              "Right Rear Surround", Main, 1, 1, 0));
            list.Add(new FormatComponent("9.1.6 LeftTopFront", "Ltf",
              "Left Top Front", Main, -1, 0, 1));
            list.Add(new FormatComponent("9.1.6 RightTopFront", "Rtf",
              "Right Top Front", Main, 1, 0, 1));
            // 9.1.6 adds a middle top pair at depth 0.5 between the top front and top rear pairs,
            // giving six top speakers.
            list.Add(new FormatComponent("9.1.6 LeftTopMiddle", "Ltm",
              "Left Top Middle", Main, -1, 0.5, 1));
            list.Add(new FormatComponent("9.1.6 RightTopMiddle", "Rtm",
              "Right Top Middle", Main, 1, 0.5, 1));
            list.Add(new FormatComponent("9.1.6 LeftTopRear", "Ltr",
              "Left Top Rear", Main, -1, 1, 1));
            list.Add(new FormatComponent("9.1.6 RightTopRear", "Rtr",
              "Right Top Rear", Main, 1, 1, 1));
            Format.MakeFormat("9.1.6", "9.1.6", "9.1.6", list);
          }
        }

        // 4.0.4
        list.Clear();
        list.Add(new FormatComponent("4.0.4 Left", "L", "Left", Main,
          -1, 0, 0));
        list.Add(new FormatComponent("4.0.4 Right", "R", "Right", Main,
          1, 0, 0));
        list.Add(new FormatComponent("4.0.4 LeftSurround", "Ls",
          "Left Surround",
          Main, -1, 1, 0));
        list.Add(new FormatComponent("4.0.4 RightSurround", "Rs",
          "Right Surround",
          Main, 1, 1, 0));
        list.Add(new FormatComponent("4.0.4 LeftTopFront", "Ltf",
          "Left Top Front",
          Main, -1, 0, 1));
        list.Add(new FormatComponent("4.0.4 RightTopFront", "Rtf",
          "Right Top Front",
          Main, 1, 0, 1));
        list.Add(new FormatComponent("4.0.4 LeftTopRear", "Ltr",
          "Left Top Rear",
          Main, -1, 1, 1));
        list.Add(new FormatComponent("4.0.4 RightTopRear", "Rtr",
          "Right Top Rear",
          Main, 1, 1, 1));
        Format.MakeFormat("4.0.4", "4.0.4", "4.0.4", list);
      }
    }
  }

  /// <summary>
    /// A class that uses regulars and regularities to find slot addresses.
    /// </summary>
    public abstract class GainListAddresser
    {
      /// <summary>
      /// Maps a regularity and regular to a slot. The blocks are laid out one after another in this
      /// order, starting at FirstSlot. Example: FirstSlot 10, with Object having 4 regulars of 3
      /// slots each and Global having 1 regular of 1 slot. Object then covers 10–21, Global covers
      /// 22, and TotalNumSlots is 13.
      /// </summary>
      readonly IReadOnlyList<NetTypes.AssignerRegularity> orderedRegularities;

      readonly int numAddressSlots;
      readonly int firstAddressSlots;
      readonly Dictionary<NetTypes.AssignerRegularity, int> numRegulars;
      readonly Dictionary<NetTypes.AssignerRegularity, int> firstRegulars;
      readonly Dictionary<NetTypes.AssignerRegularity, int> numAddressSlotsPerRegular;
      readonly Dictionary<NetTypes.AssignerRegularity, int> firstAddressSlot;
      readonly String id;

      /// <summary>
      /// An example regularity ordering would be:
      /// Object, ObjectChannel, DominatingObject, DominatingObjectChannel, Global
      /// This would mean that the first slot for an object tx would correspond to the first slot
      /// assigned to objects, and there would be NumObjects*NumSlotsPerObject slots assigned between
      /// the first object slot and the first primary object slot.
      /// <remarks>Not all regularities are used to address slots -
      /// there will likely never be anything assigned by slot to/from the individual channel levels</remarks>
      /// </summary>
      /// <param name="orderedRegularities"> The ordering of regularities. </param>
      /// <param name="firstRegulars"> False begins at regular 0, otherwise begins at specified regular.
      /// Regulars are limited by object groups, which allow non-zero regulars to be the first.
      /// </param>
      /// <param name="numRegulars"
      /// > Dictionary of number of numRegulars available for each regularity. Entires for all regularities must be provided</param>
      /// <param name="numAddressSlotsPerRegular"> Dictionary of the number of slots assigned to each regular</param>
      /// <param name="diagName"> A name that describes addresser. Used for diags</param>
      /// <param name="firstSlot"> The first slot the regularity can be assigned to </param>
      protected GainListAddresser(
        IReadOnlyList<NetTypes.AssignerRegularity> orderedRegularities,
        IDictionary<NetTypes.AssignerRegularity, int> firstRegulars,
        IDictionary<NetTypes.AssignerRegularity, int> numRegulars,
        IDictionary<NetTypes.AssignerRegularity, int> numAddressSlotsPerRegular,
        String diagName, int firstSlot = 0)
      {
        // This must be set before the slot layout below, because that loop reads the FirstSlot
        // property.
        firstAddressSlots = firstSlot;
        id = diagName;

        // fill in the regularities in order, which dictates how memory is allocated
        this.orderedRegularities = orderedRegularities.ToArray();

        // build dictionary of numbers of regulars
        this.numRegulars = new Dictionary<NetTypes.AssignerRegularity, int>(numRegulars);

        // build dictionary of first regulars
        this.firstRegulars = firstRegulars != null
          ? new Dictionary<NetTypes.AssignerRegularity, int>(firstRegulars)
          : new Dictionary<NetTypes.AssignerRegularity, int>();

        // set any first regulars not explicitly set to the regularity's minimum
        foreach (NetTypes.AssignerRegularity regularity in orderedRegularities)
        {
          // An explicit first regular from the caller wins. Otherwise the regularity's minimum is
          // used.
          if (!this.firstRegulars.ContainsKey(regularity))
          {
            this.firstRegulars.Add(regularity,
              NetTypes.AssignerRegularityHelper.Min(regularity));
          }
        }

        // build dictionary of number of slots per regular
        this.numAddressSlotsPerRegular = numAddressSlotsPerRegular != null
          ? new Dictionary<NetTypes.AssignerRegularity, int>(numAddressSlotsPerRegular)
          : new Dictionary<NetTypes.AssignerRegularity, int>();
        foreach (NetTypes.AssignerRegularity regularity in orderedRegularities)
        {
          // A regularity with no slot count given takes one slot per regular.
          if (!this.numAddressSlotsPerRegular.ContainsKey(regularity))
          {
            this.numAddressSlotsPerRegular.Add(regularity,1);
          }
        }

        // build dictionary of first slot per regularity
        int cumulativeAddressSlot = FirstSlot;
        firstAddressSlot = new Dictionary<NetTypes.AssignerRegularity, int>();
        // Each regularity starts where the previous block ended. A block is numRegulars × slots
        // per regular in size, so a regularity with 0 regulars takes no slots and shares its start
        // with the next one.
        foreach (NetTypes.AssignerRegularity regularity in orderedRegularities)
        {
          firstAddressSlot.Add(regularity, cumulativeAddressSlot);
          cumulativeAddressSlot += this.numRegulars[regularity] * this.numAddressSlotsPerRegular[regularity];
        }

        // This is a count, not an end slot. The last slot controlled is FirstSlot + TotalNumSlots
        // - 1.
        numAddressSlots = cumulativeAddressSlot - FirstSlot;
      }

      /// <summary>
      /// The regularities in the same order as they were inputted.
      /// </summary>
      public IReadOnlyList<NetTypes.AssignerRegularity> OrderedRegularities
      {
        get { return orderedRegularities; }
      }

      /// <summary>
      /// The total number of gain/delay slots this addresser controls.
      /// </summary>
      public int TotalNumSlots
      {
        get { return numAddressSlots; }
      }

      /// <summary>
      /// The first slot this addresser controls.
      /// </summary>
      public int FirstSlot
      {
        get { return firstAddressSlots; }

      }

      /// <summary>
      /// Gets the gain/delay slot corresponding to the specified regularity, regular and offset.
      /// </summary>
      /// <param name="regularity"> The regularity. </param>
      /// <param name="regular"> The regular. </param>
      /// <param name="offset"> e.g. The channel number. </param>
      /// <returns> The matching slot or null if regularity was not found. </returns>
      public int? GetAddressSlot(NetTypes.AssignerRegularity regularity, int regular, int offset = 0)
      {
        int? slot = null;
        int regularityFirstSlot;
        // An unknown regularity is logged and gives null rather than throwing.
        if (!firstAddressSlot.TryGetValue(regularity, out regularityFirstSlot))
        {
          traceSource.TraceEvent(TraceEventType.Error,
            $"{id}: invalid regularity {regularity}.");
        }
        else
        { 
          int firstAddressableRegular = firstRegulars[regularity];
          int totalAddressableRegulars = numRegulars[regularity];
          // Regulars are addressed relative to the first regular. With first regular 2 and 4
          // regulars, the valid regulars are 2–5.
          int indexWithinRegularArray = regular - firstAddressableRegular;
          // guard sent against regular outside the range controlled by this addresser
          if (indexWithinRegularArray < 0 || indexWithinRegularArray >= totalAddressableRegulars)
          {
            traceSource.TraceEvent(TraceEventType.Error,
              $"{id}: invalid regular {regular} for {regularity}.");
          }
          else
          {
            int numSlotPerRegular = numAddressSlotsPerRegular[regularity];
            // Example: Object starts at 10 with 3 slots per regular. Regular index 2 with offset 1
            // gives 2×3+1 = 7, so the slot is 17.
            int indexWithinWholeGrid = indexWithinRegularArray * numSlotPerRegular + offset;
            // guard against invalid offset
            if (indexWithinWholeGrid >= numSlotPerRegular * totalAddressableRegulars)
            {
              traceSource.TraceEvent(TraceEventType.Error,
                $"{id}: invalid slot offset {indexWithinWholeGrid} for {regularity} from regular {regular}, offset {offset}");
            }
            else
            { 
              slot = regularityFirstSlot + indexWithinWholeGrid;
            }
          }
        }
        // Logged at Verbose on every call, including the failing ones, where the slot prints as
        // empty.
        traceSource.TraceEvent(TraceEventType.Verbose,
          "{0}: returning slot {1} from {2}, {3}, offset {4}", id, slot, regularity, regular, offset);
        return slot;
      }

      /// <summary>
      /// Gets the max number of regulars, first regular and number of of address slots per regular for the given regularity.
      /// If the regularity is not found all out parameters are 0.
      /// </summary>
      /// <param name="regularity"> The regularity. </param>
      /// <param name="numRegulars"> The number regulars found for this regularity. </param>
      /// <param name="firstRegular"> The first regular. </param>
      /// <param name="numAddressSlotsPerRegular"> The number of address slots per regular. </param>
      public void GetRegularityInfo(NetTypes.AssignerRegularity regularity,
        out int numRegulars, out int firstRegular, out int numAddressSlotsPerRegular)
      {
        // The non-short-circuit | makes all three lookups run, so every out parameter is always
        // assigned. On a missing key TryGetValue leaves that out parameter at 0. Changing this to
        // || would leave outs unassigned and fail to compile.
        if (!this.numRegulars.TryGetValue(regularity, out numRegulars) |
          !firstRegulars.TryGetValue(regularity, out firstRegular)|
          !this.numAddressSlotsPerRegular.TryGetValue(regularity, out numAddressSlotsPerRegular))
        {
          traceSource.TraceEvent(TraceEventType.Error, $"GetRegularityInfo failed to find entry for {regularity}");
        }
      }

      /// <summary>
      /// Retrieves the number of slots from the starting address for the regularity supplied
      /// to the end of the range controlled by this addresser.
      /// This may be useful in converting from global slot number to regularity number.
      /// </summary>
      public int NumSlotsAfterAndIncludingRegularity(NetTypes.AssignerRegularity regularity)
      {
        // This asks for the slot of the regularity's configured first regular, falling back to its
        // minimum regular.
        var regIndex = GetAddressSlot(regularity, firstRegulars.ContainsKey(regularity)
          ? firstRegulars[regularity]
          : NetTypes.AssignerRegularityHelper.Min(regularity));
        // Example: FirstSlot 10, a total of 13 slots, and Global starting at 22. The result is 13
        // - (22 - 10) = 1. A null slot gives 0.
        return regIndex == null ?
          0 :
          TotalNumSlots - (regIndex.Value - FirstSlot);          
      }

      /// <summary>
      /// Shared by every addresser instance. The id in each message tells the addressers apart.
      /// </summary>
      static readonly PRIRORA.Severity.SeverityTraceSource traceSource
        = new PRIRORA.Severity.SeverityTraceSource("GainListAddresser", SourceLevels.Information);
    }

}
