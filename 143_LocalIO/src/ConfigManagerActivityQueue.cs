namespace
LocalIO.GenericControl
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.AssignerLib.FunctionViewer;

    using PRIRORA.IODevice;
    using PRIRORA.IOCard;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen.Platform.SettingsViewer;
    using PRIRORA.TempestUtils;

    /// <summary>
    /// Reports whether the internal I/O card is fitted.
    /// </summary>
    internal sealed class
    IsFittedFunction :
        OutputOnlyAssignerFunction
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="IsFittedFunction"/> class.
        /// </summary>
        /// <param name="id">Function ID.</param>
        /// <param name="driver">CardDriver reference.</param>
        public
        IsFittedFunction(int id, CardDriver driver)
            :
            base("IsFitted", AssignerRegularity.Regular, id, 0, DisplayAs.LedState)
        {
            this.driver = driver;

            // On a console, or when pretending to be one, the driver's real fitted state is
            // reported and followed.
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                driver.IsFittedChanged += OnIsFittedChanged;
                SendFitted(driver.IsFitted);
            }
            else if (Regular == 2)
            {
                SendFittedForCurrentModel();

                SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += OnCurrentModelChanged;
            }
            else
            {
                // In every other case the card is always reported as fitted.
                SendFitted(true);
            }
        }

        #endregion Constructor

        /// <summary>
        /// Models whose current selection reports the internal I/O as fitted; any other model shows
        /// the LED off.
        /// </summary>
        private static readonly HashSet<Model> ModelsWithInternalIO =
            new HashSet<Model>
            {
                Model.dmx_4xl,
                Model.dmx_4xlt,
                Model.djpl,
                Model.ddmx_16xl
            };

        private readonly CardDriver driver;

        /// <summary>
        /// Handles a change of the current model.
        /// </summary>
        /// <param name="sender">The model sender object.</param>
        /// <param name="e">The event data.</param>
        private
        void
        OnCurrentModelChanged(object sender, EventArgs e) =>
            SendFittedForCurrentModel();

        /// <summary>
        /// Sends whether the current model has an internal I/O card.
        /// </summary>
        private void
        SendFittedForCurrentModel()
        {
            var currentModel =
                SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

            SendFitted(ModelsWithInternalIO.Contains(currentModel));
        }

        private void
        SendFitted(bool isFitted) =>
            SendToDisplays(isFitted ? LedValueEventArgs.On : LedValueEventArgs.Off);

        /// <summary>
        /// Handles a change of the card's fitted state.
        /// </summary>
        /// <param name="sender">Card driver.</param>
        /// <param name="e">none.</param>
        private
        void
        OnIsFittedChanged(object sender, EventArgs e) =>
            SendFitted(driver.IsFitted);
    }
}
