/*
 * Converts service states in both directions between the .NET ServiceControllerStatus enum and the
 * library's ServiceStatus enum, pairing the seven named states one to one in a switch. The two
 * directions treat unlisted input differently: reading from a controller falls back to
 * SERVICE_NO_CHANGE, while converting back throws, so SERVICE_NO_CHANGE or any other unlisted
 * value cannot become a controller state.
 */
using System;
using System.ServiceProcess;

using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib.Platform
{
    internal static class ServiceControllerStatusExtension
    {
        public static ServiceStatus ToServiceStatus(this ServiceControllerStatus controllerStatus)
        {
            switch (controllerStatus)
            {
                case ServiceControllerStatus.Stopped:
                    return ServiceStatus.SERVICE_STOPPED;
                case ServiceControllerStatus.StartPending:
                    return ServiceStatus.SERVICE_START_PENDING;
                case ServiceControllerStatus.StopPending:
                    return ServiceStatus.SERVICE_STOP_PENDING;
                case ServiceControllerStatus.Running:
                    return ServiceStatus.SERVICE_RUNNING;
                case ServiceControllerStatus.ContinuePending:
                    return ServiceStatus.SERVICE_CONTINUE_PENDING;
                case ServiceControllerStatus.PausePending:
                    return ServiceStatus.SERVICE_PAUSE_PENDING;
                case ServiceControllerStatus.Paused:
                    return ServiceStatus.SERVICE_PAUSED;
                // Any value outside the seven listed members, such as an integer cast to the enum,
                // maps to SERVICE_NO_CHANGE instead of failing, so this direction never throws.
                default:
                    return ServiceStatus.SERVICE_NO_CHANGE;
            }
        }

        public static ServiceControllerStatus ToServiceControllerStatus(this ServiceStatus serviceStatus)
        {
            switch (serviceStatus)
            {
                case ServiceStatus.SERVICE_STOPPED:
                    return ServiceControllerStatus.Stopped;
                case ServiceStatus.SERVICE_START_PENDING:
                    return ServiceControllerStatus.StartPending;
                case ServiceStatus.SERVICE_STOP_PENDING:
                    return ServiceControllerStatus.StopPending;
                case ServiceStatus.SERVICE_RUNNING:
                    return ServiceControllerStatus.Running;
                case ServiceStatus.SERVICE_CONTINUE_PENDING:
                    return ServiceControllerStatus.ContinuePending;
                case ServiceStatus.SERVICE_PAUSE_PENDING:
                    return ServiceControllerStatus.PausePending;
                case ServiceStatus.SERVICE_PAUSED:
                    return ServiceControllerStatus.Paused;
                // This case catches SERVICE_NO_CHANGE too, so an unknown controller value passed
                // through both methods in turn ends in this exception.
                default:
                    throw new ArgumentOutOfRangeException(nameof(serviceStatus),
                        serviceStatus,
                        "Unhandled service status.");
            }
        }
    }
}
