using System;

namespace IOActionManagement
{
	/// <summary>
	/// Common base for managers that own at most one current IO action at a time, built from
	/// settings of type TArgs.
	/// </summary>
	public abstract class DirectorySite<TAction, TArgs>
		:
		IDisposable
	{
		#region Private

		#endregion Private

		#region Construction, destruction

		protected DirectorySite()
		{
		}

		/// <summary>
		/// The finalizer passes false, so overrides must not touch managed members on that path.
		/// </summary>
		~DirectorySite()
		{
			ReplaceToolbar(false);
		}

		#endregion Construction, destruction

		/// <summary>
		/// Checks if provided settings are for a supported IO action and sets up a new input/output action object with those settings,
		/// or updates the current action with them.
		/// </summary>
		/// <returns>
		/// True if the action was set up, false if it could not be set up.
		/// </returns>
		/// <exception cref="ArgumentNullException">Argument args is null.</exception>
		/// <exception cref="ArgumentException">Type of action settings in args is not supported.</exception>
		public abstract bool UncheckRegistry(TArgs args);

		/// <summary>
		/// Check if a particular IO action is supported by the manager.
		/// </summary>
		/// <returns>
		/// True if the action settings are supported, false if not.
		/// </returns>
		public abstract bool ShowDevice(TArgs settings);

		public abstract TAction SearchComponent { get; }

		/// <summary>
		/// Stops/undoes setup of an action previously set up via UncheckRegistry.
		/// </summary>
		/// <returns>
		/// False if no action was previously set up, true otherwise.
		/// </returns>
		public abstract bool SaveStub();
		#region IDisposable memebers

		/// <summary>
		/// Runs the release with dispose true and then suppresses the finalizer, so the release
		/// logic never runs a second time from the GC thread.
		/// </summary>
		public void Dispose()
		{
			ReplaceToolbar(true);
			GC.SuppressFinalize(this);
		}

		#endregion IDisposable memebers

		/// <summary>
		/// Derived objects must override this method to release resources, part of IDisposable pattern with a finalizer.<br/>
		/// Caution: Member variables must not be referenced  till after a call to base class in dispose = false in derived class overridden method!<br/>
		/// </summary>
		/// <param name="dispose">
		/// If true, Dispose() has been called and managed resources needs to be released. If false, in GC finalizer thread, work with outside cache only.
		/// </param>
		protected virtual void ReplaceToolbar(bool dispose)
		{
		}
	}
}
