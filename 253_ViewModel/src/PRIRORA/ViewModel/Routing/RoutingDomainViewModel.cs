/*
 * Wraps a chain of routing domains, collapsed into one array, as a single bindable node of a
 * routing tree whose children are built from the last array element's nested domains. Display
 * state is packed into one RoutingDomainFlags value, and each boolean property raises its own
 * change notification plus one for Flags. Online state flows downward: each node pushes its result
 * into its children's parent-online state, which repeats the step for their own children.
 * UpdateWrappedDomain refreshes the data in place, then rebuilds the children and reloads all
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DisplayUtils.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.Routing
{
  public class RoutingDomainViewModel : UIFramework.ViewModel, IEnumerable<RoutingDomainViewModel>
  {
    private readonly object flagSync = new object();
    /// <summary>
    /// Ordered as Collapse returns them; element 0 supplies the name, and the last element supplies
    /// the routing state and the children.
    /// </summary>
    private RoutingDomain[] routingDomains;
    private bool parentDomainIsOnline = true;
    private string name;
    private RoutingDomainFlags flags;
    private List<RoutingDomainViewModel> childDomains;

    public RoutingDomainViewModel(RoutingDomain routingDomain)
    {
      // Children must exist before InitializeState runs, because its online step pushes the result
      // into ChildDomains.
      routingDomains = routingDomain.Collapse().ToArray();
      RebuildChildDomains();
      InitializeState();
    }

    internal IEnumerable<RoutingDomain> WrappedDomains
    {
      get
      {
        // Returns a copy, so callers cannot replace entries in the wrapped array.
        return routingDomains.ToArray();
      }
    }

    internal RoutingDomain LeastNestedWrappedDomain
    {
      get
      {
        return routingDomains?.FirstOrDefault();
      }
    }

    internal RoutingDomain MostNestedWrappedDomain
    {
      get
      {
        return routingDomains?.LastOrDefault();
      }
    }

    public string Name
    {
      get
      {
        return name;
      }
      private set
      {
        if (name == value)
          return;
        name = value;
        NotifyPropertyChanged(nameof(Name));
      }
    }

    public RoutingDomainFlags Flags
    {
      get
      {
        return flags;
      }
    }

    public bool IsSource
    {
      get
      {
        return HasFlag(RoutingDomainFlags.IsSource);
      }
      private set
      {
        if (!SetFlag(RoutingDomainFlags.IsSource, value))
          return;
        NotifyPropertyChanged(nameof(IsSource));
      }
    }

    public bool IsDestination
    {
      get
      {
        return HasFlag(RoutingDomainFlags.IsDestination);
      }
      private set
      {
        if (!SetFlag(RoutingDomainFlags.IsDestination, value))
          return;
        NotifyPropertyChanged(nameof(IsDestination));
      }
    }

    public bool IsOnline
    {
      get
      {
        // A node shows online only when its parent is online and every wrapped domain reports
        // online.
        if (ParentDomainIsOnline)
          return routingDomains.All((domain => domain.IsOnline));
        return false;
      }
    }

    private bool ParentDomainIsOnline
    {
      get
      {
        return parentDomainIsOnline;
      }
      set
      {
        if (parentDomainIsOnline == value)
          return;
        // The value is read before and after the change, so the state is pushed only when the
        // result really flips. If a wrapped domain is offline, a parent change leaves the result
        // false and nothing is sent.
        bool isOnline = IsOnline;
        parentDomainIsOnline = value;
        if (isOnline == IsOnline)
          return;
        NotifyIsOnlineIfNeccessary();
      }
    }

    public bool SubjectIsRoutable
    {
      get
      {
        return HasFlag(RoutingDomainFlags.SubjectIsRoutable);
      }
      private set
      {
        if (!SetFlag(RoutingDomainFlags.SubjectIsRoutable, value))
          return;
        NotifyPropertyChanged(nameof(SubjectIsRoutable));
      }
    }

    public bool SubjectIsRouted
    {
      get
      {
        return HasFlag(RoutingDomainFlags.SubjectIsRouted);
      }
      private set
      {
        if (!SetFlag(RoutingDomainFlags.SubjectIsRouted, value))
          return;
        NotifyPropertyChanged(nameof(SubjectIsRouted));
      }
    }

    public bool AnyIsRouted
    {
      get
      {
        return HasFlag(RoutingDomainFlags.AnyIsRouted);
      }
      private set
      {
        if (!SetFlag(RoutingDomainFlags.AnyIsRouted, value))
          return;
        NotifyPropertyChanged(nameof(AnyIsRouted));
      }
    }

    public bool SubjectIsRoutedToAnyChildren
    {
      get
      {
        return HasFlag(RoutingDomainFlags.SubjectIsRoutedToAnyChildren);
      }
      internal set
      {
        if (!SetFlag(RoutingDomainFlags.SubjectIsRoutedToAnyChildren, value))
          return;
        NotifyPropertyChanged(nameof(SubjectIsRoutedToAnyChildren));
      }
    }

    public bool AllChildrenAreRouted
    {
      get
      {
        return HasFlag(RoutingDomainFlags.AllChildrenAreRouted);
      }
      internal set
      {
        if (!SetFlag(RoutingDomainFlags.AllChildrenAreRouted, value))
          return;
        NotifyPropertyChanged(nameof(AllChildrenAreRouted));
      }
    }

    public bool IsSelected
    {
      get
      {
        return HasFlag(RoutingDomainFlags.IsSelected);
      }
      set
      {
        if (!SetFlag(RoutingDomainFlags.IsSelected, value))
          return;
        NotifyPropertyChanged(nameof(IsSelected));
      }
    }

    internal List<RoutingDomainViewModel> ChildDomains
    {
      get
      {
        return childDomains;
      }
      private set
      {
        childDomains = value;
      }
    }

    internal bool WrapsDomain(RoutingDomain routingDomain)
    {
      // Domains match by AddressString, not by reference, so an incoming copy of a wrapped domain
      // still counts as wrapped.
      return routingDomains.Any(domain => domain.AddressString.Equals(routingDomain.AddressString));
    }

    internal RoutingDomain FindWrappedDomain(RoutingDomain routingDomain)
    {
      RoutingDomain[] domains = routingDomains;
      if (domains == null)
        return null;
      string addressString = routingDomain.AddressString;
      return domains.FirstOrDefault(domain => domain.AddressString.Equals(addressString));
    }

    internal void UpdateWrappedDomain(RoutingDomain routingDomain)
    {
      RoutingDomain wrappedDomain = FindWrappedDomain(routingDomain);
      // An update whose address matches no wrapped domain is rejected and leaves the state as it
      // was.
      if (wrappedDomain == null)
        throw new ArgumentException("Unknown domain", nameof(routingDomain));
      wrappedDomain.UpdateFrom(routingDomain);

      // The merge can change how the chain collapses. The array is replaced only when the count of
      // collapsed domains differs; otherwise the existing objects, already updated, stay.
      RoutingDomain[] collapsedDomains = LeastNestedWrappedDomain.Collapse().ToArray();
      if (collapsedDomains.Length != routingDomains.Length)
        routingDomains = collapsedDomains;

      // ChildDomains is replaced by a newly built list, and every flag is set again from the
      // updated data.
      RebuildChildDomains();
      InitializeState();
    }

    private void RebuildChildDomains()
    {
      List<RoutingDomain> nested = MostNestedWrappedDomain.Nested;
      ChildDomains = nested != null ? nested.BuildViewModels().ToList() : null;
    }

    private bool HasFlag(RoutingDomainFlags flag)
    {
      return flags.HasFlag(flag);
    }

    /// <summary>
    /// Returns true only when the bit really changed, so the property setters notify only on a
    /// change. Notification runs after the lock is released.
    /// </summary>
    private bool SetFlag(RoutingDomainFlags flag, bool value)
    {
      bool changed;
      lock (flagSync)
      {
        if (value)
        {
          changed = !HasFlag(flag);
          if (changed)
            flags |= flag;
        }
        else
        {
          changed = HasFlag(flag);
          if (changed)
            flags ^= flag;
        }
      }
      if (changed)
        NotifyPropertyChanged(nameof(Flags));
      return changed;
    }

    private void InitializeState()
    {
      RoutingDomain leastNested = LeastNestedWrappedDomain;
      Name = leastNested.DisplayName;
      RoutingDomain mostNested = MostNestedWrappedDomain;
      // IoStyle.Talent is the value that marks a source.
      IsSource = mostNested.IoStyle == IoStyle.Talent;
      IsDestination = mostNested.IoStyle == IoStyle.Destination;
      SubjectIsRoutable = mostNested.SubjectIsRoutable;
      SubjectIsRouted = mostNested.SubjectIsRouted;
      AnyIsRouted = mostNested.AnyIsRouted;
      NotifyIsOnlineIfNeccessary();
      // Reset on every load; this node never sets it to true, and other code sets it through the
      // internal setter.
      SubjectIsRoutedToAnyChildren = false;
    }

    private void NotifyIsOnlineIfNeccessary()
    {
      bool isOnline = IsOnline;
      SetFlag(RoutingDomainFlags.IsOnline, isOnline);
      // Raised on every call, even when the value did not change.
      NotifyPropertyChanged("IsOnline");
      List<RoutingDomainViewModel> children = ChildDomains;
      if (children == null)
        return;
      foreach (RoutingDomainViewModel childDomain in children)
        childDomain.ParentDomainIsOnline = isOnline;
    }

    public IEnumerator<RoutingDomainViewModel> GetEnumerator()
    {
      List<RoutingDomainViewModel> children = ChildDomains;
      if (children == null)
        return Enumerable.Empty<RoutingDomainViewModel>().GetEnumerator();
      return children.GetEnumerator();
    }

    public override string ToString()
    {
      return LeastNestedWrappedDomain.ToString();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
