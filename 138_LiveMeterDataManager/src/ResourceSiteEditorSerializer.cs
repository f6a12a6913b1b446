/*
 * Sets up the live meter data manager as a console app built on the base console app. It adds init
 * parameters for telnet access, network adapter detection, network database discovery, start
 * sequencer registration and memory limits, then appends two init elements to the main init
 * section. The first element creates a meter data forwarder and keeps it in a static field. The
 * second builds the meter data manager assigner from that forwarder and sets it as the base
 * Assigner, so the two must run in that order.
 */
using RalneRen = PRIRORA.RalneRen;
using RalneRenAppInit = PRIRORA.RalneRen.AppInit;
using PriroraNetworkDatabase = PRIRORA.NetworkDatabaseLib;
using PriroraNetworkUtilsPlatform = PRIRORA.NetworkUtils.Platform;
using TalbeVik = PRIRORA.TalbeVik;
using MD = PRIRORA.MeterDataManager;
using AL = PRIRORA.AssignerLib;

namespace LiveMeterDataManager
{
    internal class ResourceSiteEditorSerializer : RalneRenAppInit.PriroraConsoleApp
    {
        /// <summary>
        /// Written by the "Meter Data Forwarder" init element and read by the "Assigner" element;
        /// it stays null until the first of them has run.
        /// </summary>
        private static PRIRORA.MeterDataManager.MeterDataForwarder containerDisposed;

        public ResourceSiteEditorSerializer()
            :
            base()
        {
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            SearchBookmark(base.GetConsoleAppMainInitSection());
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            // The main telnet server is required
            base.InitParameters.AddParameter("AddConsoleInitSections.HasTelnetAccessControl", (bool)true);
            base.InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMeterDataManager");
            base.InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", (int)2327);
            base.InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", (bool)true);

            base.InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", PriroraNetworkUtilsPlatform.DetectionScope.NotSet);
            base.InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", PriroraNetworkDatabase.NetworkComponentType.DemandResponseResourceController);

            base.InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveMeterDataManager");
            base.InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            long garbageTestMaximumMemoryUse = 300L * 1024L * 1024L; // 300MB
            long garbageTestHighMemoryUse = (long)(250L * 1024L * 1024L); // 250MB
            // The normal threshold is 85% of the high one: 262144000 * 0.85 = 222822400 bytes,
            // with the fraction dropped by the cast.
            long garbageTestNormalMemoryUse = (long)(garbageTestHighMemoryUse * 0.850); // 213 MB

            base.InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", garbageTestMaximumMemoryUse);
            base.InitParameters.AddParameter("GarbageTest.HighMemoryUse", garbageTestHighMemoryUse);
            base.InitParameters.AddParameter("GarbageTest.NormalMemoryUse", garbageTestNormalMemoryUse);
        }

        private void SearchBookmark(TalbeVik.InitSection active)
        {
            // AddLast puts this element after anything already in the main section and ahead of
            // the Assigner element added next, which needs the forwarder it creates.
            active.AddLast(base.CreateInitElement("Meter Data Forwarder", delegate (TalbeVik.InitParameters p) { containerDisposed = new MD.MeterDataForwarder(); }));
            active.AddLast(base.CreateInitElement("Assigner", delegate (TalbeVik.InitParameters p) { ProcessDialog(p); }));
        }

        private void ProcessDialog(TalbeVik.InitParameters p)
        {
            // If this ran before the forwarder element, the assigner would get a null forwarder.
            base.Assigner = new MD.MeterDataManagerAssigner( containerDisposed);
        }

    }
}
