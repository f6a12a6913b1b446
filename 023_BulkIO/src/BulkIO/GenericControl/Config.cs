/*
 * Builds assigner functions that report whether redundancy is enabled on a MADI port, naming them
 * from the port's own prefix, and supplies a base for family controllers that have no MADI port
 * ranges. Create picks a main or backup function type from the port's host index.
 * LinkBackupsToMains then gives each backup function a reference to its main, so it must run after
 * every controller in the array has its function.
 */
using System;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
    class PortFunctionNameBuilder
    {
        private readonly string suffix;

        public PortFunctionNameBuilder(string suffix)
        {
            this.suffix = suffix;
        }

        /// <summary>
        /// Primary ports get prefix plus suffix, and secondary ports get prefix, "Secondary", then
        /// suffix; any other driver type throws NotSupportedException.
        /// </summary>
        public string BuildName(MadiPortDriver port)
        {
            var prefix = port.BuildFunctionNamePrefix();

            if (port is PrimaryMadiPortDriver) return prefix + suffix;

            if (port is SecondaryMadiPortDriver) return prefix + "Secondary" + suffix;

            throw new NotSupportedException($"Unsupported port type {port.GetType()}");
        }
    }

    /// <summary>
    /// Base for families with no MADI ports: it reports zero ports per range, and both range
    /// getters throw NotSupportedException if called.
    /// </summary>
    abstract class NoMadiPortsFamilyController : BulkIOFamilyController
    {
        protected NoMadiPortsFamilyController()
            : base(null, null)
        {
        }

        public override int NumMadiPortsPerRange => 0;

        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
        {
            throw new NotSupportedException();
        }

        protected override MadiPortRangeController[] GetMadiPortRangeControllers(
            MadiPortRangeDriver[] madiPortRangeDrivers)
        {
            throw new NotSupportedException();
        }
    }

    static class RedundancyEnabledStateFunctionFactory
    {
        private static readonly PortFunctionNameBuilder nameBuilder =
            new PortFunctionNameBuilder("PortRedundancyEnabledState");

        public static RedundancyEnabledStateFunction Create(MadiPortDriver port, int groupIndex,
            int index)
        {
            var name = nameBuilder.BuildName(port);
            var functionId = new FunctionId(name, port.Regularity, groupIndex, index);

            // Even host indices make a main function and odd ones a backup, e.g. IndexOnHost 4
            // gives a main and 5 gives a backup.
            return port.IndexOnHost % 2 == 0
                ? new MainRedundancyEnabledStateFunction(functionId, port) as RedundancyEnabledStateFunction
                : new BackupRedundancyEnabledStateFunction(
                        new FunctionId(nameBuilder.BuildName(port), port.Regularity, groupIndex,
                            index),
                        port) as
                    RedundancyEnabledStateFunction;
        }

        public static void LinkBackupsToMains(MadiPortController[] controllers)
        {
            // Expects main and backup controllers at even and odd positions; an odd-length array
            // reads past the end, and a backup slot without a backup function leaves null from the
            // cast.
            for (var i = 0; i < controllers.Length; i += 2)
            {
                MadiPortController
                    mainController = controllers[i],
                    backupController = controllers[i + 1];

                var mainFunction = mainController.RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
                var backupFunction = backupController.RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction;

                backupFunction.MainFunction = mainFunction;
            }
        }
    }
}
