/*
 * Holds the input and output counts of a matrix identified by a label. Inputs are clamped to
 * MaxInputs and stored directly. Outputs are not stored by the setter: it raises RequestSetOutputs
 * with an IntValueEventArgs, and the stored value changes only when the owner calls SetOutputs.
 * Both public setters then tell the parent configuration that path changes are pending.
 */
using System;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.ConsoleConfig
{
	public class MatrixViewModel : PRIRORA.UIFramework.ViewModel
	{
		private int inputs;
		private int outputs;
		private string idLabel;
		private int maxInputs;
		private readonly ConsoleConfigurationViewModel parent;

		public event EventHandler RequestSetOutputs;

		public MatrixViewModel(string idLabel, int maxInputs, ConsoleConfigurationViewModel consoleConfigVm)
		{
			parent = consoleConfigVm;
		    MaxInputs = maxInputs;
			IdLabel = idLabel;
		}

		public int Inputs
		{
			get { return inputs; }
			set
			{
				// Only the upper bound is applied, so with MaxInputs 64 a value of 80 stores 64,
				// while smaller values, negative ones included, pass unchanged.
				SetInputs(value > MaxInputs ? MaxInputs : value);
				OnChangesMade();
			}
		}

		public int Outputs
		{
			get { return outputs; }
			set
			{
				// The outputs field and the Outputs notification stay unchanged until a handler
				// answers through SetOutputs.
				OnRequestSetOutputs(value);
				OnChangesMade();
			}
		}

		public string IdLabel
		{
			get { return idLabel; }
			private set
			{
				idLabel = value;
				OnPropertyChanged("IdLabel");
			}
		}

		public int MaxInputs
		{
			get { return maxInputs; }
			private set
			{
				maxInputs = value;
				OnPropertyChanged("MaxInputs");
			}
		}

		/// <summary>
		/// The internal setters store and notify without marking pending changes, so owners can
		/// apply values without flagging an edit.
		/// </summary>
		internal void SetInputs(int value)
		{
			inputs = value;
			OnPropertyChanged("Inputs");
		}

		internal void SetOutputs(int value)
		{
			outputs = value;
			OnPropertyChanged("Outputs");
		}

		protected virtual void OnRequestSetOutputs(int value)
		{
			EventHandler handler = RequestSetOutputs;
			if (handler != null) handler(this, new IntValueEventArgs(value));
		}

		private void OnChangesMade()
		{
			parent.SetPathConfigPendingChanges();
		}
	}
}
