/*
 * Provides a base manager whose ShowDevice turns down every settings object of any type.
 */
namespace IOActionManagement
{
	internal abstract class ReferenceProvider<TAction, TArgs>
		:
		DirectorySite<TAction, TArgs>
	{
		#region Private

		#endregion Private

		#region Construction, destruction

		ReferenceProvider()
		{
		}

		#endregion Construction, destruction

		public override bool ShowDevice(TArgs parameters) { return false; }
	}
}
