/*
 * Pairs an Action with an arbitrary context object so both can be read back later; disposing
 * clears both references without invoking the action.
 */
using System;

namespace PRIRORA.DanteDotNet
{
	internal sealed class ActivityService : IDisposable
	{
		private Action action;

		private object context;

		public ActivityService(Action action, object context)
		{
			Action = action;
			Context = context;
		}

		public Action Action
		{
			get
			{
				return action;
			}
			private set
			{
				action = value;
			}
		}

		public object Context
		{
			get
			{
				return context;
			}
			private set
			{
				context = value;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// After construction only Dispose changes these values, and calling it again just
				// reassigns null.
				Action = null;
				Context = null;
			}
		}
	}
}
