using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;

namespace GraphicsAssigner
{
    /// <summary>
    /// Subclass of SelectionOptions with a fixed state.
    /// </summary>
    public class Builder : SelectionOptions
    {
        /// <summary>
        /// An instance whose state is always normal.
        /// </summary>
        public static readonly Builder DefaultAgent = new Builder(ImageAttribute.Normal);

        /// <summary>
        /// An instance whose state is always selected.
        /// </summary>
        public static readonly Builder SelectedAgent = new Builder(ImageAttribute.Selected);

        /// <summary>
        /// Create an instance with a fixed state.
        /// </summary>
        /// <param name="mode">
        /// The fixed state.
        /// </param>
        public Builder(ImageAttribute mode)
        {
            // The state is fixed for the life of the instance, so the shared DefaultAgent and
            // SelectedAgent never change.
            EnableState = mode;
        }

        /// <summary>
        /// The enabling state of this ControlAssigner
        /// </summary>
        public ImageAttribute EnableState { get; private set; }

        /// <summary>
        /// Event if enabling state changes.
        /// </summary>
        public new event System.EventHandler StateChanged
        {
            // Handlers are discarded, since the state can never change and the event never fires.
            add { }
            remove { }
        }
    }

    /// <summary>
    /// Class that is enabled if the current system model is one of the
    /// stated models.
    /// </summary>
    public class StreamEventArgs : SelectionOptions
    {
        private readonly HashSet<Model> _requiredModels;

        /// <summary>
        /// Constructor for object that derived from <see cref="SelectionOptions"/>
        /// that works off the model capabilities data.
        /// </summary>
        /// <param name="requiredModels">An <see cref="IEnumerable{T}"/> containing the
        /// <see cref="Model"/>s for which the state is <see cref="ImageAttribute.Normal"/>.</param>
        public StreamEventArgs(IEnumerable<Model> requiredModels)
        {
            // The models are copied, so later changes to the caller's sequence have no effect.
            // Duplicates collapse.
            _requiredModels = new HashSet<Model>(requiredModels);
            SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged +=
               HandleModelChanged;

            // Fires StateChanged during construction, before any subscriber can attach, so only
            // the stored state matters.
            SetState();
        }

        /// <summary>
        /// The model requirement enabling state of this ControlAssigner
        /// </summary>
        public ImageAttribute EnableState { get; private set; }

        /// <summary>
        /// Event if enabling state changes.
        /// </summary>
        public new event System.EventHandler StateChanged;

        private void OnStateChanged()
        {
            var temp = StateChanged;
            if (temp != null)
            {
                temp(this, System.EventArgs.Empty);
            }
        }

        private void SetState()
        {
            // Current model in the set gives Normal; any other model gives Selected.
            EnableState = _requiredModels.Contains(SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue())
                    ? ImageAttribute.Normal
                    : ImageAttribute.Selected;

            // Raised on every model change notification, even when the resulting state is the
            // same.
            OnStateChanged();
        }

        private void HandleModelChanged(object sender, System.EventArgs e)
        {
            SetState();
        }
    }
}
