namespace AudioServer
{
	using System;
	using PRIRORA.AudioServer.Common.ProcessingBlockLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// Holds the feed point function of a processing bus feed.
	/// </summary>
	internal class DeploymentScope
	{
		/// <summary>
		/// Set exactly once, either by the public constructor or later by a derived class through
		/// ChangeControl.
		/// </summary>
		private PathBusFeedPointFunction feedPointFunction;

		/// <summary>
		/// Constructor to use when the feed point function is set later.
		/// </summary>
		protected DeploymentScope()
		{
			this.feedPointFunction = null;
		}

		public DeploymentScope(String name, AssignerRegularity regularity, int column, int row, BusFeedPoint feedPoint, BuilderInvoker path, IHasConfigurableFeed configurableFeed)
			: this()
		{
			this.ChangeControl(new PathBusFeedPointFunction(name, regularity, column, row, feedPoint, configurableFeed, path));
		}

		/// <summary>
		/// Throws if read before the feed point function has been set.
		/// </summary>
		public virtual int RebuildStream
		{
			get { return this.feedPointFunction.OpenOptions; }
		}

		public PathBusFeedPointFunction PublishVector
		{
			get { return this.feedPointFunction; }
		}

		/// <summary>
		/// A second call fails the assert and keeps the first function.
		/// </summary>
		protected void ChangeControl(PathBusFeedPointFunction function)
		{
			if (this.feedPointFunction is { })
			{
				PriroraAssert.Assert(false, "Attempt to set SwitchablePathBusFeed.m_feedPointFunction more than once.");
			}
			else
			{
				this.feedPointFunction = function;
			}
		}
	}
}
