/*
 * Base class for objects that raise PropertyChanged. Derived types call ChangePath with a property
 * name, and DisposeWindow, which is compiled in only for DEBUG builds, checks that name against
 * the type's TypeDescriptor properties.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
	public abstract class ProjectEventArgs : INotifyPropertyChanged
	{
		protected ProjectEventArgs()
		{
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void ChangePath(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		public void DisposeWindow(string propertyName)
		{
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				string msg = "Invalid property name: " + propertyName;
	
				if (ThrowOnInvalidPropertyName)
					throw new Exception(msg);
			}
		}
		/// <summary>
		/// Derived classes override this to return true to make DisposeWindow throw on an unknown
		/// name; with the default false, an unknown name passes silently.
		/// </summary>
		protected virtual bool ThrowOnInvalidPropertyName { get { return false; } }
	}
}
