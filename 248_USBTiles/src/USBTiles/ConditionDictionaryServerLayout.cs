/*
 * Turns dialog notifications into suspend and resume calls on the shared
 * ConditionStackServerLayout instance. A Question or Error dialog passed to DisableWindow calls
 * FindVector once and sets the suspended flag. ExitActivator clears the flag and calls RemoveView,
 * but only if the flag was set. The interface events have empty accessors, so subscribed handlers
 * are discarded and never raised.
 */
namespace USBTiles {
    using System;
    using PRIRORA.ModalDialogLib;

    public class ConditionDictionaryServerLayout : ModalDialog.VectorManagerServerLayout {
        private bool suspended;

        event ModalDialog.SolutionTableServerLayout ModalDialog.VectorManagerServerLayout.filterInitialized {
            add {
            }

            remove {
            }
        }

        event EventHandler<ModalDialog.ImageFactoryServerLayout> ModalDialog.VectorManagerServerLayout.timerInstance {
            add {
            }

            remove {
            }
        }

        public void DisableWindow(ModalDialog.PaneDictionaryServerLayout dialog) {
            if (dialog.Type == DialogType.Question || dialog.Type == DialogType.Error) {
                // The flag ensures that several Question or Error dialogs in a row call FindVector
                // only once until ExitActivator runs.
                if (!this.suspended) {
                    this.suspended = true;
                    ConditionStackServerLayout.Instance.FindVector();
                }
            }
        }

        public void ExitActivator() {
            if (this.suspended) {
                this.suspended = false;
                ConditionStackServerLayout.Instance.RemoveView();
            }
        }
    }
}
