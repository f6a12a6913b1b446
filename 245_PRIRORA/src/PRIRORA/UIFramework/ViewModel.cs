using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace PRIRORA.UIFramework
{
	/// <summary>
	/// Base of the view models: property change notification, the child view models it owns and
	/// disposes with itself, the dispatcher of the thread that made it, and the views (elements
	/// given it through ViewModelEx.ViewModel) it is loaded into.
	/// </summary>
	public abstract class ViewModel : INotifyPropertyChanged, IDisposable
	{
		private readonly List<ViewModel> children = new List<ViewModel>();
		private readonly List<DependencyObject> views = new List<DependencyObject>();
		private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
		private bool disposed;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>The child view models, in the order they were added.</summary>
		public IEnumerable<ViewModel> Children => children;

		/// <summary>The views this view model is loaded into now.</summary>
		public IReadOnlyList<DependencyObject> Views => views;

		protected virtual Dispatcher Dispatcher => dispatcher;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void AddChildren(params ViewModel[] viewModels)
		{
			foreach (var viewModel in viewModels)
			{
				children.Add(viewModel);
				AddedChild(viewModel);
			}
		}

		/// <summary>Called for each child as it is added.</summary>
		protected virtual void AddedChild(ViewModel vm)
		{
		}

		/// <summary>A view holding this view model has been loaded.</summary>
		internal void ReplaceDomainAndAddCommand(DependencyObject element)
		{
			views.Add(element);
		}

		/// <summary>A view holding this view model has been unloaded.</summary>
		internal void ShowPackageAndAddCommand(DependencyObject element)
		{
			views.Remove(element);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				disposed = true;
				foreach (var child in children)
				{
					child.Dispose();
				}
			}
		}
	}
}
