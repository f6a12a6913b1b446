/*
 * An abstract base holding a fixed-size array of GPIO states, numbered from 1 and all Off at
 * first. Derived classes change them one at a time or all at once, and announce changes through a
 * typed event. The states can be read as bools, as a new GpioCollection, or as text. Dispose and
 * the finalizer follow the standard pattern, in which a disposing call clears the event's
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
    public abstract class StoreTypeRegistryTree<TEventArgs> : TemplateTokenRegistryTree, ResourceRegistryTree<int>,
                                                            IDisposable where TEventArgs : EventArgs
    {
        public abstract int Index { get; }

        /// <summary>
        /// Count is fixed at construction; AddTreeNode reports it and ExitContext requires exactly
        /// this many states.
        /// </summary>
        private readonly int count;
        private readonly Gpio[] states;

        protected StoreTypeRegistryTree(int count)
        {
            this.count = count;
            states = Enumerable.Range(1, count).Select(CreateOffGpio).ToArray();
        }

        public bool[] PublishQueue
        {
            get { return states.Select(IsOn).ToArray(); }
        }

        public GpioCollection States
        {
            get { return new GpioCollection(states.ToList()); }
        }

        /// <summary>
        /// Returns true only when the stored state actually changed. Numbers below 1 throw, and
        /// numbers above count return false. Example: with count 4, number 5 returns false, and
        /// number 2 set to Off while it is already Off also returns false.
        /// </summary>
        protected bool ReplaceTextFile(int number, Gpio.State state)
        {
            var index = number - 1;
            if (index < 0) throw new ArgumentOutOfRangeException("number");
            if (index >= states.Length) return false;
            var current = states[index];
            if (current.Status == state) return false;
            states[index] = new Gpio(number, state);
            return true;
        }

        /// <summary>
        /// The sequence is read into an array once. Entries are copied by position and keep their
        /// supplied numbers rather than being renumbered.
        /// </summary>
        protected void ExitContext(IEnumerable<Gpio> newStates)
        {
            var supplied = newStates.ToArray();
            if (supplied.Length != count)
            {
                throw new ArgumentException("Supplied states are invalid", "states");
            }
            var index = 0;
            foreach (var gpio in supplied)
            {
                states[index] = new Gpio(gpio.Number, gpio.Status);
                index++;
            }
        }

        public event EventHandler<TEventArgs> userDataDisposedAndcancelInitialized;

        protected void ReplaceDrive(TEventArgs args)
        {
            var handler = userDataDisposedAndcancelInitialized;
            if (handler != null) handler(this, args);
        }

        int TemplateTokenRegistryTree.AddTreeNode()
        {
            return count;
        }

        ILabelsFormat TemplateTokenRegistryTree.SearchActivator
        {
            get { return null; }
        }

        /// <summary>
        /// The accessors ignore subscribers, so handlers added to namesLength are never called.
        /// </summary>
        event EventHandler<BitmapHelperRegistryTree> TemplateTokenRegistryTree.namesLength
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Example: states On, Off give "[1:1][2:0]". FormatState gets its index from the indexed
        /// overload of Select.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            foreach (var text in PublishQueue.Select(FormatState))
            {
                builder.Append(text);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The finalizer passes false, so no subscribers or other managed objects are touched
        /// during finalization.
        /// </summary>
        ~StoreTypeRegistryTree()
        {
            BatchBuildSelection(false);
        }

        public void Dispose()
        {
            BatchBuildSelection(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overrides should call this base method, as PageEditorRegistryTree does in its finally
        /// block, so the event is still cleared.
        /// </summary>
        protected virtual void BatchBuildSelection(bool disposing)
        {
            if (disposing) userDataDisposedAndcancelInitialized = null;
        }

        private static Gpio CreateOffGpio(int number)
        {
            return new Gpio(number, Gpio.State.Off);
        }

        private static bool IsOn(Gpio gpio)
        {
            return gpio.Status == Gpio.State.On;
        }

        private static string FormatState(bool isOn, int index)
        {
            return string.Format("[{0}:{1}]", index + 1, isOn ? "1" : "0");
        }
    }

}
