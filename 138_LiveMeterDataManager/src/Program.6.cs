/*
 * Entry point: one static service instance is built when Program is first used, and Main passes
 * the command-line arguments to its Main.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.TalbeVik;
using System.Net.Sockets;
using MeterDataManager;

namespace LiveMeterDataManager
{
    class Program
    {
        static readonly LiveMeterDataManagerService service = new LiveMeterDataManagerService();
        static void Main(string[] args) { Program.service.Main(args); }
    }
}
