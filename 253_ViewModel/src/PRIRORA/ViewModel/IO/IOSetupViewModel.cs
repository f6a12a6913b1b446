/*
 * Groups the local, MADI and Blacklight configuration singletons for I/O setup and connects them
 * in that order; every instance shares the same three objects.
 */
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO
{
	public class IoSetupViewModel : UIFramework.ViewModel
	{
		#region Construction

		public IoSetupViewModel()
		{
		}

		#endregion
		#region Fields
		#endregion
		#region Properties

		public LocalIOViewModel LocalIO { get { return LocalIOViewModel.Instance; } }

		public MadiConfigurationViewModel MadiConfiguration { get { return MadiConfigurationViewModel.Instance; } }

		public BlacklightConfigurationViewModel BlacklightConfiguration { get { return BlacklightConfigurationViewModel.Instance; } }

		#endregion
		#region Functions

		public void ConnectToServer()
		{
			LocalIO.ConnectToServer();
			MadiConfiguration.ConnectToServer();
			BlacklightConfiguration.ConnectToServer();
		}

		#endregion
	}
}
