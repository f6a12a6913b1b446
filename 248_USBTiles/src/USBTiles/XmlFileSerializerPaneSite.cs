namespace USBTiles
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Tile that sets the rebuild state of its editor.
    /// </summary>
    public class XmlFileSerializerPaneSite : ImageInfoPaneSite
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="XmlFileSerializerPaneSite"/> class.
        /// </summary>
        /// <param name="childHandler">
        /// The name of this tile.
        /// </param>
        /// <param name="sessionPosition">
        /// The assigner regularity.
        /// </param>
        /// <param name="idInstance">
        /// The size of tiles.
        /// </param>
        /// <param name="userDataAvailable">
        /// The index of the tile.
        /// </param>
        /// <param name="containerInstance">
        /// The editor containing this tile.
        /// </param>
        public XmlFileSerializerPaneSite(
            string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, EditorEditorPaneSite containerInstance)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, null, containerInstance)
        {
        }

        /// <summary>
        /// Ignores prepare events.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        public override void Prepare(PrepareEventArgs e)
        {
        }

        /// <summary>
        /// The display.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        public override void Display(ValueEventArgs e)
        {
            // A direct cast is used here, so an argument of another type throws before the null
            // check.
            LedValueEventArgs led = (LedValueEventArgs)e;
            if (led == null)
            {
                return;
            }

            // An LED that is off requests a rebuild in the editor, and any other status clears the
            // request.
            if (led.LedStatus == LedStatus.LedIsOff)
            {
                ((EditorEditorPaneSite)this.parentData).RebuildMethod = true;
            }
            else
            {
                ((EditorEditorPaneSite)this.parentData).RebuildMethod = false;
            }
        }
    }
}
