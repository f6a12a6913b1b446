using System;
using System.Diagnostics;

using Assigner = PRIRORA.AssignerLib.RealAssignerFunction;

using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Assigner function for an effects tempo delay.
    /// </summary>
    internal class ReferenceService : Assigner, FormResolver
    {
        #region events

        /// <summary>
        /// Raised with each new delay value received from a control surface, before the value is
        /// echoed to the displays.
        /// </summary>
        public event EventHandler<TempoDelayEventArgs> rootCaption;

        #endregion events

        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nameToken">Resource ID string for assigner.</param>
        /// <param name="reasonCount">Assigner type.</param>
        /// <param name="syncObjectLength">Assigner index.</param>
        /// <param name="activeKeywords">Object controlled by assigner.</param>
        /// <param name="activeNames">Default assigner value - used to set default display.</param>
        /// <param name="colorEnabled"></param>
        /// <param name="reasonInstance"></param>
        public ReferenceService(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, double activeNames, double colorEnabled, double reasonInstance)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal, activeNames, colorEnabled, reasonInstance, double.NaN, double.NaN, double.NaN, double.NaN, InputValidity.InputValid, DisplayUnits.DisplayUnitsSeconds, LedColourType.Yellow, false)
        {
            // The legends are added once, at construction, so the displays can label the delay
            // values.
            AddLegends(StandardLegends.FxTempoDelayLegends);
        }

        #endregion constructor

        #region private functions

        private void ResolveEditor(double nameToken)
        {
            rootCaption?.Invoke(this, new TempoDelayEventArgs(nameToken));
        }

        #endregion private function

        #region overrides

        /// <summary>
        /// Handler called when the assigner receives a new value.
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            // Downcast to type
            RealValueEventArgs booleanArgs = e as RealValueEventArgs;

            // A real value is first passed to listeners and then echoed to the displays. Touch
            // input is ignored without an error trace.
            if (booleanArgs != null)
            {
                double newValue = booleanArgs.RealValue;
                ResolveEditor(newValue);
                // The echo shows the value as received; no clamping is done here.
                RegisterPlugin(newValue);
            }
            else if (!(e is TouchValueEventArgs))
            {
                TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0, "EffectsRackTempoDelayAssignerFunction received invalid input of type {0}", e.GetType());
            }
        }

        private void RegisterPlugin(double nameToken)
        {
            SendToDisplays(new RealValueEventArgs(nameToken));
        }

        #endregion overrides

        #region Implementation of FormResolver

        /// <summary>
        /// Sends a value set from elsewhere to the displays without raising the event again, so
        /// listeners do not get the value back.
        /// </summary>
        void FormResolver.GenerateResource(double nameToken)
        {
            RegisterPlugin(nameToken);
        }

        #endregion Implementation of FormResolver
    }
}
