namespace AudioServer
{
  using System;

  using PRIRORA.ConsoleIO;
  using PRIRORA.SolraLor;
  using PRIRORA.NetworkTypes;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.PatchRouting;
  using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
  using PRIRORA.UtilsLib;

  /// <summary>
  ///   A static class for performing name resolution on networking serial
  ///   resources.
  /// </summary>
  internal static class DriveResolver
  {
    #region DriveResolver Static Fields

    /// <summary>
    /// Sentinel returned when a drive has no display number; callers compare against it to skip
    /// long-name decoration.
    /// </summary>
    public const string parentUri = "Not in use";

    #endregion

    #region Private Methods

    /// <summary>
    /// Returns the display number, followed by the user long name when one is set and editing is
    /// enabled. For example, display number 12 with long name "Kick" gives "12 Kick". longName
    /// stays the bare number when no long name applies, and becomes the raw long name, which may be
    /// blank, once editing is enabled.
    /// </summary>
    private static string ReplaceBuilder(
      AssignerRegularity regularity,
      int driveId,
      PartitionInfo authAssistant,
      out string longName,
      out int displayNum)
    {
      var name = LoadMenu(regularity, driveId, out displayNum);
      longName = name;

      // An unmapped drive is never given a long name, so "Not in use" is never decorated.
      if (name == parentUri)
      {
        return name;
      }

      if (authAssistant == null)
      {
        return name;
      }

      var nameStatus = authAssistant.JoinAssistant;

      if (nameStatus == null)
      {
        return name;
      }

      // With editing disabled, any stored long name is ignored.
      if (nameStatus.LongNameEditStatus == NameEditStatus.NoNameEdit)
      {
        return name;
      }

      var lname = nameStatus.LongName;
      longName = lname;

      // A blank long name still replaces longName, but the domain name stays the bare number.
      if (!string.IsNullOrWhiteSpace(lname))
      {
        return string.Format("{0} {1}", name, lname);
      }

      return name;
    }

    /// <summary>
    ///   Update the backplane name based on the provided the name of
    ///   the address given.
    /// </summary>
    /// <param name="parentDevice">The device to use for name resolution.</param>
    public static void PublishSelection(PartitionInfo parentDevice)
    {
      PriroraAssert.Assert(parentDevice != null, "nameProcessingBlock != null");
      var regularity = parentDevice.OpenStub;
      // Only regularities that map to a sub host have a network domain, so other devices are
      // ignored.
      if (!regularity.MapsToSubHostId())
      {
        return;
      }

      // Get the devices domain.
      var driveId = parentDevice.JoinNode;
      var domain = ConnectDatabase(ViewServer(regularity), driveId);

      if (domain != null)
      {
        // Update the name and final ch no.
        string longName;
        int finChNo;
        // The domain name and the patch name registry are updated together from the same
        // resolution.
        domain.Name = ReplaceBuilder(regularity, driveId, parentDevice, out longName, out finChNo);
        GenerateAssembly(finChNo, regularity, longName);
      }
    }

    /// <summary>
    ///   Update the domain names based on the name definitions of the
    ///   given device group.
    /// </summary>
    /// <param name="regularity">The regularity whose domain names are updated.</param>
    /// <exception cref="PriroraAssertionFailedException">
    ///   <paramref name="regularity" /> is unsupported or unrecognized.
    /// </exception>
    public static void UncheckStream(AssignerRegularity regularity)
    {
      // Asserts rather than returning, unlike PublishSelection, so callers must pre-filter the
      // regularity.
      PriroraAssert.Assert(regularity.MapsToSubHostId(), "regularity.MapsToSubHostId()");

      // Get the device group that it corresponds to.
      var viewerControl = PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);
      if (viewerControl == null)
      {
        return;
      }

      var chNos = viewerControl.DisplayNumbers;
      if (chNos == null)
      {
        return;
      }

      var address = ViewServer(regularity);

      // Starts at the regularity's minimum index, so lower display-number entries are never
      // renamed.
      for (var driveIndex = regularity.Min(); driveIndex < chNos.Count; ++driveIndex)
      {
        // Get the device domain.
        var domain = ConnectDatabase(address, driveIndex);

        // A missing domain skips the drive; the index may still be listed in DisplayNumbers.
        if (domain != null)
        {
          // Get the device and update the name and final ch no.
          var dev = DisconnectPage(regularity, driveIndex);

          string longName;
          int finChNo;
          domain.Name = ReplaceBuilder(regularity, driveIndex, dev, out longName, out finChNo);
          GenerateAssembly(finChNo, regularity, longName);
        }
      }
    }

    /// <summary>
    ///   Create a name for the given regularity and mapping number provided.
    /// </summary>
    /// <param name="regularity">The extended device type indicator.</param>
    public static string LoadMenu(AssignerRegularity regularity, int driveId, out int displayNum)
    {
      // The drive id is returned as the display number when no mapping exists.
      displayNum = driveId;

      // Get the map viewer for the driveGroup.
      var viewerControl = PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);

      // Check if we have one.
      if (viewerControl == null)
      {
        // Without a map viewer the raw drive id is used as the name, rather than the unused
        // sentinel.
        return driveId.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }

      var chNos = viewerControl.DisplayNumbers;

      // Get the displayNumber for the selected drive.
      if (driveId < chNos.Count)
      {
        // A stored -1 marks an unmapped drive; the -1 is still returned through displayNum.
        displayNum = chNos[driveId];

        if (displayNum != -1)
        {
          return displayNum.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
      }

      return parentUri;
    }

    /// <summary>
    ///   Generates an assembly.
    /// </summary>
    /// <param name="finalNum">The final display number.</param>
    /// <param name="regularity">The zero based regularity.</param>
    /// <param name="longName">The displayed long name if supplied.</param>
    private static void GenerateAssembly(
      int finalNum,
      AssignerRegularity regularity,
      string longName)
    {
      // Only patchable regularities are cached, and only when a name was produced; the sentinel
      // text can be cached with a display number of -1.
      if (longName != null &&
          PatchChannelNameRegistry.Instance.IsValidPatchRegularity(regularity))
      {
        // Update the displayNum cache if required.
        PatchChannelNameRegistry.Instance.AddOrUpdateDisplayNameForChannel(
            finalNum,
            regularity,
            longName);
      }
    }

    /// <summary>
    ///   Get a device with a user specified path final ch no for the driveGroup and
    ///   zero based drive number.
    /// </summary>
    /// <param name="regularity">The extended device type indicator.</param>
    /// <param name="driveId">The zero based index.</param>
    /// <returns>The corresponding device, or null.</returns>
    private static PartitionInfo DisconnectPage(AssignerRegularity regularity, int driveId)
    {
      // Returns null when no path exists for this drive, which leaves the name undecorated.
      var path = Singleton<StreamEditor>.Instance.CloseDrive(
          regularity,
          driveId);
      if (path == null)
      {
        return null;
      }

      return DisconnectPage(path);
    }

    /// <summary>
    /// Gets the device.
    /// </summary>
    /// <param name="path">
    /// The path.
    /// </param>
    /// <returns>
    /// The <see cref="PartitionInfo"/>.
    /// </returns>
    public static PartitionInfo DisconnectPage(ToolboxEditor path)
    {
      PriroraAssert.Assert(path != null, "path != null");
      return path.RebuildSelection(ToolboxEditor.ProcessingBlockType.NameBlock) as
             PartitionInfo;
    }

    /// <summary>
    ///   Get our local web domain address for the specified subhost.
    /// </summary>
    /// <param name="regularity">The subHostId to get the address for.</param>
    /// <returns>The address for the specified subhost on our node.</returns>
    private static Address ViewServer(AssignerRegularity regularity)
    {
      PriroraAssert.Assert(regularity.MapsToSubHostId(), "regularity.MapsToSubHostId()");
      // The sub host id is narrowed to ushort, so the regularity's id must fit in 16 bits.
      return
        new Address(
          NetManager.Instance.LocalId,
          (ushort)regularity.ToSubHostId());
    }

    /// <summary>
    ///   Get a cluster domain for the given product housing and zero based product number.
    /// </summary>
    /// <param name="address">The zero based housing address.</param>
    /// <param name="driveId">The zero based product number.</param>
    /// <returns>
    ///   The requested product reference, or null if it is not available.
    /// </returns>
    private static PRIRORA.SolraLor.Domains.Domain ConnectDatabase(
      Address address,
      int driveId)
    {
      // The drive id is narrowed to ushort; values above 65535 would wrap to another card.
      var nestedAddress = address.CreateNested(
        (ushort)driveId,
        IoStyle.IoCard);

      return
        NetManager.Instance.Domains.GetDomain(nestedAddress);
    }

    #endregion
  }
}
