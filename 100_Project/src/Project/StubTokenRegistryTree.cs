using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
	/// <summary>
	/// Little bits and pieces to support client type vs data types etc.
	/// </summary>
	public static class StubTokenRegistryTree
	{
		/// <summary>
		/// the LocalAudioServerProxy's name
		/// </summary>
		public const string urlList = "LocalAudioServer1";

		/// <summary>
		/// the LocalFrontPanel's name
		/// </summary>
		public const string cancelInitialized = "LocalFrontPanel1";

		/// <summary>
		/// Is this the client associated with local instances of PRIRORA
		/// </summary>
		public static bool DetachBookmark(this ProxyClientDetails client) => object.Equals(client.TagName, urlList) || object.Equals(client.TagName, cancelInitialized);

        /// <summary>
        /// Does this client require a comms channel from PRIRORA
        /// </summary>
        public static bool JoinAspect(this ProxyClientDetails client) => (client.Type == ComponentType.AudioServer) || (client.Type == ComponentType.FrontPanel);
    }
}
