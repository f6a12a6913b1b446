using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics
{
	/// <summary>
	/// Implements the Observer Pattern for <see cref="AssistantQueue"/> listeners.
	/// </summary>
	/// <remarks>
	/// From http://msdn2.microsoft.com/en-ca/library/ms973804.aspx:
	/// <quote>
	/// The Observer Pattern defines how subscriptions and updates between an IObservable and 
	/// IObserver are to occur. The IObservable object can have multiple dependent IObservers. 
	/// Whenever the IObservable changes its state, it updates all its dependents by calling 
	/// their update procedure.
	/// </quote>
	/// </remarks>
	/// <seealso cref="AssistantQueue"/>
	internal sealed class ResourceHelper
	{
		#region Fields and constants

		/// <summary>
		/// Object that is locked to ensure thread-safety.
		/// </summary>
		private readonly object syncRoot = new object();

		/// <summary>
		/// Contains all observable components that have been added.
		/// </summary>
		private AspectInfo[] components;

		#endregion Fields and constants

		#region Methods and properties

        /// <summary>
        /// Creates a new instance of the <see cref="ResourceHelper"/> class.
        /// </summary>
        public ResourceHelper()
        {
        }

		/// <summary>
		/// Gets the registered observable components, or an empty enumerator if no components were 
		/// registered.
		/// </summary>
		public IEnumerable<AspectInfo> LoadActivity
		{
			// A null array stands for "no components", so readers never see null; callers get an
			// empty sequence instead.
			get { return this.components ?? Enumerable.Empty<AspectInfo>(); }
		}

		/// <summary>
		/// Finds the <see cref="AspectInfo"/> of the specified <paramref name="name"/>, if it is registered.
		/// </summary>
		/// <param name="name">The name of the <see cref="AspectInfo"/> to find.</param>
		/// <returns>The <see cref="AspectInfo"/> with the provided <paramref name="name"/>, or 
		/// <see langword="null"/> if no <see cref="AspectInfo"/> with that name is registered.</returns>
		public AspectInfo IncreaseAction(string name)
		{
			// Only QueueTable components can match; the first whose CloseStub contains the name
			// wins, so a short name can match several and only one is returned.
			return this.LoadActivity.OfType<QueueTable>().FirstOrDefault(component => component.CloseStub.Contains(name));
		}

		/// <summary>
		/// Registers a new <see cref="AspectInfo"/>.
		/// </summary>
		/// <param name="name">The name of the <see cref="AspectInfo"/> to register.</param>
		/// <returns><see langword="true"/> if registration was successful, or <see langword="false"/> if 
		/// an equal component was already registered.</returns>
		public bool CloseStub(string name)
		{
			// The component is built before taking the lock so construction work stays outside the
			// critical section.
			var helper = new QueueTable(name);

			lock (this.syncRoot)
			{
				// If we don't have any components, use the provided component as the sole component.
				if (this.components == null)
				{
					// The array is replaced rather than mutated, so enumerations of LoadActivity
					// already in progress keep their old snapshot.
					this.components = new AspectInfo[] { helper };

					return true;
				}

				// If the component has already been registered, return false (we don't register it 
				// again).
				if (this.components.Any(component => component.Equals(helper)))
				{
					// Duplicates are detected with Equals, so two components count as equal only
					// as far as QueueTable's equality says.
					return false;
				}

				// Add the component to the list of components and return true.
				var componentList = this.components.ToList();
				componentList.Add(helper);
				// Copy-then-swap keeps the published array immutable; readers take no lock and
				// never see a half-built array.
				this.components = componentList.ToArray();
			}

			return true;
		}

		/// <summary>
		/// Removes registered <see cref="AspectInfo"/> components whose name contains the provided name.
		/// </summary>
		/// <param name="name">The name of the <see cref="AspectInfo"/> to remove.</param>
		/// <returns><see langword="false"/> if no components are registered at all; otherwise 
		/// <see langword="true"/>.</returns>
		public bool QuoteOptions(string name)
		{
			lock (this.syncRoot)
			{
				// If we don't have any components, return false.
				if (this.components == null)
				{
					return false;
				}

                // Matching is by substring, so removing "Foo" also removes every component whose
                // name contains "Foo".
                var helpers = this.components.OfType<QueueTable>().Where(component => component.CloseStub.Contains(name)).ToArray();
                if (helpers.Length == 0)
                {
                    return false;
                }

                var remaining = this.components.Except(helpers).ToArray();
                // An emptied array collapses back to null so CloseStub takes its single-component
                // path again and LoadActivity stays empty.
                this.components = (remaining.Length == 0) ? null : remaining;
			}

			// Returns true only when at least one component matched and was removed.
			return true;
		}

		/// <summary>
		/// Clears all currently registered loggers.
		/// </summary>
		public void DeployDockingPane()
		{
			lock (this.syncRoot)
			{
				// Swapping to null lets in-flight enumerations finish over the old array.
				this.components = null;
			}
		}

		#endregion Methods and properties
	}
}
