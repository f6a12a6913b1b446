/*
 * Builds the bus pages of the paned encoder-knob screen as nested function groups. SplitPartition
 * walks every group specifier derived from PaneTokenDriveRegularityArray and creates an aux page,
 * a stem page and a master page for each. A page that the path cannot route to holds only the
 * shared nameAvailable group. Otherwise it gets a sub-page that starts with nameAvailable under
 * "AllEncoders" and is followed by SortPackage calls, one per bus parameter. SortPackage turns
 * each parameter into 12 fixed four-slot sub-pages.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace SmallScreen
{
  // This class configures the Paned version of the encoder knob screen.
  internal partial class PaneTokenDriveConverter : GroupBuilder
  {
    /// <summary>
    /// Builds one bus function group: 12 bus sub-pages of four slots each, then blank groups up to
    /// NumberOfPaneTokenDriveParamDials. If NumberOfPaneTokenDriveParamDials is 12 or less, no blanks are added.
    /// </summary>
    private PRIRORA.AssignerGroups.FunctionGroup SortPackage(string nameToken, FunctionGroupSpecifier reasonCount, string syncObjectLength,
        string activeKeywords, PagingFunction activeNames, bool colorEnabled = true)
    {
      // The outer group's id comes from nameToken, while each sub-page id combines "CTPEFuncs."
      // plus syncObjectLength with the index i, so the 12 sub-pages get distinct ids.
      var fg = new PRIRORA.AssignerGroups.FunctionGroup(reasonCount.ToFunctionGroupId(nameToken));
      for (int i = 0; i < 12; ++i)
      {
        // Every sub-page shares the same paging function, so all 12 page together.
        var pfg = new BusPageFunctionGroup(reasonCount.ToFunctionGroupId("CTPEFuncs." + syncObjectLength, i), activeNames);
        fg.AddFunctionGroup(pfg);
        // Slot 1 holds RouteIn only when colorEnabled is true. Otherwise a NoFunctionId
        // placeholder fills it, so the later slots keep their positions. The callers pass their
        // routesToBus flag here.
        if (colorEnabled)
          pfg.AddFunction("RouteIn", null, null, -2, AssignerFunctionLocation.AudioServer);
        else
          pfg.AddFunction(NoFunctionId);
        // Slots 2 and 3 are always empty.
        pfg.AddFunction(NoFunctionId);
        pfg.AddFunction(NoFunctionId);

        // Slot 4 carries activeKeywords, and a null or empty value leaves it blank. For example,
        // the Pan call with is7StyleAssigner false passes null, so slot 4 is blank on all 12
        // sub-pages.
        if (string.IsNullOrEmpty(activeKeywords))
          pfg.AddFunction(NoFunctionId);
        else
          pfg.AddFunction(activeKeywords, null, null, -2, AssignerFunctionLocation.AudioServer);
      }
      // Pads the group with blanks after the 12 real sub-pages, so every bus page has the same
      // length. With NumberOfPaneTokenDriveParamDials at 15, indices 12 to 14 give three blanks.
      for (int i = 12; i < NumberOfPaneTokenDriveParamDials; ++i)
        fg.AddBlankFunctionGroup();
      return fg;
    }

    /// <summary>
    /// Builds the aux, stem and master page trees for each specifier in turn. Within one specifier
    /// that order holds, and nothing is returned.
    /// </summary>
    private void SplitPartition()
    {
      // SelectMany flattens the specifiers that QuoteActivity yields for each array entry into one
      // sequence, so one entry can produce several page triples.
      foreach (FunctionGroupSpecifier minBaselineMs in PaneTokenDriveRegularityArray.SelectMany(QuoteActivity))
      {
        AssignerRegularity geometry = minBaselineMs.Regularity;
        var group = new PRIRORA.AssignerGroups.FunctionGroup(minBaselineMs.ToFunctionGroupId("ControlTilePathEncodersFunctions.AuxPage"));
        // When the path does not route to auxes, the aux page gets the nameAvailable group
        // directly and no sub-page.
        if (!PathRegularityConfig.RoutesToAuxes(geometry, true))
          group.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable);
        else
        {
          var subaux = new PRIRORA.AssignerGroups.FunctionGroup(minBaselineMs.ToFunctionGroupId("ControlTilePathEncodersFunctions.AuxSubPage"));
          group.AddFunctionGroup(subaux);
          subaux.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable, "AllEncoders");
          // Both flags are evaluated against PerAux regularity. is7StyleAssigner decides whether
          // the pan-parameter groups fill slot 4, and routesToBus decides slot 1 for every aux
          // parameter.
          bool is7StyleAssigner = PathRegularityConfig.HasCrosspointPanControlToBusRegularity(geometry, AssignerRegularity.PerAux);
          bool routesToBus = PathRegularityConfig.RoutesToBusRegularity(geometry, AssignerRegularity.PerAux);
          // Gain always passes "RouteGain", so its slot 4 is filled whatever is7StyleAssigner is.
          SortPackage("ControlTilePathEncodersFunctions.Aux.Gain", minBaselineMs, "Aux.Gain", "RouteGain", DomainInfoDriveConverter.AuxPagingFunction, routesToBus);
          // The pan-family parameters below pass their pan function only for the is7StyleAssigner
          // case. Otherwise they get null, which leaves slot 4 blank.
          SortPackage("ControlTilePathEncodersFunctions.Aux.Pan", minBaselineMs, "Aux.Pan", is7StyleAssigner ? "PanLeftRight" : null, DomainInfoDriveConverter.AuxPagingFunction, routesToBus);
          SortPackage("ControlTilePathEncodersFunctions.Aux.Width", minBaselineMs, "Aux.Width", is7StyleAssigner ? "PanWidth" : null, DomainInfoDriveConverter.AuxPagingFunction, routesToBus);
          SortPackage("ControlTilePathEncodersFunctions.Aux.Divergence", minBaselineMs, "Aux.Divergence", is7StyleAssigner ? "PanDivergence" : null, DomainInfoDriveConverter.AuxPagingFunction, routesToBus);
          SortPackage("ControlTilePathEncodersFunctions.Aux.FrontRearPan", minBaselineMs, "Aux.FrontRearPan", is7StyleAssigner ? "PanFrontRear" : null, DomainInfoDriveConverter.AuxPagingFunction, routesToBus);
          SortPackage("ControlTilePathEncodersFunctions.Aux.Depth", minBaselineMs, "Aux.Depth", is7StyleAssigner ? "PanDepth" : null, DomainInfoDriveConverter.AuxPagingFunction, routesToBus);
          SortPackage("ControlTilePathEncodersFunctions.Aux.LFEGain", minBaselineMs, "Aux.LFEGain", is7StyleAssigner ? "PanLFEGain" : null, DomainInfoDriveConverter.AuxPagingFunction, routesToBus);
        }
        // The stem page follows the same pattern as the aux page, using PerStem regularity and the
        // stem paging function.
        var stem = new PRIRORA.AssignerGroups.FunctionGroup(minBaselineMs.ToFunctionGroupId("ControlTilePathEncodersFunctions.StemPage"));
        if (!PathRegularityConfig.RoutesToStems(geometry, true))
          stem.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable);
        else
        {
          var substem = new PRIRORA.AssignerGroups.FunctionGroup(minBaselineMs.ToFunctionGroupId("ControlTilePathEncodersFunctions.StemSubPage"));
          stem.AddFunctionGroup(substem);
          substem.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable, "AllEncoders");
          bool is7StyleAssigner = PathRegularityConfig.HasCrosspointPanControlToBusRegularity(geometry, AssignerRegularity.PerStem);
          bool routesToBus = PathRegularityConfig.RoutesToBusRegularity(geometry, AssignerRegularity.PerStem);
          SortPackage("ControlTilePathEncodersFunctions.Stem.Gain", minBaselineMs, "Stem.Gain", "RouteGain", DomainInfoDriveConverter.StemPagingFunction, routesToBus);
          SortPackage("ControlTilePathEncodersFunctions.Stem.Pan", minBaselineMs, "Stem.Pan", is7StyleAssigner ? "PanLeftRight" : null, DomainInfoDriveConverter.StemPagingFunction, routesToBus);
          SortPackage("ControlTilePathEncodersFunctions.Stem.Width", minBaselineMs, "Stem.Width", is7StyleAssigner ? "PanWidth" : null, DomainInfoDriveConverter.StemPagingFunction, routesToBus);
          SortPackage("ControlTilePathEncodersFunctions.Stem.Divergence", minBaselineMs, "Stem.Divergence", is7StyleAssigner ? "PanDivergence" : null, DomainInfoDriveConverter.StemPagingFunction, routesToBus);
          SortPackage("ControlTilePathEncodersFunctions.Stem.FrontRearPan", minBaselineMs, "Stem.FrontRearPan", is7StyleAssigner ? "PanFrontRear" : null, DomainInfoDriveConverter.StemPagingFunction, routesToBus);
          SortPackage("ControlTilePathEncodersFunctions.Stem.Depth", minBaselineMs, "Stem.Depth", is7StyleAssigner ? "PanDepth" : null, DomainInfoDriveConverter.StemPagingFunction, routesToBus);
          SortPackage("ControlTilePathEncodersFunctions.Stem.LFEGain", minBaselineMs, "Stem.LFEGain", is7StyleAssigner ? "PanLFEGain" : null, DomainInfoDriveConverter.StemPagingFunction, routesToBus);
        }
        var master = new PRIRORA.AssignerGroups.FunctionGroup(minBaselineMs.ToFunctionGroupId("ControlTilePathEncodersFunctions.MasterPage"));
        // Unlike the aux and stem checks, RoutesToMasters is called with false as its second
        // argument.
        if (!PathRegularityConfig.RoutesToMasters(geometry, false))
          master.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable);
        else
        {
          var submaster = new PRIRORA.AssignerGroups.FunctionGroup(minBaselineMs.ToFunctionGroupId("ControlTilePathEncodersFunctions.MasterSubPage"));
          master.AddFunctionGroup(submaster);
          // Masters get a single group with null keywords and colorEnabled true. Each of its 12
          // sub-pages therefore holds RouteIn followed by three blanks, and the group is added
          // straight to submaster.
          submaster.AddFunctionGroup(SortPackage("ControlTilePathEncodersFunctions.Master", minBaselineMs, "Master", null, DomainInfoDriveConverter.MasterPagingFunction, true));
        }
      }
    }
  }
}
