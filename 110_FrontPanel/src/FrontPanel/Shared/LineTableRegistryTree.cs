/*
 * Singleton surface-id provider whose every method forwards directly to
 * NetworkConnectionManager.Instance, so it holds no state of its own.
 */
using System;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;


namespace FrontPanel.Shared
{
    /// <summary>
    /// A singleton that connects to the NetworkConnectionManager.Instance and provides both the GetSurfaceId and GetSurfaceIdCallback methods
    /// </summary>
    public class LineTableRegistryTree : Singleton<LineTableRegistryTree>, IProvidesSurfaceId
    {
        #region CONSTRUCTORS
        public LineTableRegistryTree() { }
        #endregion

        public SurfaceId? GetSurfaceId()
        {
            return NetworkConnectionManager.Instance.GetSurfaceId();
        }

        /// <summary>
        /// Returns whatever the manager returns immediately, passing the callback and its state
        /// through unchanged.
        /// </summary>
        public SurfaceId? GetSurfaceIdCallback(Action<object, SurfaceId?> callbackAction, object callbackState)
        {
            return NetworkConnectionManager.Instance.GetSurfaceIdCallback(callbackAction, callbackState);
        }

        /// <summary>
        /// Same forwarding as GetSurfaceIdCallback but with no return value, so results reach the
        /// caller only through the callback.
        /// </summary>
        public void GetSurfaceIdCallbackAlways(Action<object, SurfaceId?> callbackAction, object callbackState)
        {
            NetworkConnectionManager.Instance.GetSurfaceIdCallbackAlways(callbackAction, callbackState);
        }
    }
}
