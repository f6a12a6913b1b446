/*
 * Builds the local clear-attention-LEDs boolean parameter controller for one card instance. It
 * attaches that controller to the router card's attention clear all net parameter when one exists,
 * and registers its generic function with the global clear-all function. All of the wiring happens
 * in the constructor; afterwards the object only exposes the controller.
 */
#region using

using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;

#endregion

namespace LocalIO.GenericControl
{
    // ReSharper disable once InconsistentNaming
    internal sealed class AttentionLedsClearAll
    {
        #region Constructors

        public AttentionLedsClearAll(Card041 routerCard, int miniInstanceNumber)
        {
            this.routerCard = routerCard;
            clearAllLedsParameterController = new ClearAttentionLedsParameterController(
                "ClearAttentionLeds",
                AssignerRegularity.Local, miniInstanceNumber, 0);

            // Ensure the attention clear all is hooked up
            AddParameter();
            // The as cast yields null if the controller's generic function is not a
            // BoolGenericFunction, and that null is passed on unchanged.
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(
                clearAllLedsParameterController.GenericFunction as BoolGenericFunction);
        }

        #endregion

        #region Properties

        public IControlsParameter<bool> AttentionLedsParameterController
        {
            get { return clearAllLedsParameterController; }
        }

        #endregion

        #region Methods

        private void AddParameter()
        {
            var netParameter = routerCard.AttentionClearAll.NetParameter;
            // When the router card has no attention clear all net parameter, the controller is
            // left unattached, but registration with the global function still goes ahead.
            if (netParameter != null)
            {
                netParameter.Attach(AttentionLedsParameterController,
                    ControlLevel.InstanceControl);
            }
        }

        #endregion

        #region Fields

        private readonly Card041 routerCard;

        private readonly ClearAttentionLedsParameterController
            clearAllLedsParameterController;

        #endregion
    }
}
