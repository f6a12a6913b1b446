using System;
using System.Linq;

namespace PRIRORA.UIFramework.Assigner {
	/// <summary>
	/// Basic container view model for views which contain other view models. 
	/// </summary>
	public class ContainerViewModel : ViewModel {
		/// <summary>
		/// Loads this view model: each child container is loaded in turn. Containers that build their own
		/// controls override this and call the base.
		/// </summary>
		public virtual void Load() {
			foreach (ContainerViewModel child in Children.OfType<ContainerViewModel>()) {
				child.Load();
			}
		}

		/// <summary>
		/// Performs the action on this view model and on every view model below it that is a T,
		/// parents before their children.
		/// </summary>
		public void PerformTreeAction<T>(Action<T> action) where T : class {
			PerformTreeAction(this, action);
		}

		private static void PerformTreeAction<T>(ViewModel viewModel, Action<T> action) where T : class {
			if (viewModel is T item) {
				action(item);
			}
			foreach (ViewModel child in viewModel.Children) {
				PerformTreeAction(child, action);
			}
		}

		/// <summary>
		/// Loads all child view models which are in an assigner scope, even if the children are in a different scope,
		/// like if we need to preload a dependency of the parent.
		/// </summary>
		protected void LoadAllScopedChildren(AssignerScope scope) {
			// Children in any scope are passed along; only those implementing
			// ILoadsInAssignerScope are loaded, and the given scope decides what loads.
			Extensions.Load(scope, Children.OfType<ILoadsInAssignerScope>());
		}

		/// <summary>
		/// Unloads all assigner controls (in all scopes) belonging to this viewmodel as well as any grandchildren it has.
		/// </summary>
		public void UnloadAllAssignerChildren() {
			// Grandchildren are torn down before this level's own controls, so nested containers
			// are emptied depth-first.
			foreach (ContainerViewModel child in Children.OfType<ContainerViewModel>()) {
				child.UnloadAllAssignerChildren();
			}

			// A child that is both a container and a control builder is recursed into above and
			// also destroyed here.
			foreach (IBuildsAssignerControl value in Children.OfType<IBuildsAssignerControl>()) {
				value.DestroyAssignerControl();
			}
		}
	}
}
