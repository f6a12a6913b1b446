/*
 * When run, recursively deletes the working folder named after the proxy client's DataName.
 */
namespace Project {
	internal class MenuScope : IconStream {
		private readonly ControlManager propStoreLength;
		public MenuScope(IconStream parent, string jobName, ControlManager proxy)
			: base(parent, jobName) {
			propStoreLength = proxy;
		}

		protected override void UpdatePath() {
			string clientWorkingFololder = System.IO.Path.Combine(Utils.BitmapEventArgsAspectToken.UncheckEmulator, propStoreLength.Details.DataName);
			// A missing folder is skipped without error.
			if(System.IO.Directory.Exists(clientWorkingFololder))
				System.IO.Directory.Delete(clientWorkingFololder, true);
        }
    }
}
