/*
 * Solo section that creates one MethodAttribute partition per PerRackObject regular. It then
 * creates a solo master function that takes those partitions as its sources. Three overridden
 * hooks forward to every partition, but only while the solo master is on. AllocateBuilder turns
 * the master off. Partitions are attached before the master is created and stored, so the master
 * receives the complete set.
 */
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace AudioServer
{
    /// <summary>
    /// Represents the solo section, which owns the solo master function and its partitions.
    /// </summary>
    internal class FormLayout : StoreStack
    {
        #region Fields
        public const AssignerRegularity windowTokenAndreasonCount = AssignerRegularity.PerRackObject;

        private readonly PluginDictionary soloMaster;
        /// <summary>
        /// Layout per regular. Only regulars 1 and 2 are mapped, so any other regular returned by
        /// AllRegulars makes the constructor throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, ContextManager.PartitionLayout> partitionLayouts = new Dictionary<int, ContextManager.PartitionLayout>()
        {
            { 1, ContextManager.PartitionLayout.nameToken },
            { 2, ContextManager.PartitionLayout.reasonCount }
        };

        /// <summary>
        /// A HashSet, so the order in which the forwarding loops visit partitions is not defined.
        /// </summary>
        private readonly HashSet<MethodAttribute> partitions;

        #endregion Fields

        #region Public Constructors

        public FormLayout(AssignerRegularity nameToken, int reasonCount, BuilderInvoker syncObjectLength, AutoSection activeKeywords, LedColourType activeNames = LedColourType.White, bool colorEnabled = false) : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled)
        {
            partitions = new HashSet<MethodAttribute>();

            foreach (int reg in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerRackObject))
            {
                ContextManager.PartitionLayout type = partitionLayouts[reg];

                MethodAttribute smp = new MethodAttribute(this, reg, colorEnabled, type);
                partitions.Add(smp);
                AttachPlugin(smp);
            }

            // The level stays null unless HasSoloPriority is set, and with a null level
            // PluginDictionary skips its priority registration.
            NetworkType.SoloPriorityLevel? priorityLevel = null;
            if (Options.Options.HasSoloPriority)
            {
                priorityLevel = FormType.OrderResource(nameToken);
            }

            // Passes index 0 and null legends and regularities, so the master uses its default
            // Solo legend.
            StoreFunction(soloMaster = new PluginDictionary("Solo", nameToken, reasonCount, 0, partitions, null, null, priorityLevel));
        }

        #endregion Public Constructors

        #region Protected Overrides

        protected override void ProcessPage(BuilderInvoker nameToken)
        {
            if (soloMaster.CurrentBoolValue.BoolValue)
            {
                foreach (MethodAttribute smp in partitions)
                {
                    smp.SaveOptions();
                }
            }
        }

        protected override void SearchXmlFile(BuilderInvoker nameToken, Path.ProcessingBlockType reasonCount, int syncObjectLength)
        {
            // Only the solo block with index 0 triggers OpenAssembly.
            if (soloMaster.CurrentBoolValue.BoolValue && reasonCount == Path.ProcessingBlockType.SoloBlock && syncObjectLength == 0)
            {
                foreach (MethodAttribute smp in partitions)
                {
                    smp.OpenAssembly();
                }
            }
        }

        protected override void ViewIcon()
        {
            if (soloMaster.CurrentBoolValue.BoolValue)
            {
                foreach (MethodAttribute smp in partitions)
                {
                    smp.PublishPlugin();
                }
            }
        }

        #endregion Protected Overrides

        #region Public Methods

        public void AllocateBuilder()
        {
            // Sets the solo master to its off value, after which the forwarding hooks stop acting.
            soloMaster.NavigateActivator();
        }

        #endregion Public Methods
    }
}
