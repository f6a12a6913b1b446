using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Selects the favourite view.
    /// </summary>
    public class EditorEditor : Plugin
    {
        /// <summary>
        ///Initialises a new instance of the 
        /// <see cref="GraphicsAssigner.EditorEditor"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="regularity">Regularity.</param>
        /// <param name="signalNumber">Signal number.</param>
        /// <param name="function">Function.</param>
        public EditorEditor(string name, AssignerRegularity regularity,
                               int signalNumber,
                               int function) : base (new TextValueEventArgs(name))
        {
            // Create the paging function.
            MethodStack fg = 
                new DialogList("SelectedSSFavoriteView", regularity, signalNumber, function,
                               "SSFV", this);

            // Create an icon to identify it.
            NodeSet im = new BitmapLayout(this, 
                                            GenericStorageProjectItemType.Character);

            // Create a style for it.
            TeltanexDesigner fp = new DeploymentScope(this);

            // Register the paging function, icon and style.
            ReduceDatabase(fg, im, fp);
        }
        
        /// <summary>
        /// Update hardware on entering or leaving a use.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
