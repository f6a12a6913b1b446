/*
 * Builds the bay's helper functions: bus paging and page functions for each selectable bus, the
 * twelve bay label adaptors, lock and zero helpers, and two console-wide radio groups for dynamics
 * and fast-setup selection. BuildBusPagingFunctions and BuildBusPagesFunctions both walk
 * s_allSelectableBusRegularities and index s_numBusControls by each bus, so that table needs an
 * entry for every selectable bus. Paging functions are stored in m_pagingFunctions and page
 * functions in m_busPagesFunctions, both keyed by bus regularity.
 */
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;
using FeatureNode = PRIRORA.NetworkTypes.AssignerRegularity;
using ToggleSwitchFunction = PRIRORA.AssignerLib.ToggleSwitchFunction;

namespace PRIRORA.FrontPanel.AssignerConfig
{
  /// <summary>
  /// Defines the assigner groups for the Bar and Bay FP featurenodes
  /// </summary>
  internal partial class BayGroups : GroupBuilder
  {
    /// <summary>
    /// Buses in s_routeableBusRegularitiesWithoutDedicatedPage are filtered out before
    /// classification. Each remaining bus is tested in a fixed order: Aux, then Stem, Master and
    /// VCA. The first match sets the tab name and the select function the paging function registers
    /// with.
    /// </summary>
    void BuildBusPagingFunctions()
    {
      // iterate over all bus groups besides FullMix and DryMix, which already have dedicated pages
      foreach (AssignerRegularity r in s_allSelectableBusRegularities.Where((curReg) => !s_routeableBusRegularitiesWithoutDedicatedPage.Contains(curReg)))
      {
        string busName;
        BusSelectFunction busSelectFunction;
        if (PathRegularityConfig.IsAux(r))
        {
          busName = "Aux";
          busSelectFunction = GroupSharedFunctions.AuxBusSelectFunction;
        }
        else if (PathRegularityConfig.IsStem(r))
        {
          busName = "Stem";
          busSelectFunction = GroupSharedFunctions.StemBusSelectFunction;
        }
        else if (PathRegularityConfig.IsMaster(r))
        {
          busName = "Master";
          busSelectFunction = GroupSharedFunctions.MasterBusSelectFunction;
        }
        else if (PathRegularityConfig.IsVca(r))
        {
          busName = "VCA";
          busSelectFunction = GroupSharedFunctions.VcaBusSelectFunction;
        }
        else
        {
          // A bus matching none of the four kinds gets no paging function and no entry in
          // m_pagingFunctions.
          continue;
        }

        // The masks and dry mix busses don't have their own tabs; if provided, replace then with FullMix and DryMix which do
        AssignerRegularity? replacementReg = r.ToOrFromDry();
        // This is true when ToOrFromDry gives no replacement, or when the replacement is not one
        // of the excluded buses. It is false only when the replacement is itself in that set.
        bool registerWithBusSelectFunction = !replacementReg.HasValue || !s_routeableBusRegularitiesWithoutDedicatedPage.Contains(replacementReg.Value);

        // The function id and its range id both come from the bus regularity, e.g. "BayPaging." +
        // r and "BayPaging." + r + ".Range".
        PagingFunction pagingFunction = new PagingFunction(
          "BayPaging." + r, FeatureNode.PerBay, 0, 0,
          busName, r, "BayPaging." + r + ".Range",
          PRIRORA.NetworkTypes.LedColourType.White, s_numBusControls[r], registerWithBusSelectFunction);

        busSelectFunction.RegisterPagingFunction(pagingFunction);
        m_pagingFunctions[r] = pagingFunction;
      }
    }

    void BuildBusPagesFunctions()
    {
      foreach (AssignerRegularity r in s_allSelectableBusRegularities)
      {
        // Unlike the paging loop, this covers every selectable bus, including the ones excluded
        // there.
        m_busPagesFunctions[r] = new BusPagesFunction(
          "BayBusPages." + r, FeatureNode.PerBay, 0, 0,
          r, s_numBusControls[r], PRIRORA.NetworkTypes.LedColourType.White);
      }
    }

    void BuildControlHelperFunctions()
    {
      // Keys run from 1 to 12 inclusive, and each adaptor is created for the strip with that
      // index.
      for (int i = 1; i <= 12; i++)
      {
        s_bayLabelDetailFunctionPanelLabelAdaptors.Add(i, new FunctionPanelLabelAdaptor("BayLabelDetail.", FeatureNode.PerStrip, i));
      }
    }

    void BuildMiscHelperFunctions()
    {
      // Only the toggle function's id is kept; the function object itself is not stored here.
      m_bayBusLockFunctionId = new ToggleSwitchFunction("BayBusLock", FeatureNode.PerBay, 0, 0, new[] { "Lock", "Bus Lock" }).Id;
      m_zeroFunctionId = new FunctionId("Zero", FeatureNode.PerBay, 0, 0);

      // Used to convert from the bay-local rack slot ID to a regularity for processing the generic GUI's message response
      new EffectsRackSlotIdToRegularityRegularHelper("BayInsertedRackSlotHelper", FeatureNode.PerChan, 1, 0);
    }

    void BuildPathSelectionFunctions()
    {
      // Only layerable path regularities with dynamics contribute. Each contributes all of its
      // function group specifiers, flattened into one array.
      FunctionGroupSpecifier[] dynamicsFunctionSpecifiers = PathRegularityConfig.AllLayerablePathRegularities.Where(
       (curRegularity) => PathRegularityConfig.HasDynamics(curRegularity)).SelectMany(
       (curRegularity) => GetFunctionGroupSpecifiers(curRegularity)).ToArray();

      // Each FunctionDetails entry gives a function name, a short and a long label, and the target
      // function group name, e.g. "DynamicsEQFunctions.Comp" for the compressor filters.
      new RadioGroupSelectionFunctions(
        FeatureNode.PerConsole, 0, 0,
        "DynamicsSetupFunctions",
        "DynamicsEQFunctions",
        dynamicsFunctionSpecifiers,
        new[]
        {
          new RadioGroupSelectionFunctions.FunctionDetails("SelectDynCompFilterFunctions", new[] { "CFlt", "Comp Filters" }, "DynamicsEQFunctions.Comp"),
          new RadioGroupSelectionFunctions.FunctionDetails("SelectDynGateFilterFunctions", new[] { "GFlt", "Gate Filters" }, "DynamicsEQFunctions.Gate")
        });

      // The fast-setup selection spans every layerable regularity that is not a slave regularity,
      // with or without dynamics.
      FunctionGroupSpecifier[] fastSetupNonSlaveFunctionSpecifiers = PathRegularityConfig.AllLayerablePathRegularities.Where(
        curRegularity => !curRegularity.IsSlaveRegularity()).SelectMany(
        (curRegularity) => GetFunctionGroupSpecifiers(curRegularity)).ToArray();

      new RadioGroupSelectionFunctions(
        FeatureNode.PerConsole, 0, 0,
        "PathLinkFastSetupFunctions",
        "PathLinkFastSetupBusFunctions",
        fastSetupNonSlaveFunctionSpecifiers,
        new[]
        {
          new RadioGroupSelectionFunctions.FunctionDetails("SelectFastSetupFullBusFunctions", new[] { "Fsbf", "Fast Full Bus" }, "PathLinkFastSetupBusFunctions.Full"),
          new RadioGroupSelectionFunctions.FunctionDetails("SelectFastSetupDryBusFunctions", new[] { "Fsbd", "Fast Dry Bus" }, "PathLinkFastSetupBusFunctions.Dry")
        });
    }
  }
}
