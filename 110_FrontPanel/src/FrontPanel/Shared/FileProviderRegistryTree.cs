/*
 * Builds a registry tree that starts at false and wires three child trees to itself: a named
 * control-type tree carrying the given regularity, regular and index, a command service tree, and
 * a toolbox options tree.
 */
namespace FrontPanel.Shared
{
    using PRIRORA.GenericFunctionLib;

    using PRIRORA.NetworkTypes;

    public class FileProviderRegistryTree : TemplateStackRegistryTree
    {
        public FileProviderRegistryTree(string name, AssignerRegularity regularity, int regular, int index) : base(BoolValueEventArgs.False)
        {
            PrintFunction(
                new ControlTypeRegistryTree(name, regularity, regular, index, new[] { "Qury", "Query State" }, this),
                new CommandServiceRegistryTree(this),
                new ToolboxOptionsRegistryTree(this));
        }

        /// <summary>
        /// Left empty, so changes to this tree's value reach no hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
