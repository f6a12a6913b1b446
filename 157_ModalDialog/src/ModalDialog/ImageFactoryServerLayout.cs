/*
 * Event arguments that carry one DialogResponseData. StreamProviderServerLayout raises them
 * through timerInstance when its dialog reports a response, and they are read-only after
 * construction.
 */
using PRIRORA.ModalDialogLib;
using System;

namespace PRIRORA.ModalDialogLib
{
    public class ImageFactoryServerLayout : EventArgs
    {
        public ImageFactoryServerLayout(DialogResponseData responseData)
        {
            ResponseData = responseData;
        }

        public DialogResponseData ResponseData
        {
            get => responseData;
            private set => responseData = value;
        }

        private DialogResponseData responseData;
    }
}
