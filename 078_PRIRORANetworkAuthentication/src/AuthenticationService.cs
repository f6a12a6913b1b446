/*
 * Runs a per-session WCF service through which network components register, unregister and query
 * their authentication state, all of which lives in the AuthenticationDatabase singleton. Every
 * operation except AuthenticationVersion first compares the IP address the caller claims with the
 * one GetCallersIpAddress returns. On a mismatch it records the bad address and returns a neutral
 * value: false, null or nothing. The componentType string is then parsed into NetworkComponentType
 * before the database is consulted. Each method sets a thread debug name and clears it in finally.
 * Every operation other than AuthenticationVersion traces any exception and rethrows it only when
 * ProcessUtil.UnhandledExceptionsTerminateProcess is set.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.UtilsLib;
using System;
using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.NetworkAuthentication
{
    /// <summary>
    /// WCF creates one service instance per client session; shared state lives in static members
    /// and the database singleton, not in the instance.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AuthenticationService : KeepAliveService, IAuthenticationService
    {
        /// <summary>
        /// Being a const, this value is embedded at build time in any assembly that references it,
        /// while AuthenticationVersion reports it at run time.
        /// </summary>
        public const int CurrentVersion = 8;

        /// <summary>
        /// Static, so one trace source serves every session instance.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AuthenticationService");

        /// <summary>
        /// Has no catch block; it only returns the constant, so the try/finally exists just to set
        /// and clear the debug name.
        /// </summary>
        public int AuthenticationVersion()
        {
            try
            {
                // Paired with ClearDebugName in finally so the name is removed even on early
                // return or exception.
                ThreadManager.AddAndSetDebugName("AuthenticationService.AuthenticationVersion");
                return CurrentVersion;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void Subscribe(string ipAddress, string componentType)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AuthenticationService.Subscribe");
                // This runs before the IP check, so the operation context is stored even for
                // callers whose claimed address is then rejected.
                AuthenticationDatabase.Instance.StoreOperationContext(ipAddress, componentType);
                if (CheckForBadIpAddress("Subscribe", ipAddress, componentType))
                {
                    // A rejected caller gets no error; the call returns as if it had succeeded.
                    return;
                }
                NetworkComponentType type;
                // Enum.TryParse is case-sensitive by default and also accepts numeric strings, so
                // "7" parses even if no member has that value; a name with different casing fails
                // and nothing is subscribed.
                if ( Enum.TryParse(componentType, out type) )
                {
                    // Session id 0 is used here, so Subscribe(ip, type) reaches the database the
                    // same way as SubscribeWithSessionId(ip, type, 0).
                    AuthenticationDatabase.Instance.Subscribe(ipAddress,  type, 0);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"Subscribe: Failed with {e}");
                // When the flag is false, the exception is swallowed and the caller sees a normal
                // return.
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private bool CheckForBadIpAddress(string call, string ipAddress, string componentType)
        {
            var callerIpAddress = GetCallersIpAddress();
            if ( ipAddress != callerIpAddress )
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CheckForBadIpAddress: {0}: IP address mismatch. Passed {1} from {2}", call, ipAddress, callerIpAddress);
                NetworkComponentType type;
                // The bad address is stored only if componentType parses; with an unparseable type
                // the method still returns true but records nothing.
                if ( Enum.TryParse(componentType, out type) )
                {
                    // Keyed by the caller's real address and type, with the claimed address stored
                    // alongside.
                    AuthenticationDatabase.Instance.SetBadIpAddress(callerIpAddress, type, ipAddress);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false for a rejected caller, an unparseable componentType or a swallowed
        /// exception, so callers cannot tell these apart from an invalid key.
        /// </summary>
        public bool CheckKeyValidity(string ipAddress, string componentType, int key)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AuthenticationService.CheckKeyValidity");
                if ( CheckForBadIpAddress("CheckKeyValidity", ipAddress, componentType) )
                {
                    return false;
                }

                NetworkComponentType type;
                if ( Enum.TryParse(componentType, out type) )
                {
                    return AuthenticationDatabase.Instance.CheckKeyValidity(ipAddress, type, key);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"CheckKeyValidity: Failed with {e}");
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            // Reached only when componentType fails to parse or an exception was swallowed.
            return false;
        }

        /// <summary>
        /// A rejected caller, an unknown componentType or a swallowed exception all yield false,
        /// the same value as a genuine "not needed" answer from IsPasswordNeeded.
        /// </summary>
        public bool IsPasswordRequired(string ipAddress, string componentType)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AuthenticationService.IsPasswordRequired");
                if ( CheckForBadIpAddress("IsPasswordRequired", ipAddress, componentType) )
                {
                    return false;
                }

                NetworkComponentType type;
                if ( Enum.TryParse(componentType, out type) )
                {
                    return AuthenticationDatabase.Instance.IsPasswordNeeded(ipAddress, type);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"IsPasswordRequired: Failed with {e}");
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// Null covers rejection, a parse failure and a swallowed exception, in addition to any
        /// null the database itself returns.
        /// </summary>
        public int? GetKeyForIpAddress(string ipAddress, string componentType)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AuthenticationService.GetKeyForIpAddress");
                if ( CheckForBadIpAddress("GetKeyForIpAddress", ipAddress, componentType) )
                {
                    return null;
                }

                NetworkComponentType type;
                if ( Enum.TryParse(componentType, out type) )
                {
                    return AuthenticationDatabase.Instance.GetKeyForIpAddress(ipAddress, type);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"GetKeyForIpAddress: Failed with {e}");
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return null;
        }

        /// <summary>
        /// The password is handed to the database unchanged, and none of this method's trace
        /// messages include it.
        /// </summary>
        public int? GetKeyForIpAddressWithPassword(string ipAddress, string componentType, string password)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AuthenticationService.GetKeyForIpAddressWithPassword");
                if ( CheckForBadIpAddress("GetKeyForIpAddressWithPassword", ipAddress, componentType) )
                {
                    return null;
                }

                NetworkComponentType type;
                if ( Enum.TryParse(componentType, out type) )
                {
                    return AuthenticationDatabase.Instance.GetKeyForIpAddressWithPassword(ipAddress, type, password);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"GetKeyForIpAddressWithPassword: Failed with {e}");
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return null;
        }

        /// <summary>
        /// The result comes from the database comparison; every failure path here returns false.
        /// </summary>
        public bool CheckPasswordValidity(string ipAddress, string componentType, string password)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AuthenticationService.CheckPasswordValidity");
                if ( CheckForBadIpAddress("CheckPasswordValidity", ipAddress, componentType) )
                {
                    return false;
                }

                NetworkComponentType type;
                if ( Enum.TryParse(componentType, out type) )
                {
                    return AuthenticationDatabase.Instance.CheckPasswordValidity(ipAddress, type, password);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"CheckPasswordValidity: Failed with {e}");
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// componentType is used only by the IP check and the bad-address record, because the
        /// database answer is one global setting with no per-address or per-type argument.
        /// </summary>
        public bool AreRemoteConnectionsAllowed(string ipAddress, string componentType)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AuthenticationService.AreRemoteConnectionsAllowed");
                if ( CheckForBadIpAddress("AreRemoteConnectionsAllowed", ipAddress, componentType) )
                {
                    return false;
                }
                return AuthenticationDatabase.Instance.RemoteConnectionsAllowed();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"AreRemoteConnectionsAllowed: Failed with {e}");
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// Null is returned for rejection, an unparseable type or a swallowed exception, as well as
        /// for any null from the database.
        /// </summary>
        public int? GetConnectionIndex(string ipAddress, string componentType)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AuthenticationService.GetConnectionIndex");
                if ( CheckForBadIpAddress("GetConnectionIndex", ipAddress, componentType) )
                {
                    return null;
                }
                NetworkComponentType type;
                if ( Enum.TryParse(componentType, out type) )
                {
                    return AuthenticationDatabase.Instance.GetConnectionIndex(ipAddress, type);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"GetConnectionIndex: Failed with {e}");
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return null;
        }

        /// <summary>
        /// Identical to Subscribe except that the caller's sessionId is passed to the database
        /// instead of 0.
        /// </summary>
        public void SubscribeWithSessionId(string ipAddress, string componentType, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AuthenticationService.SubscribeWithSessionId");
                AuthenticationDatabase.Instance.StoreOperationContext(ipAddress, componentType);
                if (CheckForBadIpAddress("SubscribeWithSessionId", ipAddress, componentType))
                {
                    return;
                }
                NetworkComponentType type;
                if ( Enum.TryParse(componentType, out type) )
                {
                    AuthenticationDatabase.Instance.Subscribe(ipAddress, type, sessionId);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"SubscribeWithSessionId: Failed with {e}");
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void Unsubscribe(string ipAddress, string componentType)
        {
            try
            {
                // Unlike the two subscribe methods, this does not call StoreOperationContext
                // before the IP check.
                ThreadManager.AddAndSetDebugName("AuthenticationService.Unsubscribe");
                if ( CheckForBadIpAddress("Unsubscribe", ipAddress, componentType) )
                {
                    return;
                }
                NetworkComponentType type;
                if ( Enum.TryParse(componentType, out type) )
                {
                    AuthenticationDatabase.Instance.Unsubscribe(ipAddress, type);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"Unsubscribe: Failed with {e}");
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The answer comes straight from AreWeKnownAbout; false is also returned on every failure
        /// path.
        /// </summary>
        public bool CheckWeAreKnownAbout(string ipAddress, string componentType)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AuthenticationService.CheckWeAreKnownAbout");
                if ( CheckForBadIpAddress("CheckWeAreKnownAbout", ipAddress, componentType) )
                {
                    return false;
                }
                NetworkComponentType type;
                if ( Enum.TryParse(componentType, out type) )
                {
                    return AuthenticationDatabase.Instance.AreWeKnownAbout(ipAddress, type);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"CheckWeAreKnownAbout: Failed with {e}");
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }


    }
}
