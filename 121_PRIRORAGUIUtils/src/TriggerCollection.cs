using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace PRIRORA.GUIUtils
{
  /// <summary>
  /// Provides a specialised collection of triggers
  /// </summary>
  public class TriggerCollection : FreezableCollection<Trigger>, IAttachedObject
  {
    #region  Member Variables


    private DependencyObject _AssociatedObject;
    private List<Trigger> _AttachedItems = new List<Trigger>();


    #endregion
    #region  Methods

    /// <summary>
    /// Called when this object is changed.
    /// </summary>
    protected override void OnChanged()
    {
      base.OnChanged();
      // Triggers added after the collection is attached are attached to the same host; ones
      // already attached are skipped, so Attach does not throw for them.
      if (this.AssociatedObject != null)
      {
        // Triggers removed from the collection are detached from the host.
        foreach (Trigger item in _AttachedItems.Where(item => !this.Contains(item) && item.AssociatedObject != null).ToList())
        {
          item.Detach();
        }
        foreach (Trigger item in this.Where(item => item.AssociatedObject == null))
        {
          item.Attach(this.AssociatedObject);
        }
        _AttachedItems = this.ToList();
      }
    }


    /// <summary>
    /// Attaches to the specified object.
    /// </summary>
    /// <param name="dependencyObject">The dependency object.</param>
    public void Attach(DependencyObject dependencyObject)
    {
      if (dependencyObject == null)
      {
        throw new System.ArgumentNullException("dependencyObject");
      }
      if (AssociatedObject != null)
      {
        throw new System.InvalidOperationException("Can not attach new object without first detaching the old");
      }
      // The host is set before the loop, so a change raised while triggers attach sees a host that
      // is already attached.
      AssociatedObject = dependencyObject;
      foreach (Trigger item in this)
      {
        item.Attach(AssociatedObject);
      }
      _AttachedItems = this.ToList();
    }

    /// <summary>
    /// Detaches this instance from it's associated object.
    /// </summary>
    public void Detach()
    {
      // The host is cleared first, so OnChanged during detach does not attach triggers again.
      AssociatedObject = null;
      foreach (Trigger item in this)
      {
        item.Detach();
      }
      _AttachedItems = new List<Trigger>();
    }
    #endregion
    #region  Properties
    /// <summary>
    /// Gets the object to which this <see cref="TriggerCollection"/> is attached to.
    /// </summary>
    /// <returns>
    /// The associated <see cref="DependencyObject"/> 
    /// </returns>
    public DependencyObject AssociatedObject
    {
      get { return this._AssociatedObject; }
      private set { this._AssociatedObject = value; }
    }

    #endregion
  }  
}
