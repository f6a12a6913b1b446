namespace PRIRORA.NetworkTypes.AccessControlArgs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ProtoBuf;

    /// <summary>
    /// The reference design class to wrap details of security levels in use.
    /// Points of interest - this class is held in a collection to show the Name with the features list.
    /// The guid is the association between this class <see cref="AccessLevelDescriptor"/> and <see cref="AccessControlLevelValues"/>.
    /// </summary>
    [ProtoContract]
    public class AccessLevelDescriptor
    {
        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        [ProtoMember( 1 )]
        public Guid Id { get; set; }

        /// <summary>
        /// The access level name string.
        /// </summary>
        [ProtoMember( 2 )]
        private string m_name;

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return this.m_name; }
            set
            {
                // Every assignment raises AccessLevelChanged, even when the value is unchanged.
                this.m_name = value;
                this.OnAccessLevelChanged();
            }
        }

        /// <summary>
        /// The access level password string.
        /// </summary>
        [ProtoMember( 3 )]
        private string m_password;

        /// <summary>
        /// Gets or sets Password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password
        {
            get { return this.m_password; }
            set
            {
                this.m_password = value;
                this.OnAccessLevelChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance of AccessLevelDescriptor can be deleted. A user from the lowest account may want to delete
        /// Supervisor for example,
        /// </summary>
        [ProtoMember( 4 )]
        public bool CanBeDeleted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance of AccessLevelDescriptor can be renamed. Or changed in <see cref="Id"/>.
        /// </summary>
        [ProtoMember( 5 )]
        public bool CanBeRenamed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance of AccessLevelDescriptor can be reordered in list. Infers priority.
        /// </summary>
        [ProtoMember( 6 )]
        public bool CanBeReorderedInList { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance of AccessLevelDescriptor can change enabled features. To allow editing of access level.
        /// </summary>
        [ProtoMember( 7 )]
        public bool CanChangeEnabledFeatures { get; set; }
        
        /// <summary>
        /// Gets or sets the Enabled Access Controlled Features.
        /// </summary>
        [ProtoMember( 8 )]
        public HashSet<AccessControlledFeature> EnabledAccessControlledFeatures { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether AccessLevelDescriptor required password.
        /// </summary>
        [ProtoMember( 9 )]
        public bool RequiresPassword { get; set; }

        /// <inheritdoc />
        public AccessLevelDescriptor()
        {
            // Each new instance gets a fresh Id and an empty feature set.
            Id = Guid.NewGuid();
            EnabledAccessControlledFeatures = new HashSet<AccessControlledFeature>();
            // Goes through the property, but no handler can be attached yet, so no event fires.
            // Password starts empty, not null.
            this.Password = "";
        }

        /// <inheritdoc />
        public AccessLevelDescriptor ( string name )
            :this ()
        {
            // Runs after this(), so the defaults are already set.
            this.Name = name;
        }

        /// <summary>
        /// Add a feature to this access level.
        /// </summary>
        /// <param name="newFeature">
        /// Access feature id.<see cref="AccessControlledFeature"/>
        /// </param>
        public void AddFeature ( AccessControlledFeature newFeature )
        {
            // Silently does nothing when features may not be changed, and raises no event.
            if ( !this.CanChangeEnabledFeatures )
                return;

            // HashSet ignores a duplicate, but the event is raised anyway.
            this.EnabledAccessControlledFeatures.Add( newFeature );
            this.OnAccessLevelChanged();
        }

        /// <summary>
        /// Remove the feature from this access level.
        /// </summary>
        /// <param name="featureToRemove">
        /// Access feature id.<see cref="AccessControlledFeature"/>
        /// </param>
        public void RemoveFeature( AccessControlledFeature featureToRemove )
        {
            if ( !this.CanChangeEnabledFeatures )
                return;

            // Removing a feature that is not present still raises the event.
            this.EnabledAccessControlledFeatures.Remove( featureToRemove );
            this.OnAccessLevelChanged();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            string id = "Id: " + this.Id.ToString() + Environment.NewLine;
            string name = "Name: " + this.Name + Environment.NewLine;
            string pwd = "Pswd:" + this.Password + Environment.NewLine;
            string canBeDeleted = "CanBeDeleted: " + this.CanBeDeleted.ToString() + Environment.NewLine;
            string canBeRenamed = "CanBeRenamed: " + this.CanBeRenamed.ToString() + Environment.NewLine;
            string canBeReordered = "CanBeReorderedInList: " + this.CanBeReorderedInList.ToString() + Environment.NewLine;
            string canBeChanged = "CanChangeEnabledFeatures: " + this.CanChangeEnabledFeatures.ToString() + Environment.NewLine;

            // Each feature is followed by a space. An empty set gives "{}".
            string featuresString = this.EnabledAccessControlledFeatures.Aggregate( "", ( current, enabledFeature ) => current + ( enabledFeature + " " ) );
            featuresString = "EnabledAccessControlledFeatures = {" + featuresString + "}" + Environment.NewLine;

            return base.ToString() + "[" + Environment.NewLine +
                   "    " + id +
                   "    " + name +
                   "    " + pwd +
                   "    " + canBeDeleted +
                   "    " + canBeRenamed +
                   "    " + canBeReordered +
                   "    " + canBeChanged +
                   "    " + featuresString + "]" + Environment.NewLine;
        }

        /// <summary>
        /// Occurs when [access level changed].
        /// </summary>
        public event EventHandler AccessLevelChanged;

        /// <summary>
        /// Raises the <see cref="AccessLevelChanged" /> event.
        /// </summary>
        protected virtual void OnAccessLevelChanged()
        {
            // Copying to a local keeps a handler removed between the check and the call from
            // causing a null call.
            EventHandler handler = this.AccessLevelChanged;
            handler?.Invoke( this, EventArgs.Empty );
        }
    }
}
