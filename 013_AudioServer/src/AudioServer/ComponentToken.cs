/*
 * Declares an abstract bus feed point function that passes every constructor argument unchanged to
 * its base and leaves the integer OpenOptions to each subclass.
 */
namespace AudioServer
{
	using PRIRORA.AudioServer.Common.ProcessingBlockLib;
	using PRIRORA.NetworkTypes;

	internal abstract class ComponentToken : BusFeedPointFunction
	{
		public abstract int OpenOptions { get; }

		#region Constructors
		protected ComponentToken(string name, AssignerRegularity regularity, int column, int row, BusFeedPoint feedPoint, IHasConfigurableFeed configurableFeed)
			: base(name, regularity, column, row, feedPoint, configurableFeed)
		{
		}
		#endregion
	}
}
