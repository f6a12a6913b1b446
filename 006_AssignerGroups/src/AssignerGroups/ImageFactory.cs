/*
 * Turns LED value updates into function group switching. Prepare stores the latest
 * PrepareEventArgs and forces the off state when its output is not valid. Display acts only after
 * a valid Prepare and only for LedValueEventArgs, turning LedOn into true and any other status
 * into false. ClearDialog acts only when that value changes: true calls Swap on the owned
 * FunctionGroupSwapper, and false calls HandleLedSwitchOff on the LedDrivenGroupSwapper passed in.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups {
    internal class ImageFactory : AssignerControl {
        /// <summary>
        /// Last applied LED state, null until the first ClearDialog call, so the first call always
        /// acts, even with false; RebuildPlugin reads null as false.
        /// </summary>
        private bool? logHeader;
        private readonly FunctionGroupSwapper nextVariable;
        private readonly LedDrivenGroupSwapper rootUri;
        private PrepareEventArgs userDataAvailable;

        public ImageFactory(string lockCache, AssignerRegularity lastLog, int userDataMap, int parentPath, LedDrivenGroupSwapper currentTimer) :
                        base(lockCache, lastLog, userDataMap, parentPath) {
            this.nextVariable = new FunctionGroupSwapper();
            this.rootUri = currentTimer;
        }


        public bool RebuildPlugin {
            get {
                return this.logHeader.GetValueOrDefault();
            }
        }
        public FunctionGroupSwapper FunctionGroupSwapper {
            get {
                return this.nextVariable;
            }
        }

        public override void Display(ValueEventArgs e) {
            if (this.userDataAvailable != null && this.userDataAvailable.OutputValid == OutputValidity.Valid) {
                LedValueEventArgs leValueEventArgs = e as LedValueEventArgs;
                if (leValueEventArgs != null) {
                    this.ClearDialog(leValueEventArgs.LedStatus == LedStatus.LedOn);
                }
            }
        }

        public override void Prepare(PrepareEventArgs e) {
            this.userDataAvailable = e;
            if (this.userDataAvailable.OutputValid != OutputValidity.Valid) {
                this.ClearDialog(false);
            }
        }

        private void ClearDialog(bool lockCache) {
            // Example: the inputs on, on, off, off give Swap once and then HandleLedSwitchOff
            // once.
            if (!logHeader.HasValue || this.logHeader.Value != lockCache) {
                this.logHeader = lockCache;
                if (lockCache) {
                    this.FunctionGroupSwapper.Swap();
                } else {
                    this.OpenEmulator();
                }
            }
        }

        private void OpenEmulator() {
            this.rootUri.HandleLedSwitchOff();
        }
    }
}
