/*
 * Prints a table of routing devices to the console. One static layout is built when the type is
 * first used, and it holds two arrays of columns. ExtractBuilder passes the device list and its
 * flag to that layout's SplitStore and writes the result. The name column reads straight from the
 * device. Every other column is built from a pair of methods: one fetches the device's
 * ManufacturerVersionsStatus, and the other picks a single field from that status.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    static class VectorAttribute
    {
        /// <summary>
        /// Because the layout is static readonly, it and its converter delegates are created once
        /// and shared by every call to ExtractBuilder.
        /// </summary>
        static readonly DirectoryLayout<RoutingDevice> deviceTable =
            new DirectoryLayout<RoutingDevice>(
                new ToolboxConverter<RoutingDevice>[]
                {
                    new ToolboxConverter<RoutingDevice>("name", GetNames),
                    ToolboxConverter<RoutingDevice>.UnregisterEditor("model", GetModelStatus, GetModelName),
                    ToolboxConverter<RoutingDevice>.UnregisterEditor("manf", GetManufacturerStatus, GetManufacturerName)
                },
                new ToolboxConverter<RoutingDevice>[]
                {
                    ToolboxConverter<RoutingDevice>.UnregisterEditor("model ver", GetModelVersionStatus, GetModelVersion),
                    ToolboxConverter<RoutingDevice>.UnregisterEditor("manf id", GetManufacturerIdStatus, GetManufacturerId),
                    ToolboxConverter<RoutingDevice>.UnregisterEditor("s/w", GetSoftwareStatus, GetSoftwareVersion),
                    ToolboxConverter<RoutingDevice>.UnregisterEditor("f/w", GetFirmwareStatus, GetFirmwareVersion),
                    ToolboxConverter<RoutingDevice>.UnregisterEditor("serial id", GetSerialIdStatus, GetSerialId),
                    ToolboxConverter<RoutingDevice>.UnregisterEditor("caps", GetCapabilitiesStatus, GetCapabilities)
                }
                );

        /// <summary>
        /// Joins the version and build with one space, so "4.1" and "12" give "4.1 12". C#
        /// concatenation treats a null part as empty, which leaves a stray space in the result.
        /// </summary>
        private static object GetSoftwareVersion(DeviceManufacturerVersionsStatus status)
        {
            return status.SoftwareVersion + " " + status.SoftwareVersionBuild;
        }

        /// <summary>
        /// Builds the firmware text the same way as the software column, from the version and build
        /// joined by a space.
        /// </summary>
        private static object GetFirmwareVersion(DeviceManufacturerVersionsStatus status)
        {
            return status.FirmwareVersion + " " + status.FirmwareVersionBuild;
        }

        /// <summary>
        /// Output goes only to the console and nothing is returned; the flag is passed through to
        /// SplitStore unchanged.
        /// </summary>
        public static void ExtractBuilder(IEnumerable<RoutingDevice> urlList, bool cancelInitialized)
        {
            Console.WriteLine(VectorAttribute.deviceTable.SplitStore(urlList, cancelInitialized));
        }

        static object GetNames(RoutingDevice device) {
            // The cast throws InvalidCastException for any RoutingDevice that is not a
            // SolteRen.Routing.Device.
            return ((SolteRen.Routing.Device)device).Names;
        }

        /// <summary>
        /// Each status getter in this class returns the same ManufacturerVersionsStatus. Keeping
        /// them as separate methods gives each column its own status delegate, so one column's
        /// source can change without touching the others.
        /// </summary>
        static DeviceManufacturerVersionsStatus GetModelStatus(RoutingDevice device) {
            return device.ManufacturerVersionsStatus;
        }

        static object GetModelName(DeviceManufacturerVersionsStatus status) {
            return status.ModelName;
        }

        static DeviceManufacturerVersionsStatus GetManufacturerStatus(RoutingDevice device) {
            return device.ManufacturerVersionsStatus;
        }

        static object GetManufacturerName(DeviceManufacturerVersionsStatus status) {
            return status.ManufacturerName;
        }

        static DeviceManufacturerVersionsStatus GetModelVersionStatus(RoutingDevice device) {
            return device.ManufacturerVersionsStatus;
        }

        static object GetModelVersion(DeviceManufacturerVersionsStatus status) {
            return status.ModelVersionString;
        }

        static DeviceManufacturerVersionsStatus GetManufacturerIdStatus(RoutingDevice device) {
            return device.ManufacturerVersionsStatus;
        }

        static object GetManufacturerId(DeviceManufacturerVersionsStatus status) {
            return status.ManufacturerId;
        }

        static DeviceManufacturerVersionsStatus GetSoftwareStatus(RoutingDevice device) {
            return device.ManufacturerVersionsStatus;
        }

        static DeviceManufacturerVersionsStatus GetFirmwareStatus(RoutingDevice device) {
            return device.ManufacturerVersionsStatus;
        }

        static DeviceManufacturerVersionsStatus GetSerialIdStatus(RoutingDevice device) {
            return device.ManufacturerVersionsStatus;
        }

        static object GetSerialId(DeviceManufacturerVersionsStatus status) {
            return status.SerialId;
        }

        static DeviceManufacturerVersionsStatus GetCapabilitiesStatus(RoutingDevice device) {
            return device.ManufacturerVersionsStatus;
        }

        /// <summary>
        /// Capabilities is returned as an object, so its text in the table depends on how the
        /// layout formats that value.
        /// </summary>
        static object GetCapabilities(DeviceManufacturerVersionsStatus status) {
            return status.Capabilities;
        }
    }
}
