/*
 * Base class for objects that raise INotifyPropertyChanged. RemovePlugin raises PropertyChanged.
 * PublishServer looks up a property name through TypeDescriptor and throws only when a derived
 * class overrides ThrowOnInvalidPropertyName to return true.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
	public abstract class ConditionSettings : INotifyPropertyChanged
	{
		protected ConditionSettings()
		{
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void RemovePlugin(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

        /// <summary>
        /// Because of Conditional("DEBUG"), callers compiled without DEBUG have their calls to this
        /// method removed.
        /// </summary>
        [DebuggerStepThrough]
        [Conditional("DEBUG")]
		public void PublishServer(string propertyName)
		{
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				var currentError = "Invalid property name: " + propertyName;

				if (ThrowOnInvalidPropertyName)
				{
					throw new Exception(currentError);
				}
			}
		}

		protected virtual bool ThrowOnInvalidPropertyName => false;
	}
}
