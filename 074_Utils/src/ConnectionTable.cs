/*
 * Holds five boolean flags as plain get/set properties on a type that derives from
 * FileSerializableObject over itself. Each flag starts false, the default for a bool field, and
 * the properties do nothing beyond reading or writing their backing field.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	public sealed class ConnectionTable : FileSerializableObject<ConnectionTable>
	{
		#region Fields

		private bool pretendOnAConsole;
		private bool showEmbeddedSetupMenus;
		private bool connectToDsp;
		private bool downloadDspCode;
		private bool allowTaCoAutoConnectAsEngineer;

		#endregion Fields


		#region Properties

		public bool PretendOnAConsole
		{
			get { return pretendOnAConsole; }
			set { pretendOnAConsole = value; }
		}

		public bool ShowEmbeddedSetupMenus
		{
			get { return showEmbeddedSetupMenus; }
			set { showEmbeddedSetupMenus = value; }
		}

		public bool ConnectToDsp
		{
			get { return connectToDsp; }
			set { connectToDsp = value; }
		}

		public bool DownloadDspCode
		{
			get { return downloadDspCode; }
			set { downloadDspCode = value; }
		}

		public bool AllowTaCoAutoConnectAsEngineer
		{
			get { return allowTaCoAutoConnectAsEngineer; }
			set { allowTaCoAutoConnectAsEngineer = value; }
		}
		#endregion Properties

	}

}
