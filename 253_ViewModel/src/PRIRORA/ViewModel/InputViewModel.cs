/*
 * Connects a UI binding to an event assigner control in both directions. Writing OutputValue goes
 * to Send, which wraps the value in the matching value event args and passes it to
 * EventAssignerControl. Display events arrive through the overridden HandleDisplay, which stores
 * either the unwrapped value or the event object itself in the one shared field. It raises
 * PropertyChanged for OutputValue only when that stored value changes. Both directions choose
 * their branch by testing the runtime type in a fixed order, and they trace an error when no
 * branch matches.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel
{
	/// <summary>
	/// ViewModel for one input that sends values to its assignments and displays the values received from them.
	/// </summary>
	public class InputViewModel : AssignerControlViewModel
	{
		#region --Construction-------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="InputViewModel"/> class.
		/// </summary>
		public InputViewModel()
		{
		}
		#endregion


		#region --Attributes---------------------------------------------------
		/// <summary>
		/// Output trace source.
		/// </summary>
		private static readonly SeverityTraceSource previousNode = new SeverityTraceSource("InputViewModel", true);

		/// <summary>
		/// The local copy of the output value.
		/// </summary>
		private object optionsSetAndcontainerSet;

		#endregion --Attributes------------------------------------------------


		#region --Public properties--------------------------------------------
		/// <summary>
		/// Gets the output value, or sends a new value to the assignments.
		/// </summary>
		public object OutputValue
		{
			// Returns whatever HandleDisplay stored last, which is null until the first display
			// event. Depending on the branch that stored it, this is a plain value (int, bool,
			// double, enum, string) or a whole event args object.
			get { return this.optionsSetAndcontainerSet; }
			// The setter never writes the field, so reading OutputValue right after a set still
			// returns the previous displayed value until HandleDisplay stores a new one.
			set { this.Send(value); }
		}
		#endregion --Public properties-----------------------------------------


		#region --Public methods-----------------------------------------------
		/// <summary>
		/// Send to all the assignments a value.
		/// </summary>
		public void Send(object value)
		{
			// With no EventAssignerControl attached, the value is dropped without a trace message.
			if (this.EventAssignerControl != null)
			{
			
				// Each test matches only the exact boxed type. A boxed 5 matches only int and a
				// boxed 5.0 matches only Double, while a long or float matches no branch and
				// reaches the error trace.
				if (value is int)
				{
					this.EventAssignerControl.Send(new IntValueEventArgs((int)value));
				}

				else if (value is bool)
				{
					this.EventAssignerControl.Send(BoolValueEventArgs.GetBoolValueEventArgs((bool)value));
				}

                else if (value is Double)
                {
                    this.EventAssignerControl.Send(new RealValueEventArgs((Double)value));
                }

				else if (value is PathMainSoloFeedPoint)
				{
					// Each enum type needs its own branch because the test checks the exact enum
					// type and the generic EnumValueEventArgs factory is typed by it.
					this.EventAssignerControl.Send(EnumValueEventArgs<PathMainSoloFeedPoint>.GetEnumValueEventArgs((PathMainSoloFeedPoint)value));
				}

				else if (value is SoloBusToFeed)
				{
					this.EventAssignerControl.Send(EnumValueEventArgs<SoloBusToFeed>.GetEnumValueEventArgs((SoloBusToFeed)value));
				}

				else if (value is SwitchEventType)
				{
                    // SwitchEventType and LedStatus values are turned into event args by their own
                    // conversion methods rather than by a constructor or the generic enum factory.
                    this.EventAssignerControl.Send(((SwitchEventType)value).ToSwitchValueEventArgs());
				}

                else if (value is LedStatus)
                {
                    this.EventAssignerControl.Send(((LedStatus)value).ToLedValueEventArgs());
                }

                else if (value is BankCopyContainer)
                {
                    this.EventAssignerControl.Send(new BankCopyContainerValueEventArgs((BankCopyContainer)value));
                }

                else if(value is TileDeleteContainer)
                {
                    this.EventAssignerControl.Send(new TileDeleteContainerValueEventArgs((TileDeleteContainer)value));
                }

                else if (value is RegularityRegularValueEventArgs)
                {
                    // A value that is already an event args instance is forwarded as it is,
                    // without wrapping.
                    this.EventAssignerControl.Send(((RegularityRegularValueEventArgs)value));
                }

                else if (value is MatrixInputValueEventArgs)
                {
                    this.EventAssignerControl.Send(((MatrixInputValueEventArgs)value));
                }

                else if (value is PhaseScopeMeterType)
                {
                    this.EventAssignerControl.Send(EnumValueEventArgs<PhaseScopeMeterType>.GetEnumValueEventArgs((PhaseScopeMeterType)value));
                }

                else if (value is PhaseScopePeakHoldTime)
                {
                    this.EventAssignerControl.Send(EnumValueEventArgs<PhaseScopePeakHoldTime>.GetEnumValueEventArgs((PhaseScopePeakHoldTime)value));
                }

                else if (value is PhaseScopeLeqIntegration)
                {
                    this.EventAssignerControl.Send(EnumValueEventArgs<PhaseScopeLeqIntegration>.GetEnumValueEventArgs((PhaseScopeLeqIntegration)value));
                }

                else if (value is String)
                {
                    this.EventAssignerControl.Send(new TextValueEventArgs((String)value));
                }

				else
				{
					// Nothing is sent for an unmatched type. A null value also lands here, and it
					// passes null as the format argument instead of a type.
					previousNode.TraceEvent(TraceEventType.Error,
						 0,
                        "Send asked to send value of unknown type {0}",
						 value == null ? null : value.GetType());
				}
			}
		}
		#endregion --Public methods--------------------------------------------


		#region -- Protected methods -----------------------------------------
		/// <summary>
		/// Handle on the display received from the assigner.
		/// </summary>
		/// <param name="e"> Receive event.</param>
		protected override void HandleDisplay(ValueEventArgs e)
		{
			// The branches are tested top to bottom. The non-generic EnumValueEventArgs branch
			// comes last, so it only receives events that none of the typed branches matched.
			if (e is IntValueEventArgs)
			{
				int newIntValue = (e as IntValueEventArgs).IntValue;
				// int.Equals(object) is true only when the field holds a boxed int with the same
				// value. A field holding 3.0 as a double, or null, therefore counts as a change
				// for a new int 3.
				if (!newIntValue.Equals(this.optionsSetAndcontainerSet))
				{
					this.optionsSetAndcontainerSet = newIntValue;
					// Notifying only on a real change keeps bindings from refreshing when a
					// display event repeats the current value.
					this.OnPropertyChanged("OutputValue");
				}
			}
			else if (e is BoolValueEventArgs)
			{
				bool newBoolValue = (e as BoolValueEventArgs).BoolValue;

				if (!newBoolValue.Equals(this.optionsSetAndcontainerSet))
				{
					this.optionsSetAndcontainerSet = newBoolValue;
					this.OnPropertyChanged("OutputValue");
				}
			}
            else if (e is MatrixBankValueEventArgs)
            {
                // The event object itself is stored here, not a value taken from it. Whether a
                // later event counts as unchanged depends on MatrixBankValueEventArgs.Equals.
                var newBankCopy = (e as MatrixBankValueEventArgs);

                if (!newBankCopy.Equals(this.optionsSetAndcontainerSet))
                {
                    this.optionsSetAndcontainerSet = newBankCopy;
                    this.OnPropertyChanged("OutputValue");
                }
            }
			else if (e is RealValueEventArgs)
			{
				// Double.Equals(object) needs a boxed double in the field, so a stored int 2 and a
				// new 2.0 count as different.
				Double newRealValue = (e as RealValueEventArgs).RealValue;
			
				if (!newRealValue.Equals(this.optionsSetAndcontainerSet))
				{
					this.optionsSetAndcontainerSet = newRealValue;
					this.OnPropertyChanged("OutputValue");
				}
			}
            else if(e is RegularityRegularValueEventArgs)
            {
                // The event object is stored here as well, so OutputValue then returns a
                // RegularityRegularValueEventArgs rather than an unwrapped number.
                var newIntValue = (e as RegularityRegularValueEventArgs);
                if (!newIntValue.Equals(this.optionsSetAndcontainerSet))
                {
                    this.optionsSetAndcontainerSet = newIntValue;
                    this.OnPropertyChanged("OutputValue");
                }
            }
			else if (e is LedValueEventArgs)
			{
				// Every status other than Off shows as true. For example, Off gives false,
				// and any other status gives true.
				bool newLedValue = ((LedValueEventArgs)e).LedStatus != LedStatus.Off;

				// A LED display is stored as a bool, even though sending a LedStatus produces a
				// LED event. So after a round trip, OutputValue holds true or false rather than
				// the LedStatus.
				if (!newLedValue.Equals( this.optionsSetAndcontainerSet))
				{
					this.optionsSetAndcontainerSet = newLedValue;
					this.OnPropertyChanged("OutputValue");
				}
			}
			else if (e is EnumValueEventArgs<PathMainSoloFeedPoint>)
			{
				PathMainSoloFeedPoint newEnumValue = (e as EnumValueEventArgs<PathMainSoloFeedPoint>).EnumValue;
				// The enum is stored boxed. The equality check succeeds only for the same enum
				// type and the same value, so equal numbers in two different enum types count as a
				// change.
				if (!newEnumValue.Equals(this.optionsSetAndcontainerSet))
				{
					this.optionsSetAndcontainerSet = newEnumValue;
					this.OnPropertyChanged("OutputValue");
				}
			}
			else if (e is EnumValueEventArgs<SoloBusToFeed>)
			{
				SoloBusToFeed newEnumValue = (e as EnumValueEventArgs<SoloBusToFeed>).EnumValue;
				if (!newEnumValue.Equals(this.optionsSetAndcontainerSet))
				{
					this.optionsSetAndcontainerSet = newEnumValue;
					this.OnPropertyChanged("OutputValue");
				}
			}

            else if (e is EnumValueEventArgs<PhaseScopeMeterType>)
            {
                PhaseScopeMeterType newEnumValue = (e as EnumValueEventArgs<PhaseScopeMeterType>).EnumValue;
                if (!newEnumValue.Equals(this.optionsSetAndcontainerSet))
                {
                    this.optionsSetAndcontainerSet = newEnumValue;
                    this.OnPropertyChanged("OutputValue");
                }
            }

            else if (e is EnumValueEventArgs<PhaseScopePeakHoldTime>)
            {
                PhaseScopePeakHoldTime newEnumValue = (e as EnumValueEventArgs<PhaseScopePeakHoldTime>).EnumValue;
                if (!newEnumValue.Equals(this.optionsSetAndcontainerSet))
                {
                    this.optionsSetAndcontainerSet = newEnumValue;
                    this.OnPropertyChanged("OutputValue");
                }
            }

            else if (e is EnumValueEventArgs<PhaseScopeLeqIntegration>)
            {
                PhaseScopeLeqIntegration newEnumValue = (e as EnumValueEventArgs<PhaseScopeLeqIntegration>).EnumValue;
                if (!newEnumValue.Equals(this.optionsSetAndcontainerSet))
                {
                    this.optionsSetAndcontainerSet = newEnumValue;
                    this.OnPropertyChanged("OutputValue");
                }
            }

            else if (e is LayerPositionValueEventArgs)
            {
                // The event object is stored, not a position value taken from it. Change detection
                // relies on LayerPositionValueEventArgs.Equals.
                var newIntValue = e as LayerPositionValueEventArgs;
                if (!newIntValue.Equals(this.optionsSetAndcontainerSet))
                {
                    this.optionsSetAndcontainerSet = newIntValue;
                    this.OnPropertyChanged("OutputValue");
                }
            }

            else if (e is TextValueEventArgs)
            {
                var textString = ((TextValueEventArgs) e).TxtValue;
                // string.Equals(object) compares characters ordinally and is false when the field
                // holds anything but a string.
                if (!textString.Equals(this.optionsSetAndcontainerSet))
                {
                    this.optionsSetAndcontainerSet = textString;
                    this.OnPropertyChanged("OutputValue");
                }
            }
            else if (e is MatrixInputValueEventArgs)
            {
                var matrixInput = e as MatrixInputValueEventArgs;
                // As in the other object-storing branches, the MatrixInputValueEventArgs itself
                // becomes the OutputValue.
                if (!matrixInput.Equals(this.optionsSetAndcontainerSet))
                {
                    this.optionsSetAndcontainerSet = matrixInput;
                    this.OnPropertyChanged("OutputValue");
                }
            }

            else if (e is EnumValueEventArgs)
            {
                // For an enum type without its own typed branch, only the value's name is kept, so
                // OutputValue yields a string here instead of the enum.
                var enumString = ((EnumValueEventArgs)e).EnumValueName;
                if (!enumString.Equals(this.optionsSetAndcontainerSet))
                {
                    this.optionsSetAndcontainerSet = enumString;
                    this.OnPropertyChanged("OutputValue");
                }
            }

            else
			{
				// An unmatched event only produces the trace. The stored value stays as it was and
				// no property change is raised.
				previousNode.TraceEvent(TraceEventType.Error,
					 0,
					"Display asked to display value of unknown type {0}",
					 e.GetType());
			}
		}
		#endregion -- Protected methods ----------------------------------------
	}
}
