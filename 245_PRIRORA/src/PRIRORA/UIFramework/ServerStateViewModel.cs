/*
 * Works out whether a view model accepts input by combining its own validity with the validity
 * handed down by its parent: the result is valid only when both are valid. When the combined value
 * changes, it is passed to every ServerStateViewModel child, which combines it with its own
 * validity in turn, so invalidity flows down the whole tree. A child added later gets the current
 * value when it is attached.
 */
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework
{
	public abstract class ServerStateViewModel : ViewModel
	{
		private InputValidity _localInputValidity = InputValidity.InputValid;
		private InputValidity _parentInputValidity = InputValidity.InputValid;
		private InputValidity _inputValidity = InputValidity.InputValid;

		protected ServerStateViewModel()
		{
		}

		public InputValidity InputValidity
		{
			get
			{
				return _inputValidity;
			}
			private set
			{
				if ( _inputValidity == value )
				{
					return;
				}

				_inputValidity = value;
				OnPropertyChanged ( "InputValidity" );

				// update child view models with the new value
				foreach ( var vm in Children.OfType<ServerStateViewModel>() )
				{
					// This calls the child's UpdateValidityState, which can change its
					// InputValidity and go on downward; the equality guard above stops unchanged
					// values from spreading.
					vm.ParentInputValidity = value;
				}
			}
		}

		public InputValidity LocalInputValidity
		{
			get
			{
				return _localInputValidity;
			}
			set
			{
				if ( _localInputValidity == value )
				{
					return;
				}

				_localInputValidity = value;
				UpdateValidityState();
			}
		}

		private InputValidity ParentInputValidity
		{
			get
			{
				return _parentInputValidity;
			}
			set
			{
				if ( _parentInputValidity == value )
				{
					return;
				}

				_parentInputValidity = value;
				UpdateValidityState();
			}
		}

		private void UpdateValidityState()
		{
			// Any state other than InputValid on either side gives InputInvalid; for example, a
			// valid local state with an invalid parent is invalid.
			InputValidity = (_localInputValidity == InputValidity.InputValid)
						 && (_parentInputValidity == InputValidity.InputValid)
						  ? InputValidity.InputValid
						  : InputValidity.InputInvalid;
		}

		/// <summary>
		/// Because this is sealed, derived classes cannot override it, so new children are always
		/// given the current validity.
		/// </summary>
		protected sealed override void AddedChild ( ViewModel vm )
		{
			base.AddedChild ( vm );

			// Just update new children, existing childen have got this information already
			var childVM = vm as ServerStateViewModel;
			if(childVM != null)
			{
				childVM.ParentInputValidity = InputValidity;
			}
		}
		
	}
}
