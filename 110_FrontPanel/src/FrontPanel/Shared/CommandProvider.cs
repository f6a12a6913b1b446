/*
 * Binds a row of front-panel buttons to a routing selection and keeps one shared table of
 * route-name displays for each regularity listed in ShowAssistant that passes CheckComponent. The
 * static constructor builds that table once. ChangeGroup creates ButtonCount button controls
 * numbered from 1, hooks each one's DisplayChanged event and assigns it to a function id with the
 * same index. When a button's LED reports incrementValue, the subclass's SelectRoute receives the
 * 1-based index and that control is remembered. A later decrementValue from the same control
 * clears every route-name display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
  public abstract class CommandProvider
  {
    private const string ScrollRoutesName = "ScrollRoutes";

    private const AssignerRegularity ScrollRegularity = AssignerRegularity.Composite;

    protected const AssignerFunctionLocation RouteNameLocation = AssignerFunctionLocation.HorizontalGui;

    /// <summary>
    /// The control whose press produced the current route selection. Only its release clears the
    /// route names, so releasing any other button leaves them shown.
    /// </summary>
    private AssignableControl selectedControl;

    protected CommandProvider()
    {
    }

    protected abstract int? DefaultSelection { get; }

    protected abstract int ButtonCount { get; }

    public void ChangeGroup()
    {
      AssignControls();
    }

    protected abstract string FunctionName { get; }

    protected virtual Boolean AllowNoSelection { get; } = false;

    /// <summary>
    /// Holds one DirectorySet per regular returned by AllRegulars for each used regularity, each
    /// addressed as ScrollRoutes with index 0. It is static, so every derived provider shares the
    /// same displays.
    /// </summary>
    protected static readonly Dictionary<AssignerRegularity, DirectorySet[]> DirectorySets;

    static CommandProvider()
    {
      DirectorySets = UsedRegularities
                .ToDictionary(SelectRegularity, CreateDirectorySets);
    }

    private static IEnumerable<AssignerRegularity> UsedRegularities =>
      PRIRORA.UIConfig.RegistryManagerServerLayout.ShowAssistant.Where(IsRegularityUsed);

    /// <summary>
    /// Only indices 1 and 2, whatever ButtonCount is.
    /// </summary>
    public NetworkFunctionId[] QuoteAddin => Enumerable.Range(1, 2).Select(CreateFunctionId).ToArray();

    private EventAssignerControl CreateButtonControl(int index)
    {
      return new EventAssignerControl(FunctionName + "_ScrollHelperControl", AssignerRegularity.Composite, 0, index);
    }

    protected NetworkFunctionId CreateFunctionId(int index)
    {
      return new NetworkFunctionId(FunctionName, AssignerRegularity.Composite, 0, index,
        AssignerFunctionLocation.HorizontalPut);
    }

    /// <summary>
    /// Each call creates fresh controls and subscribes a fresh handler to each of them.
    /// DefaultSelection and AllowNoSelection are passed on to the FileLayout.
    /// </summary>
    private void AssignControls()
    {
      FileLayout fileLayout = new FileLayout(FunctionName, ButtonCount, AssignerRegularity.Composite, 0, DefaultSelection,
        LedColourType.defaultLed);
      fileLayout.AllowNoSelection = AllowNoSelection;

      foreach (EventAssignerControl assignable in Enumerable.Range(1, ButtonCount).Select(CreateButtonControl))
      {
        assignable.DisplayChanged += OnDisplayChanged;

        // The function id reuses the control's index, so button n drives function n at the
        // HorizontalPut location.
        var id = CreateFunctionId(assignable.Id.Index);
        PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(assignable, id, id.Location);
      }
    }

    private void OnDisplayChanged(Object sender, ValueEventArgs e)
    {
      AssignableControl control = sender as AssignableControl;
      LedValueEventArgs ledArgs = e as LedValueEventArgs;
      // Args that are not LED args are logged and ignored.
      if (ledArgs == null)
      {
        Console.WriteLine("Warning: unexpected event args");
        return;
      }

      switch (ledArgs.LedStatus)
      {
        case LedStatus.incrementValue:
          SelectRoute(control.Id.Index);
          selectedControl = control;
          break;
        case LedStatus.decrementValue:
          if (ReferenceEquals(selectedControl, control))
          {
            ClearRouteNames();
            selectedControl = null;
          }
          break;
      }
    }

    protected void ClearRouteNames()
    {
      foreach (DirectorySet directorySet in DirectorySets.SelectMany(GetDirectorySets))
      {
        directorySet.ResolveBookmark();
      }
    }

    private static Boolean IsRegularityUsed(AssignerRegularity regularity)
    {
      return PRIRORA.UIConfig.RegistryManagerServerLayout.CheckComponent(regularity);
    }

    protected abstract void SelectRoute(int index);

    private static IEnumerable<DirectorySet> GetDirectorySets(KeyValuePair<AssignerRegularity, DirectorySet[]> entry)
    {
      return entry.Value;
    }

    private static AssignerRegularity SelectRegularity(AssignerRegularity regularity)
    {
      return regularity;
    }

    private static DirectorySet[] CreateDirectorySets(AssignerRegularity regularity)
    {
      return PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars(regularity)
        .Select(regular => CreateRouteNameId(regular, regularity))
        .Select(CreateDirectorySet).ToArray();
    }

    private static FunctionId CreateRouteNameId(int regular, AssignerRegularity regularity)
    {
      return new FunctionId(ScrollRoutesName, regularity, regular, 0);
    }

    private static DirectorySet CreateDirectorySet(FunctionId functionId)
    {
      return new DirectorySet(functionId);
    }
  }
}
