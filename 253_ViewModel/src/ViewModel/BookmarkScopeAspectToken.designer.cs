using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace ViewModel
{
    /// <summary>
    /// Validatable Assigner control for firmware updater.
    /// These update the UpdateViewModel based on the PrepareEventArgs of Assignment Controls.
    /// </summary>
    internal sealed class BookmarkScopeAspectToken : AssignerControl
    {
    #region Fields and Constructor

        private InputValidity inputValidity = InputValidity.Ok;
        private readonly PRIRORA.ViewModel.Versioning.UpdateViewModel updateViewModel;  

        public BookmarkScopeAspectToken(string id, PRIRORA.ViewModel.Versioning.UpdateViewModel viewModel)
            : base(id, PRIRORA.NetworkTypes.AssignerRegularity.Tool, 0, 0)
        {
            updateViewModel = viewModel;
        }

        #endregion     // Fields and Constructor

        #region Properties

        public InputValidity InputValidity
        {
            get
            {
                return inputValidity;
            }

            private set
            {
                if (inputValidity == value)
                {
                    return;
                }

                inputValidity = value;
                OnInputValidityChanged();
            }
        }

        #endregion     // Properties

        #region Events

        public event EventHandler categoryToken;
 
        #endregion  // Events

        #region Methods

        public override void Display(ValueEventArgs e)
        {
            ProgressPopupValueEventArgs progressArgs = e as ProgressPopupValueEventArgs;

            if (progressArgs != null)
            {
                updateViewModel.ProcessProgress(progressArgs);
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            InputValidity = e.InputValid;
        }

        private void OnInputValidityChanged()
        {
            EventHandler handler = categoryToken;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion  // Methods
    }
}
