/*
 * A switch function with an LED that keeps a boolean latched state and shows it as LED On1 or Off.
 * Input maps switch events to a requested state through SortPartition. That method acts only when
 * the state would change: it raises messageMap first, then the ListDialog setter stores the state,
 * updates the display and raises logToken. In toggle mode (nameHandle true), On flips the state
 * and On2 clears it; otherwise On and On1 can only set it.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
namespace GraphicsAssigner
{
    /// <summary>
    /// 1 in - 1 out switch with optional LED
    /// </summary>
    public class ImageEditor : AssignerFunction
    {
        /// <summary>
        /// containerInstance sets both the starting latched state and the starting LED (On1 if
        /// true, Off if false). nameHandle selects toggle mode.
        /// </summary>
        public ImageEditor(string childHandler,
                                    int sessionPosition, AssignerRegularity idInstance,
                                    int userDataAvailable, bool containerInstance = false, bool nameHandle = false, LedColourType firstVersion = LedColourType.None)
            : base(childHandler, idInstance, sessionPosition, userDataAvailable, DisplayAs.SwitchLedSwitchData,
              containerInstance ? dataID : fontInstance, InputValidity.Short,
                  OutputValidity.Short, DisplayUnits.Count, firstVersion, true)
        {
            latched = containerInstance;
            firstContainer = nameHandle;
        }
        #region "Fields"

        /// <summary>
        /// Static fields are initialised before any instance constructor, so the base constructor
        /// call can use them as the initial display value.
        /// </summary>
        protected static readonly LedValueEventArgs dataID = new LedValueEventArgs(LedStatus.On1, LedColourType.None, LedColourType.None);
        protected static readonly LedValueEventArgs fontInstance = new LedValueEventArgs(LedStatus.Off, LedColourType.None, LedColourType.None);
        bool latched;
        protected bool firstContainer;
        public event ConditionHelper messageMap;
        public event ConditionHelper logToken;
        #endregion

        #region "Properties"

        /// <summary>
        /// Get/Set the latched state.
        /// Fires logToken event if changed.
        /// </summary>
        public bool ListDialog
        {
            get
            {
                return latched;
            }
            set
            {
                if (value != latched)
                {
                    latched = value;
                    // Assigning ListDialog directly updates the display and raises logToken but
                    // skips messageMap.
                    SendToDisplays(value ? dataID : fontInstance);
                    ConditionHelper handler = logToken;
                    if (handler != null)
                    {
                        handler(this, value);
                    }
                }
            }
        }

        internal bool IncreaseConfig
        {
            get
            {
                return firstContainer;
            }
        }

        #endregion

        #region "Methods"

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchData = e as SwitchValueEventArgs;
            if (switchData == null)
                return;

            switch (switchData.SwitchValue)
            {
                case SwitchEventType.On:
                    // Example: in toggle mode with the state true, On requests false. Outside
                    // toggle mode, On always requests true.
                    SortPartition(firstContainer ? !ListDialog : true);
                    break;
                case SwitchEventType.On1:
                    SortPartition(true);
                    break;
                case SwitchEventType.On2:
                    // Outside toggle mode On2 is ignored, so nothing in Input can turn the state
                    // off.
                    if (firstContainer)
                    {
                        SortPartition(false);
                    }
                    break;
                case SwitchEventType.Off:
                    break;
            }
        }

        /// <summary>
        /// Virtual so subclasses can change what happens before a state change. It runs while
        /// ListDialog still holds the old value.
        /// </summary>
        protected virtual void DisposeVector(bool childHandler)
        {
            ConditionHelper handler = messageMap;
            if (handler != null)
            {
                handler(this, childHandler);
            }
        }
        /// <summary>
        /// Requests equal to the current state raise no events.
        /// </summary>
        public void SortPartition(bool childHandler)
        {
            if (ListDialog != childHandler)
            {
                DisposeVector(childHandler);
                ListDialog = childHandler;
            }
        }
        #endregion
    }
}
