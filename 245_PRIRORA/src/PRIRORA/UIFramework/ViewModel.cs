using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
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

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Runs the action on the thread of this view model's dispatcher: at once when called there,
		/// else queued to it.
		/// </summary>
		protected void UpdateUI(Action action)
		{
			UpdateUI(action, false);
		}

		protected void AddChildren(params ViewModel[] viewModels)
		{
			foreach (var viewModel in viewModels)
			{
				children.Add(viewModel);
				AddedChild(viewModel);
			}
		}

		/// <summary>
		/// Adds children held through interfaces of theirs (the device GUI parts' ownership and gain
		/// view models); each is a view model.
		/// </summary>
		protected void AddChildren(params object[] viewModels)
		{
			AddChildren(Array.ConvertAll(viewModels, viewModel => (ViewModel)viewModel));
		}

		/// <summary>Adds one child; false when it is a child already.</summary>
		protected bool AddChildren(ViewModel viewModel)
		{
			if (viewModel == null || children.Contains(viewModel))
			{
				return false;
			}

			children.Add(viewModel);
			AddedChild(viewModel);
			return true;
		}

		protected void AddChildren(IEnumerable<ViewModel> viewModels)
		{
			foreach (var viewModel in viewModels)
			{
				AddChildren(viewModel);
			}
		}

		/// <summary>Removes a child without disposing it; false when it is no child of this one.</summary>
		protected bool RemoveChild(ViewModel viewModel)
		{
			return children.Remove(viewModel);
		}

		/// <summary>
		/// Runs the action on the thread that made this view model: at once when called there,
		/// else through its dispatcher, waiting for it when synchronous.
		/// </summary>
		protected void UpdateUI(Action action, bool synchronous)
		{
			if (Dispatcher == null || Dispatcher.CheckAccess())
			{
				action();
			}
			else if (synchronous)
			{
				Dispatcher.Invoke(DispatcherPriority.Normal, action);
			}
			else
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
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
			if (views.Count == 1)
			{
				FirstViewAttached();
			}
		}

		/// <summary>Called when the first view holding this view model is loaded.</summary>
		public virtual void FirstViewAttached()
		{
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
