namespace PRIRORA.NetworkTypes.ApplicationViewControllerArgs
{
    using System.Collections.Generic;

    /// <summary>
    /// This class will describe the order of the main most top level Menu items.
    /// The first option indicates the selected one. Subsequent options show subordinate screens to that option. 
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute( Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes.ApplicationViewControllerArgs" )]
    [global::ProtoBuf.ProtoContractAttribute()]
    public class ApplicationViewSelectListValueEventArgs : ValueEventArgs 
    {
        /// <inheritdoc />
        public override bool CanBeConsideredImmutable
        {
            // The list is changed in place by AddToSelectList after construction, so instances are
            // not treated as immutable.
            get { return false; }
        }

        /// <summary>
        /// Gets the most top level menu items to be presented in the relevant index.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::ProtoBuf.ProtoMemberAttribute(1)]
        public List<ApplicationViewSelectValueEventArgs> ApplicationViewSelectList { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationViewSelectListValueEventArgs" /> class.
        /// </summary>
        public ApplicationViewSelectListValueEventArgs()
        {
            // The starting capacity is the number of ScreenViewMenuRootItem values. That is the
            // most entries the list holds while each application name appears at most once.
            ApplicationViewSelectList = new List<ApplicationViewSelectValueEventArgs>( typeof( ScreenViewMenuRootItem ).GetEnumValues().Length );
        }

        /// <summary>
        /// Adds given displayValue to SelectList if it's not contained and prevents duplicates if it was already existing. Considers 
        /// ApplicationName
        /// </summary>
        /// <param name="displayValue">
        /// The display data value.
        /// </param>
        public void AddToSelectList( ApplicationViewSelectValueEventArgs displayValue )
        {
            // Only one per app name can be handled here so any duplicates MUST be removed before adding the new screen id
            for ( var i = 0 ; i < ApplicationViewSelectList.Count ; i++ )
            {
                // Entries match on ApplicationName only. ApplicationUniqueId and ScreenId are not
                // compared, so a new screen for the same application replaces the old entry.
                if ( displayValue.ApplicationName != ApplicationViewSelectList[i].ApplicationName )
                    continue;

                // Only the first match is removed. When every entry is added through this method,
                // no name can appear twice.
                ApplicationViewSelectList.RemoveAt( i );
                break;
            }

            // The new value always goes at the end, so a replaced application moves to the last
            // position.
            ApplicationViewSelectList.Add( displayValue );
        }
    }
}
