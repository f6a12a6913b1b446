using System;


namespace PRIRORA.DanteDotNet
{

	/// <summary>
	/// Holds a callback and the context supplied to it.
	/// </summary>
	internal sealed class CallbackState : IDisposable
	{
		#region Fields

		/// <summary>
		/// Gets the callback.
		/// </summary>
		private Action action;

		/// <summary>
		/// Gets the callback context supplied to the method.
		/// </summary>
		private object context;

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CallbackState"/> class.
		/// </summary>
		/// <param name="action">An action to invoke.</param>
		/// <param name="context">The callback context.</param>
		public CallbackState(Action action, object context)
		{
			this.Action = action;
			this.Context = context;
		}

		#endregion


		#region Methods

		/// <summary>
		/// Releases the callback and its context.
		/// </summary>
		public void Dispose()
		{
			// Only the managed path exists; there is no finaliser, so nothing is released unless
			// Dispose is called.
			this.Dispose(true);
		}

		/// <summary>
		/// Releases the callback and its context when managed resources are released.
		/// </summary>
		/// <param name="releaseManagedResources">
		/// <c>true</c> to release the callback and its context; otherwise <c>false</c>.
		/// </param>
		private void Dispose(bool releaseManagedResources)
		{
			// Dropping both references lets the callback target and context be collected even
			// while this holder is still reachable.
			if (releaseManagedResources)
			{
				// After disposal Action is null, so callers must check it before invoking.
				this.Action = null;
				this.Context = null;
			}
		}

		#endregion


		#region Properties

		/// <summary>
		/// Gets the callback.
		/// </summary>
		/// <value>
		/// An action to invoke.
		/// </value>
		public Action Action
		{
			get
			{
				return this.action;
			}

			private set
			{
				this.action = value;
			}
		}

		/// <summary>
		/// Gets the callback context supplied to the method.
		/// </summary>
		/// <value>
		/// The callback context.
		/// </value>
		public object Context
		{
			get
			{
				return this.context;
			}

			private set
			{
				this.context = value;
			}
		}

		#endregion

	}

}
