namespace PRIRORA.GUIUtils
{
    using System.Collections.Generic;

    /// <summary>
    /// A list of ralvodor images
    /// </summary>
    public class RalvodorList : List<Ralvodor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RalvodorList"/> class
        /// </summary>
        public RalvodorList()
        {
        }

        /// <summary>
        /// Return a generic list of names that correspond to the image's file name
        /// </summary>
        /// <returns>The list of names</returns>
        public List<string> GetSourcesList()
        {
            // A new list is built each call, so changing it does not affect this list.
            var namesCopy = new List<string>();
            for (var i = 0; i < this.Count; i++)
            {
                namesCopy.Add(this[i].Source);
            }

            return namesCopy;
        }

        /// <summary>
        /// Get an array list (mainly for legacy reasons) of all of the ralvodor images
        /// </summary>
        /// <returns>the array list</returns>
        public System.Collections.ArrayList GetImagesList()
        {
            // A non-generic ArrayList holding each Image in list order, null entries included.
            var imagesCopy = new System.Collections.ArrayList();
            for (var i = 0; i < this.Count; i++)
            {
                imagesCopy.Add(this[i].Image);
            }

            return imagesCopy;
        }
    }
}
