/*
 * Base for a fixed-size group of Gpio pins numbered from 1, all starting Open. Derived classes
 * change pins with SaveResource one at a time or with SplitConnection for a whole set, and publish
 * through AllocateRegistry, which raises valuesList. FormatActivator, States and ToString read the
 * current array. Dispose clears the valuesList subscribers. The finalizer goes through the same
 * JoinAction with disposing false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
namespace PRIRORA.GpiIO
{
    #region Class GroupEventArgs
    public abstract class GroupEventArgs<TEventArgs> : BitmapAttributeAspectToken
		where TEventArgs : EventArgs
    {
        private readonly int count;
        private readonly Gpio[] gpios;

        #region Events

        // Query events
        public event EventHandler<TEventArgs> valuesList;

        #endregion

        #region Protected members

        protected GroupEventArgs(int count)
		{
            this.count = count;
			var num = Enumerable.Range(1, count);
			// Pin i sits at index i-1, so with count 4 the array holds pins 1 to 4, all Open.
			this.gpios = num.Select(CreateOpenGpio).ToArray();
		}

        public bool[] FormatActivator
        {
            get
            {
                var currentGpios = this.gpios;
                return currentGpios.Select(IsClosed).ToArray();
            }
        }

		public GpioCollection States
		{
			get
			{
                // A new list is built from the current array on every read.
                return new GpioCollection(this.gpios.ToList());
			}
		}

		protected bool SaveResource(int number, Gpio.State state)
		{
			var num = number - 1;

			// A number below 1 throws, while a number above the group size returns false just like
			// an unchanged pin.
			if (num < 0)
			{
				throw new ArgumentOutOfRangeException("number");
			}

			if (num >= this.gpios.Length)
			{
				return false;
			}

			var current = this.gpios[num];
			
            if (current.Status == state)
			{
				return false;
			}

            // The entry is replaced with a new Gpio, and returning true tells the caller this pin
            // changed.
            this.gpios[num] = new Gpio(number, state);
			return true;
		}

		protected void SplitConnection(IEnumerable<Gpio> states)
		{
            var supplied = states.ToArray();

			// The set must match the group size exactly. It is copied by position, so the supplied
			// Numbers are kept even if they do not follow index order.
			if (supplied.Length != this.count)
			{
				throw new ArgumentException("Supplied states are invalid", "states");
			}

			var num = 0;
            foreach (var gpio in supplied)
			{

                this.gpios[num] = new Gpio(gpio.Number, gpio.Status);
				num++;
			}
		}

        protected void AllocateRegistry(TEventArgs e)
        {
            EventHandler<TEventArgs> valuesList = this.valuesList;
            if (valuesList != null)
                valuesList(this, e);
        }

		#endregion

		#region ILabelsFormat Properties & Methods

		int BitmapAttributeAspectToken.FindSymbol()
		{
			return this.count;
		}

		ILabelsFormat BitmapAttributeAspectToken.JoinBookmark
		{
			get
			{
				return null;
			}
		}

		public abstract int AllocateTreeNode
		{
			get;
		}

		event EventHandler<TemplateQueueAspectToken> BitmapAttributeAspectToken.queryLength
		{
			add
			{
			}
			remove
			{
			}
		}

		#endregion

		#region Class method overrides

		public override string ToString()
		{
			var stringBuilder = new StringBuilder();
			var flagArray = this.FormatActivator;
            
            // Select passes each flag with its position, so pins Closed, Open, Closed print as
            // [1:1][2:0][3:1].
            foreach (string str in flagArray.Select(FormatState))
			{
				stringBuilder.Append(str);
			}

			return stringBuilder.ToString();
		}

		#endregion

		#region Finalizer and IDisposable

		~GroupEventArgs()
		{
			// From the finalizer, disposing is false, so the event subscribers are left untouched.
			this.JoinAction(false);
		}

		public void Dispose()
		{
			this.JoinAction(true);
			// The finalizer is skipped once Dispose has already run JoinAction(true).
			GC.SuppressFinalize(this);
		}

		protected virtual void JoinAction(bool disposing)
		{
			if (disposing)
			{
				this.valuesList = null;
			}
		}

		#endregion
        static Gpio CreateOpenGpio(int number)
        {
            return new Gpio(number, Gpio.State.Open);
        }

        private static bool IsClosed(Gpio gpio)
        {
            return gpio.Status == Gpio.State.Closed;
        }

        private static string FormatState(bool isClosed, int index)
        {
            return string.Format("[{0}:{1}]", index + 1, isClosed ? "1" : "0");
        }
    }

	#endregion
}
