using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace AudioServer
{
    /// <summary>
    /// Base for enumeration functions built from a value part, a source part chosen by regularity,
    /// and a target part chosen by whether values come from a destination.
    /// </summary>
    internal abstract class LineFactory<TEnum> : ReferenceContextRegistryTree<TEnum> where TEnum : struct
    {
        protected LineFactory(string sourceType, AssignerRegularity iconStart, int targetSetter, int parentUrl, string[] blockID, TEnum sourceFeedID, bool destinationData, IEnumerable<TEnum> userDataID = null) :
            base(new EnumValueEventArgs<TEnum>(sourceFeedID), userDataID)
        {
            ResourceTreeRegistryTree<TEnum> itemControls = new ResourceTreeRegistryTree<TEnum>(sourceType, iconStart, targetSetter, parentUrl, blockID, this,
                DisplayAs.ENUM);

            IconQueueRegistryTree featureGroup;
            // Slave regularities get an image editor source part; all others get a disk loader
            // part.
            if (!AssignerRegularityHelper.IsSlaveRegularity(iconStart))
            {
                featureGroup = new DiskLoaderRegistryTree(this);
            }
            else
            {
                featureGroup = new ImageEditorRegistryTree(this);
            }
            ActionSettingsRegistryTree function;
            // Without destination data the target part is an output stream; with it, a command
            // service part.
            if (!destinationData)
            {
                function = new ClientStreamRegistryTree(this, GenericStorageProjectItemType.Output);
            }
            else
            {
                function = new CommandServiceRegistryTree(this);
            }
            PrintFunction(itemControls, function, featureGroup);

            // Value input is marked valid only once the parts are wired, and only for
            // destination-driven functions.
            if (destinationData)
            {
                itemControls.SetInputValidity(InputValidity.VALUE, true);
            }
        }
    }
}
