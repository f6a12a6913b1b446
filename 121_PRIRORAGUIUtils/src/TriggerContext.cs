using System.Windows;

namespace PRIRORA.GUIUtils
{
  /// <summary>
  /// Provides a control to which triggers controlling the presentation of WPF objects may attach
  /// </summary>
  public class TriggerContext : UIElement
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TriggerContext" /> class.
    /// </summary>
    public TriggerContext()
    {
      // The collection is attached to this element at construction, so triggers added in XAML
      // attach as soon as they are added.
      Triggers = new TriggerCollection();
    }

    #region Member variables

    private FrameworkElement _target;

    private FrameworkElement _invokerElement;
    private TriggerCollection triggers;

    #endregion

    #region Captions

    /// <summary>
    /// Gets/sets the target control which the triggers will act on.
    /// </summary>
    public FrameworkElement Target
    {
      get { return _target; }
      internal set
      {
        if (_target == value)
        {
          return;
        }

        FrameworkElement oldTarget = _target;
        if(oldTarget!=null)
        {
          // The handler is taken off the old target so that it no longer ends the display for this
          // context.
          oldTarget.IsVisibleChanged-=this.Target_IsVisibleChanged;
        }
        
        this._target = value;
        if (_target != null)
        {
          _target.IsVisibleChanged+=this.Target_IsVisibleChanged;
          // A new target always starts collapsed, and showing it is left to the triggers.
          _target.Visibility = Visibility.Collapsed;
        }

        HandleTargetChanged(oldTarget);
      }
    }

    /// <summary>
    /// Carries out processing after the target has been changed
    /// </summary>
    /// <param name="oldTarget"></param>
    protected virtual void HandleTargetChanged(FrameworkElement oldTarget)
    {
      
    }

    /// <summary>
    /// Gets/sets the collcetion of triggers attached to the control.
    /// </summary>
    public TriggerCollection Triggers
    {
      get { return triggers; }
      set
      {
        if (triggers != null)
        {
          // The old collection is detached first, so its triggers let go of this element before
          // the new collection attaches.
          triggers.Detach();
        }
        triggers = value;
        if (triggers != null)
        {
          triggers.Attach(this);
        }
      }
    }


    #endregion

    #region Member variables

    /// <summary>
    /// Gets the element which triggered the entity being displayed.
    /// </summary>
    protected FrameworkElement InvokerElement
    {
      get { return _invokerElement; }

      private set
      {
        if(_invokerElement==value)
        {
          return;
        }
        FrameworkElement oldInvokerElement = _invokerElement;
        if (_invokerElement != null)
        {
          // The old invoker is unchecked when it is replaced or cleared, so its state matches the
          // ended display.
          ICheckable checkable = _invokerElement as ICheckable;
          if (checkable != null)
          {
            checkable.Checked = false;
          }
          _invokerElement.IsEnabledChanged -= this.InvokerElement_IsEnabledChanged;
        }

        _invokerElement = value;

        if (_invokerElement != null)
        {
          _invokerElement.IsEnabledChanged += this.InvokerElement_IsEnabledChanged;
        }

        HandleInvokerElementChanged(oldInvokerElement);
      }
    }

    /// <summary>
    /// Carries out processing after the invoker has been changed
    /// </summary>
    /// <param name="oldInvokerElement"></param>
    protected virtual void HandleInvokerElementChanged(FrameworkElement oldInvokerElement)
    {
    }
    #endregion

    /// <summary>
    /// Toggles the visibility state of the target control
    /// </summary>
    /// <param name="invoker"></param>
    /// <remarks>Should not call this twice.  Use <see cref="EndDisplay()"/> instead if this happens.</remarks>
    public void ToggleDisplayState(FrameworkElement invoker)
    {
      bool wasTargetVisible;
      ICheckable checkable = invoker as ICheckable;
      if (checkable != null)
      {
        checkable.Checked = !checkable.Checked;
        // For a checkable invoker the new checked state decides whether to show; for any other
        // invoker the target's current visibility decides.
        wasTargetVisible = checkable.Checked;
      }
      else
      {
        // With no target this is false, so the toggle ends the display.
        wasTargetVisible = (Target != null && !Target.IsVisible);
      }

      if (wasTargetVisible)
      {
        InvokerElement = invoker;
      }
      else
      {
        EndDisplay();
        
      }
    }

    /// <summary>
    /// Stops displaying the target
    /// </summary>
    public void EndDisplay()
    {
      InvokerElement = null;  
    }

    /// <summary>
    /// Stops displaying the target, if one of the triggering controls are not enabled 
    /// 
    /// In the restrictive context of only one triggering control at a time, if your triggering control is disabled by default, it will never start.
    /// 
    /// If the triggering control later becomes enabled then nothing is triggered.
    /// 
    /// If it is enabled and subsequently becomes disabled then it is taken to ahve finished.
    /// 
    /// This rule is conservative and tries to be a bit more intelligent with controls that are already in motion.
    /// 
    /// Triggers are considered to be running if the control is visible and the invoker isn't enabled, or the control isn't visible and the invoker is enabled.
    /// 
    /// i.e. whenever the triggering control is not enabled, and the target should not be being displayed.
    /// 
    /// </summary>
    protected void ValidateDisplayState()
    {
      FrameworkElement currentInvokerElement = InvokerElement;
      // The display ends when there is no invoker or the invoker has become disabled.
      if (currentInvokerElement == null || !currentInvokerElement.IsEnabled)
      {
        EndDisplay();
      }

    }

    private void InvokerElement_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
      ValidateDisplayState();
    }

    private void Target_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
      FrameworkElement currentTarget = Target;
      if(currentTarget!=null)
      {
        // Hiding the target by any means clears the invoker, which unchecks it.
        if(!currentTarget.IsVisible)
        {
          EndDisplay();
        }
      }
    }
  }
}
