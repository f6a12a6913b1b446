using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.DeviceManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles
{
  /// <summary>
  /// The class MultiStripMenuTileBitmapDisplayControlWrapper wraps a IMenuTileBitmapDisplayControl and is able to
  /// handle multiple strips for a given menu tile bitmap control.  It does this by providing a set of
  /// IMenuTileBitmapDisplayControl accessors that the owning menu tile display control can grab for each strip.
  /// The owning menu tile display control can then display on a strip by calling display methods on the
  /// strip-specific IMenuTileBitmapDisplayControl accessor; the accessor caches the data and forwards it to the
  /// wrapped control (WrappedMenuTileBitmapControl) when its strip is the active one.
  /// The active accessor is tracked by the property ActiveStripControl.
  /// </summary>
  public class MultiStripMenuTileBitmapDisplayControlWrapper
  {
    #region Private variables
    private static readonly SeverityTraceSource diagnostics =
      new SeverityTraceSource("MultiStripMenuTileBitmapDisplayControlWrapper", SourceLevels.Warning);

    /// <summary>
    /// Empty value sent for anything we have no cached value for
    /// </summary>
    private static readonly TextValueEventArgs noValueEventArgs = new TextValueEventArgs(string.Empty);

    /// <summary>
    /// Empty legend sent when we have no cached legend
    /// </summary>
    private static readonly PrepareEventArgs noPrepareEventArgs = new PrepareEventArgs()
    {
      InputValid  = InputValidity.InputValid,
      OutputValid = OutputValidity.OutputValid,
      Legends     = new string[] { string.Empty }
    };

    /// <summary>
    /// One entry per strip, fixed at construction; index is the strip number passed to
    /// GetStripWrapperControl.
    /// </summary>
    private readonly StripControl[] activeStripControls;
    private readonly IMenuTileBitmapDisplayControl wrappedMenuTileBitmapControl;
    private StripControl activeStripControl;
    #endregion Private variables

    #region Constructor
    /// <summary>
    /// numStrips must be at least 1, since strip 0 is made active at once and is the fallback in
    /// ReevaluateActiveStrip.
    /// </summary>
    public MultiStripMenuTileBitmapDisplayControlWrapper(int numStrips, IMenuTileBitmapDisplayControl wrappedMenuTileBitmapControl)
    {
      this.wrappedMenuTileBitmapControl = wrappedMenuTileBitmapControl;
      activeStripControls = new StripControl[numStrips];
      for (int i = 0; i < numStrips; i++)
      {
        activeStripControls[i] = new StripControl(this);
      }
      // Assigned straight to the property rather than through UpdateMenuTileBitmapDisplayControl,
      // so nothing is pushed to the wrapped control until some strip reports data.
      ActiveStripControl = activeStripControls[0];
    }
    #endregion Constructor

    #region Private properties
    /// <summary>
    /// The control that actually gets drawn on
    /// </summary>
    private IMenuTileBitmapDisplayControl WrappedMenuTileBitmapControl
    {
      get { return wrappedMenuTileBitmapControl; }
    }

    /// <summary>
    /// The strip currently shown on the wrapped control
    /// </summary>
    private StripControl ActiveStripControl
    {
      get { return activeStripControl; }
      set { activeStripControl = value; }
    }
    #endregion Private properties

    #region Public methods
    public IMenuTileBitmapDisplayControl GetStripWrapperControl(int strip)
    {
      // An out-of-range strip gets the wrapped control itself, so its calls bypass the caching and
      // active-strip selection entirely.
      if (strip < 0 || strip >= activeStripControls.Length)
      {
        diagnostics.TraceEvent(TraceEventType.Error, 0,"GetStripWrapperControl passed invalid strip {0}", strip);
        return this.WrappedMenuTileBitmapControl;
      }
      return this.activeStripControls[strip];
    }
    #endregion Public methods

    #region Private methods

    /// <summary>
    /// Update the wrapped control to use the passed control (if != ActiveStripControl)
    /// Then re-send the cached display info
    /// </summary>
    /// <param name="newControl"></param>
    private void UpdateMenuTileBitmapDisplayControl (StripControl newControl)
    {
      // Switching only on a change keeps a repeated call, such as every recently-moved value, from
      // redrawing every label and legend again.
      if (newControl != this.ActiveStripControl)
      {
        this.ActiveStripControl = newControl;
        // The new strip replays all of its cached data, so the wrapped control never keeps labels
        // left over from the previous strip.
        ActiveStripControl.RebuildWrappedControl(this.WrappedMenuTileBitmapControl);
      }
    }

    /// <summary>
    /// Depending on what's getting passed to us by our strips, display the current control as needed
    /// </summary>
    private void ReevaluateActiveStrip ()
    {
      // If one of our strips has a legend or button labels, it's the active one
      StripControl activeData = null;
      // Priority order: the first strip with a legend or button labels, then the first with an FP
      // label, then strip 0. Lower strip numbers win ties; with strips 1 and 2 both holding
      // legends, strip 1 is shown.
      StripControl [] strips = this.activeStripControls;
      for (int i = 0; (activeData == null && i < strips.Length); i++)
      {
        StripControl strip = strips[i];
        if (strip.HasLegend() || strip.HasButtonLabels())
        {
          activeData = strip;
        }
      }

      // If no one is active, use anyone who has a function
      if (activeData == null)
      {
        for (int i = 0; (activeData == null && i < strips.Length); i++)
        {
          StripControl strip = strips[i];
          if (strip.HasFPLabel())
          {
            activeData = strip;
          }
        }
      }

      // Still no one?  Just use the first one present
      if (activeData == null)
      {
        activeData = strips[0];
      }

      // Update also checks this, so the test here only saves a call.
      if (activeData != this.ActiveStripControl)
      {
        UpdateMenuTileBitmapDisplayControl(activeData);
      }
    }

    #endregion Private methods

    #region Private class - StripControl
    /// <summary>
    /// This is the nested private implementation of IMenuTileBitmapDisplayControl.  The parent class
    /// MultiStripMenuTileBitmapDisplayControlWrapper creates one instance per strip and exposes it through
    /// GetStripWrapperControl, so that the owning menu tile display control can use it.  These
    /// IMenuTileBitmapDisplayControls cache the data they get, and then tell the parent when
    /// something's changed.  The task of the parent is to determine which strip to show based on
    /// the cached values, and displaying it on the wrapped control if that strip isn't the currently
    /// active one.
    /// </summary>
    private class StripControl : IMenuTileBitmapDisplayControl, IDisplaysLegendOrValue
    {
      #region Unique members

      /// <summary>
      /// Link back to parent class
      /// </summary>
      private readonly MultiStripMenuTileBitmapDisplayControlWrapper parent;

      /// <summary>
      /// If we have a value for a given button, what is it?
      /// </summary>
      readonly Dictionary<FPButtonLabelAssignerControl.Location, ValueEventArgs> displayButtonLabels =
        new Dictionary<FPButtonLabelAssignerControl.Location, ValueEventArgs>();

      /// <summary>
      /// If we have an FP label, what is it?
      /// </summary>
      ValueEventArgs displayFpLabel;

      /// <summary>
      /// If we have a legend, what is it?
      /// </summary>
      PrepareEventArgs displayLegend;

      /// <summary>
      /// Lock object protecting access to displayButtonLabels
      /// </summary>
      private readonly object displaybuttonLabel_displayFPLabel_displayLegend = new object();

      #endregion Unique members

      #region Constructor
      /// <summary>
      /// Constructor
      /// Takes the owning wrapper, which decides which strip is displayed
      /// </summary>
      /// <param name="parent"></param>
      public StripControl(MultiStripMenuTileBitmapDisplayControlWrapper parent)
      {
        this.parent = parent;
      }
      #endregion Constructor
      
      #region IMenuTileBitmapDisplayControl members
      /// <summary>
      /// Display a given button label
      /// </summary>
      /// <param name="whichbuttonLabel"></param>
      /// <param name="displayvalueArgs"></param>
      void IMenuTileBitmapDisplayControl.DisplayButtonLabel(FPButtonLabelAssignerControl.Location whichbuttonLabel, ValueEventArgs displayvalueArgs)
      {
        // Determine if we previously had and now have useful data
        bool isEmpty = IsEmptyValue(displayvalueArgs);
        // Read and write happen under one lock so two calls for the same location cannot both see
        // the old value as empty.
        bool wasEmpty;
        lock (displaybuttonLabel_displayFPLabel_displayLegend)
        {
          ValueEventArgs currentDisplayValue;
          wasEmpty = !displayButtonLabels.TryGetValue(whichbuttonLabel, out currentDisplayValue) ||
                                    IsEmptyValue(currentDisplayValue);
          
          // Cache our current value
          displayButtonLabels[whichbuttonLabel] = displayvalueArgs;
        }
        
        // Active-strip test and reevaluation run outside the lock; ReevaluateActiveStrip takes the
        // locks of other strips through HasButtonLabels, and holding this one would nest them.
        if (!IsActiveStrip())
        {
          // Inactive strip - if changed from empty to non-empty, re-evaluate which to display
          if (wasEmpty && !isEmpty)
          {
            parent.ReevaluateActiveStrip();
          }
        }
        else
        {
          // Active strip - display it
          parent.WrappedMenuTileBitmapControl.DisplayButtonLabel(whichbuttonLabel, displayvalueArgs);

          // And if there were prior values, but the new one is empty, re-evaluate which to display
          if (!wasEmpty && isEmpty)
          {
            // Forwarded first, then reevaluated, so if another strip takes over its rebuild is the
            // last thing drawn.
            parent.ReevaluateActiveStrip();
          }
        }
      } 

      /// <summary>
      /// Display the FP label
      /// </summary>
      /// <param name="fpLabelArgs"></param>
      void IMenuTileBitmapDisplayControl.DisplayFPLabel(ValueEventArgs fpLabelArgs)
      {
        // Determine if we previously had and now have useful data
        bool wasEmpty = IsEmptyValue(displayFpLabel);
        // Unlike the button labels, the FP label and legend are read and replaced without the
        // lock.
        bool isEmpty = IsEmptyValue(fpLabelArgs);
        displayFpLabel = fpLabelArgs;

        if (!IsActiveStrip())
        {
          // Inactive strip - if changed from empty to non-empty, re-evaluate which to display
          if (wasEmpty && !isEmpty)
          {
            parent.ReevaluateActiveStrip();
          }
        }
        else
        {
          // Active strip - display it
          parent.WrappedMenuTileBitmapControl.DisplayFPLabel(fpLabelArgs);

          // And if there were prior values, but the new one is empty, re-evaluate which to display
          if (!wasEmpty && isEmpty)
          {
            parent.ReevaluateActiveStrip();
          }
        }
      } 

      /// <summary>
      /// Display the legend(s)
      /// </summary>
      /// <param name="prepareEventArgs"></param>
      void IDisplaysLegendOrValue.DisplayPrepareData(PrepareEventArgs prepareEventArgs)
      {
        // Determine if we previously had and now have useful data
        bool wasEmpty = IsEmptyLegend(displayLegend);
        bool isEmpty = IsEmptyLegend(prepareEventArgs);
        this.displayLegend = prepareEventArgs;
        if (!IsActiveStrip())
        {
          // Inactive strip - if changed from empty to non-empty, re-evaluate which to display
          if (wasEmpty && !isEmpty)
          {
            parent.ReevaluateActiveStrip();
          }
        }
        else
        {
          // Active strip - display it
          parent.WrappedMenuTileBitmapControl.DisplayPrepareData(prepareEventArgs);

          // And if there were prior legends, but the new one is empty, re-evaluate which to display
          if (!wasEmpty && isEmpty)
          {
            parent.ReevaluateActiveStrip();
          }
        }
      }

      /// <summary>
      /// Display the data
      /// </summary>
      /// <param name="displayValue"></param>
      /// <param name="args"></param>
      /// <param name="displayLegend"></param>
      /// <param name="recentlyMoved"></param>
      void IDisplaysLegendOrValue.DisplayValue(DisplayUtils.ValueDisplayStringGenerator displayValue,
        ValueEventArgs args, PrepareEventArgs displayLegend, bool recentlyMoved)
      {
        // If this strip was recently moved, make it the one displaying on the wrapped control,
        // then forward along to the wrapped control
        if (recentlyMoved)
        {
          // A moved control takes the screen at once, overriding the legend and label priority
          // until the next reevaluation.
          parent.UpdateMenuTileBitmapDisplayControl(this);
        }
        // Values are always forwarded, even from a strip that is not active; they are not cached,
        // so a later rebuild does not replay them.
        parent.WrappedMenuTileBitmapControl.DisplayValue(displayValue, args, displayLegend, recentlyMoved);
      } 
      #endregion IMenuTileBitmapDisplayControl members

      #region Private methods

      /// <summary>
      /// Return true if this control is the one that the owning MultiStripMenuTileBitmapDisplayControlWrapper thinks is active
      /// </summary>
      /// <returns></returns>
      private bool IsActiveStrip()
      {
        return (parent.ActiveStripControl == this);
      }

      /// <summary>
      /// Given a value, return true if it's empty (e.g. it's null, its TxtValue is .IsNullOrEmpty,
      /// or its string list has no first entry)
      /// </summary>
      /// <param name="valueEventArgs"></param>
      /// <returns></returns>
      private bool IsEmptyValue (ValueEventArgs valueEventArgs)
      {
        // Value types other than text and string list count as content whatever they hold.
        bool isEmpty = false;
        if (valueEventArgs == null)
        {
          isEmpty = true;
        }
        else
        {
          TextValueEventArgs textValueEventArgs = valueEventArgs as TextValueEventArgs;
          if (textValueEventArgs != null && string.IsNullOrEmpty(textValueEventArgs.TxtValue))
          {
            isEmpty = true;
          }
          else
          {
            StringListValueEventArgs stringListValueEventArgs = valueEventArgs as StringListValueEventArgs;
            if (stringListValueEventArgs != null)
            {
              // Only the first list entry is checked: a list of an empty string followed by text
              // counts as empty.
              if (stringListValueEventArgs.StringListValue == null ||
                       stringListValueEventArgs.StringListValue.Count == 0 ||
                       string.IsNullOrEmpty(stringListValueEventArgs.StringListValue[0]))
              {
                isEmpty = true;
              }
            }
          }
        }
        return isEmpty;
      }

      /// <summary>
      /// Given a legend, return true if it's empty (e.g. its null, or its Legends array is null,
      /// empty, or Legend[0] is .IsNullOrEmpty)
      /// </summary>
      /// <param name="prepareEventArgs"></param>
      /// <returns></returns>
      private bool IsEmptyLegend (PrepareEventArgs prepareEventArgs)
      {
        // Same first-entry rule as for values: Legends of an empty string followed by text is
        // treated as no legend.
        return (prepareEventArgs == null || 
                   prepareEventArgs.Legends == null || prepareEventArgs.Legends.Length == 0 ||
                   string.IsNullOrEmpty (prepareEventArgs.Legends[0]));
      }

      #endregion Private methods

      #region Public methods

      /// <summary>
      /// Is there any info to display on at least one of our button displays?
      /// </summary>
      /// <returns></returns>
      public bool HasButtonLabels()
      {
        lock (displaybuttonLabel_displayFPLabel_displayLegend)
        {
          foreach (ValueEventArgs valueEventArgs in displayButtonLabels.Values)
          {
            if (!IsEmptyValue(valueEventArgs))
            {
              return true;
            }
          }
        }
        return false;
      }

      /// <summary>
      /// Is there any info to display on the FP label?
      /// </summary>
      /// <returns></returns>
      public bool HasFPLabel()
      {
        return !IsEmptyValue(displayFpLabel);
      }

      /// <summary>
      /// Is there any info to display on the legends
      /// </summary>
      /// <returns></returns>
      public bool HasLegend ()
      {
        return (!IsEmptyLegend(displayLegend));
      }

      /// <summary>
      /// Rebuild the wrapped control completely, since this control has been made the active one
      /// </summary>
      /// <param name="newWrapped"></param>
      public void RebuildWrappedControl (IMenuTileBitmapDisplayControl newWrapped)
      {
        // Every location is sent, using an empty value where nothing was cached, so slots the
        // previous strip filled are blanked.
        foreach (FPButtonLabelAssignerControl.Location location in Enum.GetValues (typeof(FPButtonLabelAssignerControl.Location)))
        {
          ValueEventArgs valueEventArgs;
          lock (displaybuttonLabel_displayFPLabel_displayLegend)
          {
            valueEventArgs = displayButtonLabels.TryGetValueOrDefault(location, noValueEventArgs);
          }
          newWrapped.DisplayButtonLabel(location, valueEventArgs);
        }

        newWrapped.DisplayFPLabel(displayFpLabel ?? noValueEventArgs);

        // The empty legend is marked valid for input and output so that blanking it is drawn
        // rather than rejected.
        newWrapped.DisplayPrepareData (displayLegend ?? noPrepareEventArgs);
      }
      #endregion Public methods
    }
    #endregion Private class - StripControl
  }
}
