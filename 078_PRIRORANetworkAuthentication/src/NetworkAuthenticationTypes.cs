using System;
using System.ServiceModel;

using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkServiceManagerLib;

namespace PRIRORA.NetworkAuthentication
{
	/// <summary>
	/// Arguments for when a password is required
	/// </summary>
	public class PasswordNeededEventArgs : EventArgs
	{
        #region Constructor, destructor and initialisers
		
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ipAddress">The IP address of the remote client</param>
        /// <param name="componentType">The type of client</param>
		public PasswordNeededEventArgs(string ipAddress, NetworkComponentType componentType)
		{
            IpAddress = ipAddress;
            ComponentType = componentType;
		}
        #endregion

        #region Public properties

		/// <summary>
		/// The IP address of the remote client
		/// </summary>
		public string IpAddress { get; private set; }
		
        /// <summary>
		/// The type of the requesting client
		/// </summary>
		public NetworkComponentType ComponentType { get; private set; }

        #endregion
    }

	#region Interface for the authentication service

	/// <summary>
	/// Interface which defines the authentication service
	/// </summary>
	[ServiceContract(Namespace="http://PRIRORA.AuthenticationService", CallbackContract=typeof(IAuthenticationServiceCallback))]
	public interface IAuthenticationService : PRIRORA.NetworkUtils.Platform.IKeepAlive
	{
        /// <summary>
        /// Gets the current authentication code version
        /// </summary>
        /// <returns>The authentication code version</returns>
		[OperationContract]
		int AuthenticationVersion();

        /// <summary>
        /// Subscribes the client to authentication change events
        /// </summary>
        /// <param name="ipAddress">         The IP address of the remote client</param>
        /// <param name="componentType">     The type of client</param>
        [OperationContract]
		void Subscribe(string ipAddress, string componentType);
        
        /// <summary>
		/// Checks the validity of the connection key
		/// </summary>
		/// <param name="ipAddress">     The ip address of the remote client</param>
		/// <param name="componentType"> The type of remote client</param>
		/// <param name="key">           The key being sent by the client</param>
		[OperationContract]
		bool CheckKeyValidity(string ipAddress, string componentType, int key);
        
        /// <summary>
        /// Does this server require a password?
        /// </summary>
        /// <param name="ipAddress">     The ip of the remote client</param>
        /// <param name="componentType"> The type of remote client</param>
        /// <returns>Is a password required?</returns>
		[OperationContract]
		bool IsPasswordRequired(string ipAddress, string componentType);

        /// <summary>
        /// Gets the key for this IP address and client type, if one exists
        /// </summary>
        /// <param name="ipAddress">     The IP address</param>
        /// <param name="componentType"> The type of the client</param>
        /// <returns>The key</returns>
		[OperationContract]
		int? GetKeyForIpAddress(string ipAddress, string componentType);
		
		/// <summary>
		/// Gets the permanent connection key.
		/// </summary>
		/// <param name="ipAddress">            The IP address of the requesting client</param>
		/// <param name="networkComponentType"> The network component type</param>
		/// <param name="password">             The password</param>
		/// <returns>The permanent connection key</returns>
		[OperationContract]
		int? GetKeyForIpAddressWithPassword(string ipAddress, string networkComponentType, string password);

		/// <summary>
		/// Checks the password validity.
		/// </summary>
		/// <param name="ipAddress">     The IP address of the requesting client</param>
		/// <param name="componentType"> The type of the requesting client</param>
		/// <param name="password">      The password</param>
		/// <returns>True if the password is valid</returns>
		[OperationContract]
		bool CheckPasswordValidity(string ipAddress, string componentType, string password);

		/// <summary>
		/// Checks that the entity is allowed to connect remotely.
		/// </summary>
		/// <param name="ipAddress">     The IP address</param>
		/// <param name="componentType"> The component type</param>
		/// <returns>True if remote connections are allowed</returns>
        [OperationContract]	
		bool AreRemoteConnectionsAllowed(string ipAddress, string componentType);
		
		/// <summary>
		/// Gets the connection index.
		/// </summary>
		/// <param name="ipAddress">     The ip address of the requesting client</param>
		/// <param name="componentType"> The type of the requesting client</param>
		/// <returns>The connection index</returns>
		[OperationContract]
		int? GetConnectionIndex(string ipAddress, string componentType);
		
		/// <summary>
		/// Subscribes the client to updates from the server, with a session ID
		/// </summary>
		/// <param name="ipAddress">     The ip address</param>
		/// <param name="componentType"> The component type</param>
		/// <param name="sessionId">     The session ID</param>
		[OperationContract]
		void SubscribeWithSessionId(string ipAddress, string componentType, int sessionId);
		
		/// <summary>
		/// Unsubscribes the client
		/// </summary>
        /// <param name="ipAddress">     The ip address</param>
        /// <param name="componentType"> The component type</param>
        [OperationContract]
		void Unsubscribe(string ipAddress, string componentType);
		
        /// <summary>
        /// Does the server know something about this client?
        /// </summary>
        /// <param name="ipAddress">     The ip address</param>
        /// <param name="componentType"> The component type</param>
        /// <returns>True if the server knows about this client (and so does not need to ask for password, etc.)</returns>
		[OperationContract]
		bool CheckWeAreKnownAbout(string ipAddress, string componentType);
	}

	/// <summary>
    /// Interface which defines the service which sends messages about connections
	/// </summary>
	[ServiceContract]
	interface IAuthenticationServiceCallback
	{
		/// <summary>
		/// Gets the version
		/// </summary>
		/// <returns>The version</returns>
		[OperationContract]
		int AuthenticationCallbackVersion();

		/// <summary>
		/// Requests disconnection from a service or client
		/// </summary>
		/// <param name="ipAddress">            The ip address.</param>
		/// <param name="networkComponentType"> The type of component.</param>
		[OperationContract]
		void PleaseDisconnect(string ipAddress, string networkComponentType); 
		
        /// <summary>
		/// Requests status from the client.  The callback service should return "OK" if the client is operating
		/// correctly, and nothing (or an error) otherwise.
		/// </summary>
		/// <param name="ipAddress">            The ip address of the requesting client</param>
		/// <param name="networkComponentType"> The type of the requesting client</param>
        /// <returns>nothing, error or "OK" depending on circumstances</returns>
		[OperationContract]
		string CheckStatus(string ipAddress, string networkComponentType);	
	}
	#endregion
}
