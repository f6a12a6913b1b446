/*
 * A behaviors trigger that uses reflection to subscribe to the event named by EventName on the
 * Source object. Each time that event fires, it asks the attached object to toggle its display
 * state for the sender. The nested handler owns at most one subscription. OnAttached creates the
 * handler, a change to Source or EventName stops the old subscription and starts a new one, and
 * OnDetaching unsubscribes and drops the handler. Source and EventName may be set before
 * attaching, because setup waits until a handler exists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace PRIRORA.GUIUtils
{
  public class DisplayEventTrigger : Trigger
  {
    // Source of the event to handle
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register("Source",
                                    typeof(DependencyObject),
                                    typeof(DisplayEventTrigger),
                                    new PropertyMetadata((d, e) => ((DisplayEventTrigger)d).OnSourceChanged()));

    public DependencyObject Source
    {
      get
      {
        return (DependencyObject)GetValue(SourceProperty);
      }
      set
      {
        SetValue(SourceProperty, value);
      }
    }

    /// <summary>
    /// StartHandling throws while a subscription is active, so the old one is stopped first. When
    /// the new Source is null, the else branch of SetupHandling does the stopping instead.
    /// </summary>
    private void OnSourceChanged()
    {
      if (Source != null && m_handler != null && m_handler.IsActive)
      {
        m_handler.StopHandling();
      }

      SetupHandling();
    }

    public string EventName
    {
      // Get/set the event
      get
      {
        return m_eventName;
      }
      set
      {
        // Assigning the same name again returns early, so an existing subscription is kept rather
        // than torn down and rebuilt.
        if (m_eventName == value)
        {
          return;
        }
        // cleanup

        if (m_eventName != null && m_handler != null && m_handler.IsActive)
        {
          m_handler.StopHandling();
        }

        m_eventName = value;

        SetupHandling();
      }
    }

    private string m_eventName;

    // Set up the event handling
    private void SetupHandling()
    {
      // Before OnAttached and after OnDetaching there is no handler, so changes are only stored;
      // OnAttached calls this method again to apply them.
      if (m_handler == null)
      {
        return;
      }

      var eventSource = Source;
      var triggerEvent = EventName;

      // Both Source and EventName are needed; clearing either one leaves no subscription.
      if (eventSource != null && triggerEvent != null)
      {
        m_handler.StartHandling(eventSource, triggerEvent);
      }
      else
      {
        m_handler.StopHandling();
      }
    }

    protected override void OnAttached()
    {
      base.OnAttached();
      
      // The handler keeps the attached object, viewed as a TriggerContext, as the target of every
      // toggle.
      m_handler = new TriggerEventHandler(AssociatedObject as TriggerContext);
      SetupHandling();
    }

    // Cleanup on detach
    protected override void OnDetaching()
    {
      base.OnDetaching();
      // Unsubscribes before dropping the handler so that the source no longer holds a delegate
      // bound to it.
      m_handler.StopHandling();
      m_handler = null;
    }

    private DisplayEventTrigger.TriggerEventHandler m_handler;

    // Handles any named event of the source
    private class TriggerEventHandler
    {
      private readonly TriggerContext m_triggerContext;

      public TriggerEventHandler(TriggerContext triggerContext)
      {
        m_triggerContext = triggerContext;
      }

      public bool IsActive
      {
        get; private set;
      }
      private DependencyObject EventSource
      {
        get; set;
      }
      private EventInfo SourceEventInfo
      {
        get; set;
      }
      private Delegate EventHandlerDelegate
      {
        get; set;
      }

      /// <summary>
      /// This is looked up by reflection on each access. OnInvoke takes (object, RoutedEventArgs),
      /// so it can bind to handler types whose argument is RoutedEventArgs or a type derived from
      /// it.
      /// </summary>
      private static MethodInfo EventHandlerMethodInfo => typeof(DisplayEventTrigger.TriggerEventHandler).GetMethod("OnInvoke", new[] {typeof(object), typeof(RoutedEventArgs)});

      /// <summary>
      /// Static, so every trigger instance shares this cache; a lookup that fails is not stored and
      /// is tried again next time.
      /// </summary>
      private static readonly Dictionary<Tuple<Type, string>, EventInfo> s_sourceEventInfoLookup = new Dictionary<Tuple<Type, string>, EventInfo>();

      // Look up the event by reflection, cached per type and name
      private static EventInfo GetSourceEventInfo(Type sourceType, string eventName)
      {
        var key = Tuple.Create(sourceType, eventName);

        if (s_sourceEventInfoLookup.ContainsKey(key))
        {
          return s_sourceEventInfoLookup[key];
        }

        // Type.GetEvent with only a name finds public events only.
        var sourceTypeInfo = sourceType.GetEvent(eventName);
        if (sourceTypeInfo == null)
        {
          // This exception escapes through StartHandling, and so through setting Source or
          // EventName or through attaching.
          throw new MissingMethodException(sourceType.ToString(), eventName);
        }

        s_sourceEventInfoLookup[key] = sourceTypeInfo;

        return sourceTypeInfo;
      }

      // Set up a delegate to handle the message
      public void StartHandling(DependencyObject eventSource, string triggerEventName)
      {
        // Callers must call StopHandling first, which is why every path in the trigger stops the
        // handler before SetupHandling.
        if (IsActive)
        {
          throw new InvalidOperationException("Must stop handling before starting anew");
        }

        EventSource = eventSource;

        SourceEventInfo = GetSourceEventInfo(EventSource.GetType(), triggerEventName);
        // Binding this instance to OnInvoke produces a delegate of the event's own handler type,
        // which AddEventHandler requires.
        EventHandlerDelegate = Delegate.CreateDelegate(SourceEventInfo.EventHandlerType, this, EventHandlerMethodInfo);
        SourceEventInfo.AddEventHandler(EventSource, EventHandlerDelegate);
        IsActive = true;
      }

      public void StopHandling()
      {
        if (!IsActive)
        {
          return;
        }

        // IsActive is cleared first, so an OnInvoke that still arrives returns without toggling.
        IsActive = false;
        SourceEventInfo.RemoveEventHandler(EventSource, EventHandlerDelegate);
        EventHandlerDelegate = null;
        SourceEventInfo = null;
        EventSource = null;
      }

      // Called when the event has fired
      public void OnInvoke(object sender, RoutedEventArgs routedEventArgs)
      {
        if (!IsActive)
        {
          return;
        }

        // A sender that is not a FrameworkElement is passed on as null.
        var senderElm = sender as FrameworkElement;

        m_triggerContext.ToggleDisplayState(senderElm);
      }
    }
  }
}
