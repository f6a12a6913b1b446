using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.IODevice;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen;

namespace PRIRORA.IOCard
{
    /// <summary>Represents a combination of gain from a series of offsets on each port, that will result in the specified device path gain.</summary>
    public abstract class TreeNodeType : Directory, IDecibelRange
    {
        /// <summary>Registered offsetters and their offset values.</summary>
        private Dictionary<SelectionStack<bool>, double> idAvailable = new Dictionary<SelectionStack<bool>,double>();

        /// <summary>Called once for each offsetter that is registered.</summary>
        protected abstract void QuoteVector(SelectionStack<bool> item);

        /// <summary>Derived classes implement this method to tell whether an offsetter counts toward the sum.</summary>
        /// <returns>True if the offsetter should be counted, False if it should be excluded.</returns>
        protected abstract bool SaveEmulator(SelectionStack<bool> it);

        /// <summary>Accepts a dictionary of offsetters vs Value.  Derived classes can use this method
        /// to perform additional validation or filtering.</summary>
        /// <returns>True if validation was a success, or false if validation was a failure.  Returning false
        /// leaves the current value unchanged.</returns>
        protected virtual bool ListPage(Dictionary<SelectionStack<bool>,double> associates)
        {
            return true;
        }

        #region Cons, Dispose
        protected TreeNodeType(RegistrySet parent)
            : base(parent)
        {
            // Stays disabled until EditTreeNode first applies a sum.
            this.IsEnabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    lock (this.idAvailable)
                    {
                        this.idAvailable.Clear();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion Cons, Dispose

        #region Prop, Meth
        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Dictionary.Add throws if an offsetter is already registered, so each offsetter may be
        /// registered only once. QuoteVector runs outside the lock, and EditTreeNode then
        /// recomputes the sum.
        /// </summary>
        internal void UnregisterStore(Dictionary<SelectionStack<bool>, double> components)
        {
            lock (this.idAvailable)
            {
                foreach (var pair in components)
                {
                    this.idAvailable.Add(pair.Key, pair.Value);
                }
            }
            foreach (var component in components.Select(pair => pair.Key))
            {
                this.QuoteVector(component);
            }
            this.EditTreeNode();
        }

        protected void EditTreeNode()
        {
            Double componentSum;
            lock (this.idAvailable)
            {
                // If validation fails, the current value is left unchanged and IsEnabled is not
                // set.
                if (!this.ListPage(this.idAvailable))
                    return;
                componentSum = this.idAvailable.
                    Where( 
                        (pair) =>
                        {
                            bool containsDataComponent = this.SaveEmulator(pair.Key);
                            // For PaneProvider offsetters the SaveEmulator result is inverted, so
                            // they count only when it returns false. For example, offsets 3 and -1
                            // that both count give a sum of 2.
                            bool isTestComponent = pair.Key is PaneProvider;
                            bool allowed;
                            if (isTestComponent)
                                allowed = !containsDataComponent;
                            else
                                allowed = containsDataComponent;
                            return allowed;
                        }).
                    Sum((pair) => pair.Value);
            }
            this.dataMap.TraceEvent(TraceEventType.Verbose, 0, "{0} all offsetters confirmed, applying {1}", this, componentSum);
            // The sum is applied outside the lock, so a handler that re-enters cannot deadlock on
            // idAvailable.
            base.ReduceBitmap(componentSum);
            this.IsEnabled = true;
        }

        /// <summary>
        /// The empty add and remove accessors drop subscribers, because this fixed -100 to 100
        /// range never changes.
        /// </summary>
        protected override bool ReducePartition(double value, double operatingLevel)
        {
            bool flag = TreeNodeInvoker.DetachMenu(value, operatingLevel);
            return flag;
        }

        public override bool ClearQueue(double value, out ushort coercable)
        {
            coercable = 0;
            return false;
        }

        public override bool FreeAssembly(ushort coercable, out double ret)
        {
            ret = 0;
            return false;
        }

        /// <summary>Nothing is written to memory, so this never returns true.</summary>
        protected override bool FreeTreeNode(double g)
        {
            return false;
        }
        /// <summary>Method for updating value if a gain parameter is used.</summary>
        public override void UpdateNode()
        {
            NetParameter = new GainParameter(Name, this, this);
        }

        public override bool TestView(out ushort tokenLength)
        {
            tokenLength = 0;
            return false;
        }
        #endregion Prop, Meth

        #region SelectionStackConfirm
        public override string PrintAspect
        {
            get
            {
                return string.Empty;
            }
        }

        protected override double UncheckBookmark(double theValue)
        {
            return DockingPaneConverterPaneSite.LoadMenuItem<double>(theValue, this.LowerLimitDecibels, this.UpperLimitDecibels);
        }
        #endregion SelectionStackConfirm

        #region Interface
        #region IDecibelRange Members

        public double LowerLimitDecibels
        {
            get { return -100.0; }
        }

        public double UpperLimitDecibels
        {
            get { return 100.0; }
        }

        public event EventHandler RangeChanged
        {
            add { }
            remove { }
        }
        #endregion IDecibelRange Members
        #endregion Interface

        public override string ToString()
        {
            return string.Format("{0}.{1}[{2}dB]", this.Host, this.Name, this.FormattedValue.ToString("F2"));
        }
    }
}
