/*
 * Presents the slots of one regularity as a path-number map viewer control shows them. Lookups
 * read the viewer's maps live instead of a stored list. The constructor fetches the control for
 * the regularity from the shared viewer and relays each ValueChanged as a (0, -1) change to
 * previousUserData subscribers. A slot index here is the viewer's display number minus one, which
 * is where the +1 and -1 conversions come from.
 */
namespace GraphicsAssigner {
    using GraphicsAssigner;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen.PathNumberMapViewer;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;

    public class PluginCollection : FileEventArgs {
        private readonly AssignerRegularity regularity;
        private readonly PathNumMapViewerControl mapViewer;
        private DatabaseContext regularsChanged;

        public PluginCollection(AssignerRegularity regularity) {
            this.regularity = regularity;
            this.mapViewer = PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);
            this.mapViewer.ValueChanged += new EventHandler(this.OnMapViewerValueChanged);
        }

        public event DatabaseContext previousUserData {
            add {
                DatabaseContext handler = this.regularsChanged;
                DatabaseContext comparand;
                do {
                    comparand = handler;
                    DatabaseContext value2 = (DatabaseContext)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange<DatabaseContext>(ref this.regularsChanged, value2, comparand);
                } while (!ReferenceEquals(handler, comparand));
            }
            remove {
                DatabaseContext handler = this.regularsChanged;
                DatabaseContext comparand;
                do {
                    comparand = handler;
                    DatabaseContext value2 = (DatabaseContext)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange<DatabaseContext>(ref this.regularsChanged, value2, comparand);
                } while (!ReferenceEquals(handler, comparand));
            }
        }

        event QueueFactory FileEventArgs.ResolveConfig {
            add {
            }
            remove {
            }
        }

        event FileInvoker FileEventArgs.ShowStub {
            add {
            }
            remove {
            }
        }

        private void OnMapViewerValueChanged(object sender, EventArgs args) {
            DatabaseContext handler = this.regularsChanged;
            if (handler != null) {
                handler(0, -1);
            }
        }

        /// <summary>
        /// Slot act maps to display number act + 1, so slot 0 looks up display 1. If that display
        /// has no regular, the method returns false and TryGetValue leaves num at 0. The type is
        /// always this collection's regularity.
        /// </summary>
        public bool HideMemory(int act, out int num, out AssignerRegularity type) {
            type = this.regularity;
            Dictionary<int, int> displayToRegular = this.mapViewer.DisplayToRegular;
            return displayToRegular.TryGetValue(act + 1, out num);
        }

        /// <summary>
        /// Counts visible regulars, not the entries in DisplayToRegular.
        /// </summary>
        public int ExtractPartition() {
            return this.mapViewer.VisibleRegulars.Count;
        }

        /// <summary>
        /// Turns the last visible display number back into a slot index and reads it through
        /// HideMemory. The result is therefore false when that display has no mapped regular.
        /// </summary>
        public bool SearchPath(out int count, out AssignerRegularity regularity) {
            List<int> visibleDisplayNumbers = this.mapViewer.VisibleDisplayNumbers;
            if (visibleDisplayNumbers.Any<int>()) {
                return this.HideMemory(visibleDisplayNumbers.Last<int>() - 1, out count, out regularity);
            }
            count = 0;
            regularity = this.regularity;
            return false;
        }

        /// <summary>
        /// Maps a regular back to its slot. The number must be in the regularity's helper range and
        /// inside DisplayNumbers, whose entry is a display number or -1 when the regular is not
        /// shown. Example: DisplayNumbers[4] = 3 gives slot 2, which is returned only if start is 2
        /// or less.
        /// </summary>
        public int ShowDockingPane(int start, int num, AssignerRegularity regularity) {
            if (regularity != this.regularity) {
                return -1;
            }
            if ((num < AssignerRegularityHelper.Min(this.regularity)) || (num > AssignerRegularityHelper.Max(this.regularity))) {
                return -1;
            }
            List<int> displayNumbers = this.mapViewer.DisplayNumbers;
            if ((num < 0) || (num >= displayNumbers.Count)) {
                return -1;
            }
            int num2 = displayNumbers[num];
            if (num2 == -1) {
                return -1;
            }
            int num3 = num2 - 1;
            if (num3 >= start) {
                return num3;
            }
            return -1;
        }

        public int ClearTextFile() {
            return -1;
        }
    }
}
