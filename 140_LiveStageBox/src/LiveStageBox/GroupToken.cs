/*
 * Builds stage box drivers for the four driver types that detection can report. BuildersByType
 * maps each type to a constructor call that takes the host and a position. A second table, derived
 * from it when the type initializes, maps each type's DeviceClassificationAttribute classification
 * back to that type and is exposed as SupportedClassifications. CreateDeviceDriver looks up the
 * builder and invokes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.LiveStageBox;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.RouterCard.Midi;
using PRIRORA.TalbeVik.IO;

namespace LiveStageBox
{
    internal class GroupToken : ICreatesDeviceDrivers
    {
        #region Constants and Fields

        private static readonly Dictionary<Type, Func<IHostsDevices, ushort, ToolbarToken>> BuildersByType =
            new Dictionary<Type, Func<IHostsDevices, ushort, ToolbarToken>>
            {
                {typeof (D3232DeviceDriver), (hub, pos) => new D3232DeviceDriver(hub, pos)},
                {typeof (Ml3232DeviceDriver), (hub, pos) => new Ml3232DeviceDriver(hub, pos)},
                {typeof (MlI32DeviceDriver), (hub, pos) => new MlI32DeviceDriver(hub, pos)},
                {typeof (MlO32DeviceDriver), (hub, pos) => new MlO32DeviceDriver(hub, pos)}
            };

        /// <summary>
        /// ToDictionary throws if two driver types carry the same classification, which would make
        /// type initialization of GroupToken fail.
        /// </summary>
        private static readonly Dictionary<Classification, Type> EditableWrapperDeviceTypesByClassification =
            BuildersByType.Keys.ToDictionary(x => AttributeHelpers.GetAttribute<DeviceClassificationAttribute>(x, false).Classification,
                x => x);

        #endregion

        #region Constructors and Destructors

        public GroupToken()
        {
        }

        #endregion

        #region Instance Methods

        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
        {
            get { return EditableWrapperDeviceTypesByClassification; }
        }

        /// <summary>
        /// An unknown type throws NotSupportedException. For a known type, any exception from the
        /// driver's constructor is caught and null is returned, so callers must check for null.
        /// position is narrowed to ushort for the constructors.
        /// </summary>
        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type type, IHostsDevices host, int position)
        {
            if (!BuildersByType.ContainsKey(type))
            {
                throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", type));
            }
            try
            {
                return BuildersByType[type](host, (ushort) position);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return "StageBox driver factory";
        }

        #endregion
    }
}
