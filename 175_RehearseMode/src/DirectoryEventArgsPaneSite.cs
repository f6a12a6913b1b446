/*
 * Keeps one list of EmulatorFactoryPaneSite instances shared by every object of this class, since
 * the list and all events are static. CloseConfig and DisableNode add or remove an instance under
 * the list lock and then raise their own event followed by containerInstance. Changes reported
 * through an instance's nameHandle also end in containerInstance.
 */
namespace RehearseMode
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  internal class DirectoryEventArgsPaneSite
  {
    /// <summary>
    /// Every access locks on the list itself, and both properties return array copies rather than a
    /// live view.
    /// </summary>
    private static readonly System.Collections.Generic.List<EmulatorFactoryPaneSite> instances = new System.Collections.Generic.List<EmulatorFactoryPaneSite>();

    /// <summary>
    /// Gets all instances.
    /// </summary>
    public static EmulatorFactoryPaneSite[] DisconnectServer
    {
      get
      {
        lock (instances)
        {
          return instances.ToArray();
        }
      }
    }

    /// <summary>
    /// Gets the instances.
    /// </summary>
    public static EmulatorFactoryPaneSite[] AttachContext
    {
      get
      {
        // Keeps only instances whose DisableNode is non-zero and sorts them ascending by it;
        // OrderBy is stable, so ties keep insertion order. Example: values 3, 0, 1 give the
        // instances holding 1 and then 3.
        lock (instances)
          return instances.Where(IsActive).OrderBy(GetOrder).ToArray();
      }
    }

    public void CloseConfig(EmulatorFactoryPaneSite instance)
    {
      lock (instances)
      {
        instances.Add(instance);
        // Subscribing under the same lock as the add keeps list membership and the nameHandle
        // subscription in step with DisableNode, which undoes both together.
        instance.nameHandle += this.OnInstanceStateChanged;
      }

      // Events are raised after the lock is released.
      this.OnProcessRegistered(instance);
      this.Exit();
    }

    public void DisableNode(EmulatorFactoryPaneSite instance)
    {
      lock (instances)
      {
        instance.nameHandle -= this.OnInstanceStateChanged;
        // If the instance is not in the list, Remove changes nothing, but both events are still
        // raised.
        instances.Remove(instance);
      }

      this.OnProcessUnregistered(instance);
      this.Exit();
    }

    private void OnInstanceStateChanged(object sender, PRIRORA.NetworkTypes.IntValueEventArgs e)
    {
      var instance = (EmulatorFactoryPaneSite)sender;
      // Zero is the value IsActive uses to leave an instance out of AttachContext, while it stays
      // in DisconnectServer.
      if (instance.DisableNode == 0)
      {
        this.OnProcessRemoved(instance);
      }

      this.Exit();
    }

    /// <summary>
    /// The process registered.
    /// </summary>
    public static event EventHandler<ActionEditorPaneSite> sessionPosition;

    private void OnProcessRegistered(EmulatorFactoryPaneSite instance)
    {
      var handler = sessionPosition;

      if (handler != null)
      {
        handler(this, new ActionEditorPaneSite(instance));
      }
    }

    /// <summary>
    /// The process unregistered.
    /// </summary>
    public static event EventHandler<ActionEditorPaneSite> idInstance;

    private void OnProcessUnregistered(EmulatorFactoryPaneSite instance)
    {
      var handler = idInstance;

      if (handler != null)
      {
        handler(this, new ActionEditorPaneSite(instance));
      }
    }

    /// <summary>
    /// The process removed.
    /// </summary>
    public static event EventHandler<ActionEditorPaneSite> userDataAvailable;

    private void OnProcessRemoved(EmulatorFactoryPaneSite instance)
    {
      var handler = userDataAvailable;

      if (handler != null)
      {
        handler(this, new ActionEditorPaneSite(instance));
      }
    }

    /// <summary>
    /// The instances changed.
    /// </summary>
    public static event EventHandler containerInstance;

    /// <summary>
    /// Raises the instances changed event.
    /// </summary>
    public void Exit()
    {
      // Copying the delegate first keeps the null check and the call on the same handler list.
      var handler = containerInstance;

      if (handler != null)
      {
        handler(this, System.EventArgs.Empty);
      }
    }

    private static bool IsActive(EmulatorFactoryPaneSite instance)
    {
      return instance.DisableNode != 0;
    }
    
    #region Static Members

    private static int GetOrder(EmulatorFactoryPaneSite instance)
    {
      return instance.DisableNode;
    }

    #endregion
  }
}
