/*
 * Hosts three meter data services and keeps their open state in line with the machine's rank and
 * the console's connectivity mode. The constructor builds the services, subscribes to each one's
 * endpoints-changed event, wraps them in managed hosts (raw data and forwarder over unsecured TCP,
 * distributor over an unsecured named pipe), applies the initial states and registers a diagnostic
 * command. UpdateServiceStates runs at construction and on every connectivity mode change, and
 * ServicesStateChanged fires after each run. Endpoint changes from any service are merged into one
 * set and republished through MeterDataEndpointsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using MeterDataManager;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.MeterDataManager.Services;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterDataManager;

public sealed class MeterDataEndpointServicesManager : Singleton<MeterDataEndpointServicesManager>
{
    /// <summary>
    /// Column layout for the Services Show command: one row per service with its name, open and
    /// available flags, and its endpoints joined by commas.
    /// </summary>
    private static readonly Tabulator<(
        string Name,
        bool IsOpen,
        bool IsAvailable,
        string MeterDataEndpoints)>
        servicesTabulator = new(
        new ColumnDefinition<(string Name, bool IsOpen, bool IsAvailable, string MeterDataEndpoints)>(
            "Name",
            static x => x.Name),
        new ColumnDefinition<(string Name, bool IsOpen, bool IsAvailable, string MeterDataEndpoints)>(
            "Is Open",
            static x => x.IsOpen),
        new ColumnDefinition<(string Name, bool IsOpen, bool IsAvailable, string MeterDataEndpoints)>(
            "Is Available",
            static x => x.IsAvailable),
        new ColumnDefinition<(string Name, bool IsOpen, bool IsAvailable, string MeterDataEndpoints)>(
            "Meter data endpoints",
            static x => x.MeterDataEndpoints));

    private MeterDataEndpointService[] endpointServices;

    private SingletonManagedService<IRawMeterDataService>                rawMeterDataManagedService;
    private SingletonManagedService<IMeterDataForwarderService>          forwarderManagedService;
    private SingletonManagedService<IMeterDataDistributorService>        distributorManagedService;

    private RawMeterDataService        rawMeterDataService;
    private MeterDataForwarderService  meterDataForwarderService;
    private MeterDataDistributorService  meterDataDistributorService;

    /// <summary>
    /// Reports false until the managed service has been created.
    /// </summary>
    internal bool IsRawMeterDataServiceOpen => rawMeterDataManagedService?.ServiceOpen ?? false;

    internal event EventHandler<MeterDataEndpointsChangedEventArgs> MeterDataEndpointsChanged;
    internal event EventHandler ServicesStateChanged;

    /// <summary>
    /// Order matters: the managed hosts must exist before InitialiseServiceStates reads and opens
    /// them.
    /// </summary>
    public MeterDataEndpointServicesManager()
    {
        CreateServices();

        InitialiseServiceStates();

        RegisterCommands();
    }

    private void InitialiseServiceStates()
    {
        // Subscribing before the first update means a mode change arriving after it triggers
        // another update.
        Singleton<ConnectivityModeListener>.Instance.ConnectivityModeChanged += OnConnectivityModeChanged;

        UpdateServiceStates();
    }

    private void UpdateServiceStates()
    {
        // The distributor is opened whenever it is closed, whatever the rank or mode; this method
        // never closes it.
        if (!distributorManagedService.ServiceOpen)
        {
            distributorManagedService.OpenService();
        }

        MachineRank machineRank = NetworkGroupManager.Instance.GetMachineRank();

        // Only main and backup machines host the forwarder; any other rank closes it if it is
        // open.
        bool shouldForwarderBeOpen = machineRank == MachineRank.Main || machineRank == MachineRank.Backup;

        bool   forwarderOpen         = forwarderManagedService.ServiceOpen;
        if (shouldForwarderBeOpen)
        {
            if (!forwarderOpen)
            {
                forwarderManagedService.OpenService();
            }
        }
        else if (forwarderOpen)
        {
            forwarderManagedService.CloseService();
        }

        // Raw meter data also needs the MainSurface connectivity mode, so a main machine in any
        // other mode keeps the forwarder open but closes raw data.
        bool shouldRawMeterDataBeOpen = (machineRank == MachineRank.Main || machineRank == MachineRank.Backup) && Singleton<ConnectivityModeListener>.Instance.ConnectivityMode == ConnectivityMode.MainSurface;

        bool   rawMeterDataOpen         = rawMeterDataManagedService.ServiceOpen;
        if (shouldRawMeterDataBeOpen)
        {
            if (!rawMeterDataOpen)
            {
                rawMeterDataManagedService.OpenService();
            }
        }
        else if (rawMeterDataOpen)
        {
            rawMeterDataManagedService.CloseService();
        }

        // Raised after every run, even when no service changed state.
        ServicesStateChanged?.Invoke(this, EventArgs.Empty);
    }

    private void CreateServices()
    {
        rawMeterDataService = new RawMeterDataService();
        meterDataForwarderService = new MeterDataForwarderService();
        meterDataDistributorService = new();

        endpointServices = new MeterDataEndpointService[] { rawMeterDataService, meterDataForwarderService, meterDataDistributorService };

        foreach (MeterDataEndpointService endpointService in endpointServices)
        {
            endpointService.MeterDataEndpointsChanged += OnMeterDataEndpointsChanged;
        }

        // Security mode None means these endpoints use no transport authentication or encryption.
        rawMeterDataManagedService = new SingletonManagedService<IRawMeterDataService>(rawMeterDataService, new Binding[] { new NetTcpBinding()
                                                                                  {
                                                                                      Security = { Mode = SecurityMode.None }
                                                                                  } });
        forwarderManagedService = new SingletonManagedService<IMeterDataForwarderService>(meterDataForwarderService, new Binding[] { new NetTcpBinding()
                                                                                    {
                                                                                        Security = { Mode = SecurityMode.None }
                                                                                    } });
        distributorManagedService = new SingletonManagedService<IMeterDataDistributorService>(meterDataDistributorService, new Binding[] { new NetNamedPipeBinding
                                                                                   {
                                                                                       Security = { Mode = NetNamedPipeSecurityMode.None }
                                                                                   } });
    }
    private void OnMeterDataEndpointsChanged(object sender, EventArgs e)
    {
        // Rebuilds the union of all three services' endpoints on any change, so subscribers always
        // get the complete set rather than a delta, and an endpoint listed by two services appears
        // once.
        HashSet<string> endpoints = endpointServices.SelectMany((MeterDataEndpointService service) => service.EndpointsForMeterData).ToHashSet();

        MeterDataEndpointsChanged?.Invoke(this, new(endpoints));
    }

    private void RegisterCommands()
    {
        // Adds a Services level holding a Show command to the shared command interpreter.
        CmdLevel cmdLevel = new CmdLevel("Services", "Meter data endpoint services diagnostics");
        cmdLevel.AddCmd(new Cmd("Show", "Show services", ShowServices));
        Singleton<Interp>.Instance.AddCmd(cmdLevel);
    }
    private void ShowServices(UserArgumentValues arguments)
    {
        // Any failure while gathering or formatting rows is printed to the console instead of
        // reaching the interpreter.
        try
        {
            var items = new[]
            {
                (
                    Name: "RawMeterDataService",
                    rawMeterDataManagedService.ServiceOpen,
                    rawMeterDataManagedService.ServiceAvailable,
                    string.Join(", ", rawMeterDataService.EndpointsForMeterData)
                ),
                (
                    Name: "MeterDataForwarderService",
                    forwarderManagedService.ServiceOpen,
                    forwarderManagedService.ServiceAvailable,
                    string.Join(", ", meterDataForwarderService.EndpointsForMeterData)
                ),
                (
                    Name: "MeterDataDistributorService",
                    distributorManagedService.ServiceOpen,
                    distributorManagedService.ServiceAvailable,
                    string.Join(", ", meterDataDistributorService.EndpointsForMeterData)
                )
            };

            Console.WriteLine(servicesTabulator.Tabulate(items));
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }
    private void OnConnectivityModeChanged(object sender, EventArgs e)
    {
        // Each connectivity mode change re-evaluates all three services, reading the machine rank
        // again as well.
        UpdateServiceStates();
    }
}
