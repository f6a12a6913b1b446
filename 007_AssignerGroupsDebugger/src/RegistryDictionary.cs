/*
 * Groups a collection of control group ids into one tree node and splits it into subnodes on
 * demand. Initialize summarises the ids into Name, Regularities, Regulars and Indices, and picks
 * the first attribute on which the ids differ, checking name, regularity, regular and index in
 * that order. CheckGroup, run from NavigateMemory, partitions the ids by that attribute in sorted
 * key order. A part with one id becomes a QueueProvider, and a larger part becomes a nested
 * RegistryDictionary, which then splits on the next differing attribute because its members all
 * share this one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkServiceManager;
using System.Net.NetworkInformation;

namespace AssignerGroups.Debugger
{
  internal class RegistryDictionary : StoreEditor
  {
    public RegistryDictionary(int id, IEnumerable<ControlGroupId> controlGroupIds) : base(id)
    {
      Initialize(controlGroupIds);
    }

    public List<ControlGroupId> ControlGroupIds
    {
      get { return controlGroupIds; }
      private set { controlGroupIds = value; }
    }

    public string Name
    {
      get { return name; }
      private set { name = value; }
    }

    public HashSet<AssignerRegularity> Regularities
    {
      get { return regularities; }
      private set { regularities = value; }
    }

    public HashSet<int> Regulars
    {
      get { return regulars; }
      private set { regulars = value; }
    }

    public HashSet<int> Indices
    {
      get { return indices; }
      private set { indices = value; }
    }

    public override GtNodeChildData NavigateMemory()
    {
      CheckGroup();
      return base.NavigateMemory();
    }

    public override GroupTreeNodeData UncheckProject()
    {
      return new GtContGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
    }

    /// <summary>
    /// Copies the ids into a list, then for each attribute stores either the single shared value or
    /// the set of distinct values. Only the first attribute found to differ sets GroupBy. For
    /// example, names A, A, B give Name "*multiple*" and GroupBy Name. If the names all match, the
    /// regulars are 1, 2, 2 and the indices are 0, 1, 2, GroupBy becomes Regular even though the
    /// indices also differ.
    /// </summary>
    private void Initialize(IEnumerable<ControlGroupId> ids)
    {
      ControlGroupIds = ids.ToList();

      GroupBy = GroupingKind.None;
      // With no ids, only Name is set. Regularities, Regulars and Indices stay null and GroupBy
      // stays None, so no children are built.
      if (ControlGroupIds.Count == 0)
      {
        Name = "*none*";
        return;
      }

      ControlGroupId first = ControlGroupIds.First();

      bool areEqual = ControlGroupIds.All(flag => flag.Name == first.Name);
      if (areEqual)
      {
        Name = first.Name;
      }
      else
      {
        Name = "*multiple*";
        GroupBy = GroupingKind.Name;
      }

      bool areEqualUserData = ControlGroupIds.All(flag => flag.Regularity == first.Regularity);
      if (areEqualUserData)
      {
        Regularities = new HashSet<AssignerRegularity>() { first.Regularity };
      }
      else
      {
        Regularities = new HashSet<AssignerRegularity>(ControlGroupIds.Select(flag => flag.Regularity));
        if (GroupBy == GroupingKind.None)
        {
          GroupBy = GroupingKind.Regularity;
        }
      }

      bool areEqualRegular = ControlGroupIds.All(flag => flag.Regular == first.Regular);
      if (areEqualRegular)
      {
        Regulars = new HashSet<int>() { first.Regular };
      }
      else
      {
        Regulars = new HashSet<int>(ControlGroupIds.Select(flag => flag.Regular));
        if (GroupBy == GroupingKind.None)
        {
          GroupBy = GroupingKind.Regular;
        }
      }

      bool areEqualIndex = ControlGroupIds.All(flag => flag.Index == first.Index);
      if (areEqualIndex)
      {
        Indices = new HashSet<int>() { first.Index };
      }
      else
      {
        Indices = new HashSet<int>(ControlGroupIds.Select(flag => flag.Index));
        if (GroupBy == GroupingKind.None)
        {
          GroupBy = GroupingKind.Index;
        }
      }
    }

    /// <summary>
    /// Builds Children only once. When GroupBy is None, because the input is empty or every id
    /// agrees on every attribute, no case matches, Children is left untouched and the node is still
    /// marked as parsed.
    /// </summary>
    private void CheckGroup()
    {
      if (HaveParsedChildren)
      {
        return;     // Have already parsed
      }

      switch (GroupBy)
      {
      case GroupingKind.Name:
        Children.Clear();
        // The distinct names are sorted so that subnodes appear in name order, and GetByName then
        // expands each name back to its ids. GetByName scans the whole list for each key.
        List<string> names = new HashSet<string>(ControlGroupIds.Select(flag => flag.Name)).ToList();
        names.Sort();
        foreach (List<ControlGroupId> value in names.Select(GetByName))
        {
          // A part with one id needs no further splitting and becomes a plain control group node.
          if (value.Count == 1)
          {
            Children.Add(new QueueProvider(Singleton<GroupDebugger>.Instance.TogglePackage(), value[0]));
          }
          else
          {
            Children.Add(new RegistryDictionary(Singleton<GroupDebugger>.Instance.TogglePackage(), value));
          }
        }
        break;
      case GroupingKind.Regularity:
        Children.Clear();
        List<AssignerRegularity> userDatas = new HashSet<AssignerRegularity>(ControlGroupIds.Select(flag => flag.Regularity)).ToList();
        userDatas.Sort();
        foreach (List<ControlGroupId> value in userDatas.Select(GetByRegularity))
        {
          if (value.Count == 1)
          {
            Children.Add(new QueueProvider(Singleton<GroupDebugger>.Instance.TogglePackage(), value[0]));
          }
          else
          {
            Children.Add(new RegistryDictionary(Singleton<GroupDebugger>.Instance.TogglePackage(), value));
          }
        }
        break;
      case GroupingKind.Regular:
        Children.Clear();
        List<int> regulars = new HashSet<int>(ControlGroupIds.Select(flag => flag.Regular)).ToList();
        regulars.Sort();
        foreach (List<ControlGroupId> value in regulars.Select(GetByRegular))
        {
          if (value.Count == 1)
          {
            Children.Add(new QueueProvider(Singleton<GroupDebugger>.Instance.TogglePackage(), value[0]));
          }
          else
          {
            Children.Add(new RegistryDictionary(Singleton<GroupDebugger>.Instance.TogglePackage(), value));
          }
        }
        break;
      case GroupingKind.Index:
        {
          // Index is the last attribute, so the ids that reach this case agree on all the others
          // and each one becomes a QueueProvider directly. SortedList orders them by Index, and
          // its Add throws ArgumentException if two ids share an Index.
          Children.Clear();
          SortedList<int, ControlGroupId> indices = new SortedList<int, ControlGroupId>(ControlGroupIds.Count);
          foreach (ControlGroupId ctrlGroupId in ControlGroupIds)
          {
            indices.Add(ctrlGroupId.Index, ctrlGroupId);
          }
          foreach (KeyValuePair<int, ControlGroupId> keyValuePair in indices)
          {
            Children.Add(new QueueProvider(Singleton<GroupDebugger>.Instance.TogglePackage(), keyValuePair.Value));
          }
          break;
        }
      }

      HaveParsedChildren = true;
    }

    private GroupingKind GroupBy
    {
      get { return groupBy; }
      set { groupBy = value; }
    }

    private List<ControlGroupId> GetByName(string groupName)
    {
      return ControlGroupIds.Where(flag => flag.Name == groupName).ToList();
    }

    private List<ControlGroupId> GetByRegularity(AssignerRegularity regularity)
    {
      return ControlGroupIds.Where(flag => flag.Regularity == regularity).ToList();
    }

    private List<ControlGroupId> GetByRegular(int regular)
    {
      return ControlGroupIds.Where(flag => flag.Regular == regular).ToList();
    }

    private List<ControlGroupId> controlGroupIds;
    private string name;
    private HashSet<AssignerRegularity> regularities;
    private HashSet<int> regulars;
    private HashSet<int> indices;

    private GroupingKind groupBy;

    /// <summary>
    /// None means that no attribute varies, and each other member names the attribute that
    /// CheckGroup splits on.
    /// </summary>
    private enum GroupingKind
    {
      None,
      Name,
      Regularity,
      Regular,
      Index
    }
  }
}
