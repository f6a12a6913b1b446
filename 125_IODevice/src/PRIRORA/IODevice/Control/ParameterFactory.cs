/*
 * Base for builders of DeviceParameter objects: a subclass builds the parameter from the context
 * and behaviours, and Create then applies the attribute-driven settings shared by every factory.
 */
using System;
using System.ComponentModel;
using System.Linq;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice.Control
{
    public abstract class ParameterFactory
    {
        protected abstract DeviceParameter Build(ParameterContext context, object[] behaviours);

        internal DeviceParameter Create(ParameterContext context, object[] behaviours)
        {
            // Build runs first, so the behaviours act on the finished object.
            return ApplyBehaviours(Build(context, behaviours), behaviours);
        }

        private static DeviceParameter ApplyBehaviours(DeviceParameter parameter, object[] behaviours)
        {
            // Only the first attribute of each type is honoured.
            var readOnlyAttribute = behaviours.OfType<ReadOnlyAttribute>().FirstOrDefault();
            if (readOnlyAttribute != null && readOnlyAttribute.IsReadOnly)
            {
                // ReadOnly(false) is skipped here, leaving the parameter's own setting.
                parameter.UpdateReadOnly(readOnlyAttribute, true, true);
            }

            var colourAttribute = behaviours.OfType<ColourAttribute>().FirstOrDefault();
            if (colourAttribute != null)
            {
                parameter.Colour = colourAttribute.LedColour;
            }

            var snapshottedAttribute = behaviours.OfType<SnapshottedAttribute>().FirstOrDefault();
            if (snapshottedAttribute != null)
            {
                // Checks that a ReadOnlyAttribute is present with its IsReadOnly flag set. So
                // ReadOnly(false) together with Snapshotted does not throw.
                if (readOnlyAttribute != null && readOnlyAttribute.IsReadOnly)
                {
                    // Read-only and colour settings have already been applied to the parameter
                    // when this throws; e.g. ReadOnly(true) with Snapshotted fails, and no
                    // parameter is returned.
                    throw new InvalidOperationException(
                        "Device parameter can not be attributed as both read-only and snapshotted");
                }
                parameter.IsSnapshottable = true;
            }


            return parameter;
        }
    }
}
