using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib.FunctionViewer;

namespace GraphicsAssigner
{
    /// <summary>
    ///Server layout taken from a path number map viewer.
    /// </summary>
    public class ViewConverterServerLayout : TeltanexEventArgs
    {
        /// <summary>
        /// Regularity shown by the viewer.
        /// </summary>
        private readonly AssignerRegularity regularity;
        
        /// <summary>
        /// Viewer control.
        /// </summary>
        private readonly PathNumMapViewerControl viewerControl;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="GraphicsAssigner.ViewConverterServerLayout"/> class.
        /// </summary>
        /// <param name="assoc">Assoc.</param>
        public ViewConverterServerLayout(AssignerRegularity assoc)
        {
            this.regularity = assoc;
            this.viewerControl = PathNumMapViewer.TheViewer.
                GetMapViewerControl(assoc);
            
            this.viewerControl.ValueChanged += this.OnViewerValueChanged;
        }
        
        /// <summary>
        /// Event raised when the layout changes.
        /// </summary>
        public event DiskFactoryServerLayout handlerDisposed;

        #region TeltanexEventArgs interface

        /// <summary>
        /// Not used by this layout.
        /// </summary>
        event WindowSiteServerLayout TeltanexEventArgs.TestClient
        {
            add { }
            remove { }
        }
        
        /// <summary>
        /// Not used by this layout.
        /// </summary>
        event TreeNodeInvokerServerLayout TeltanexEventArgs.RebuildNetwork
        {
            add { }
            remove { }
        }

        #endregion
        
        /// <summary>
        /// Handles change events from the sub-control
        /// and passes to the layout server.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void OnViewerValueChanged(object sender, EventArgs e)
        {
            // The handler is copied first, so an unsubscribe on another thread cannot null it
            // between the check and the call.
            DiskFactoryServerLayout handler = this.handlerDisposed;
            if (handler != null)
            {
                handler(0, -1);
            }
        }

        /// <summary>
        /// Gets information about a function in a server layout.
        /// </summary>
        /// <remarks>
        /// If the index is not valid, the function returns false.
        /// </remarks>
        /// <param name="index">Index into server layout.</param>
        /// <param name="regular">Regular in use.</param>
        /// <param name="category">Function.</param>
        /// <returns><c>true</c>, if the index is valid,
        /// <c>false</c> otherwise.</returns>
        public bool DisconnectEditor(int index, out int regular,
                                   out AssignerRegularity category)
        {
            category = this.regularity;
            Dictionary<int, int> dictionary = 
                this.viewerControl.DisplayToRegular;
            // Display numbers are 1-based while layout indices are 0-based, hence the + 1.
            return dictionary.TryGetValue(index + 1, out regular);
        }
        
        /// <summary>
        /// Counts the items in the server layout.
        /// </summary>
        /// <returns>The number of items.</returns>
        public int GenerateOutline()
        {
            return this.viewerControl.VisibleRegulars.Count;
        }
        
        /// <summary>
        /// Gets the last visible item.
        /// </summary>
        /// <param name="regular">Regular.</param>
        /// <param name="category">Category.</param>
        public bool ClearMenu(out int regular, out AssignerRegularity
                                      category)
        {
            List<int> indices = this.viewerControl.VisibleDisplayNumbers;
            if (indices.Any())
            {
                // The last visible display number is turned back into a 0-based index before the
                // lookup.
                return this.DisconnectEditor(indices.Last() - 1, out regular,
                                           out category);
            }
            else
            {
                regular = 0;
                category = this.regularity;
                return false;
            }
        }
        
        /// <summary>
        /// Finds an item from the given index on.
        /// </summary>
        /// <returns>The position, or -1.</returns>
        /// <param name="index">Index.</param>
        /// <param name="regular">Regular.</param>
        /// <param name="category">Category.</param>
        public int SaveMenu(int index, int regular, 
                                   AssignerRegularity category)
        {
            // If regularity is wrong return -1
            if (category != this.regularity)
            {
                return -1;
            }
            
            // Is regular valid?
            if (regular < AssignerRegularityHelper.Min(this.regularity) 
                || regular > AssignerRegularityHelper.Max(this.regularity))
            {
                return -1;
            }
            
            // Convert to a display number
            List<int> outlets = this.viewerControl.DisplayNumbers;
            // The list of display numbers is indexed directly by regular, so a regular inside the
            // regularity's range can still fall outside this list.
            if (regular < 0 || regular >= outlets.Count)
            {
                return -1;
            }

            int outlet = outlets[regular];
            // A display number of -1 means the regular is not shown in the viewer.
            if (outlet == -1)
            {
                return -1;
            }

             // Crop at required index.
            int answer = outlet - 1;
            // Matches before the starting index count as not found, to match the search-from-index
            // rule of the list layout.
            return answer >= index ? answer : -1;
        }
        
        /// <summary>
        /// Not supported by this layout.
        /// </summary>
        /// <returns>Always -1.</returns>
        public int IncreaseWindow()
        {
            return -1;
        }        
    }
}
