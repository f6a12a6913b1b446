namespace PRIRORA.NetworkTypes.AccessControlArgs
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Text;
    using ProtoBuf;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Events and type wrappers of pre-existing types for use with the data wrap.
    /// This class defines the methods of access control in use - the group of features with access and the levels of access.
    /// </summary>
    [SuppressMessage( "Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible" )]
    [DataContract( Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes.Eisl" )]
    [ProtoContract]
    public class AccessControlLevelValues
    {
        /// <summary>
        /// Gets the unique user ID associated with the ActiveAccessControlLevel.
        /// </summary>
        [DataMember( Order = 1 )]
        [ProtoMember( 1 )]
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets Name.
        /// </summary>
        [DataMember( Order = 2 )]
        [ProtoMember( 2 )]
        public string Name { get; private set; }

        /// <summary>
        /// Gets Password.
        /// </summary>
        [DataMember( Order = 3 )]
        [ProtoMember( 3 )]
        public string Password { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the user is allowed to gain access without a password.
        /// </summary>
        [DataMember( Order = 4 )]
        [ProtoMember( 4 )]
        public bool RequiresPassword { get; private set; }

        /// <summary>
        /// Gets the features which are available to this user.
        /// </summary>
        [DataMember( Order = 5 )]
        [ProtoMember( 5 )]
        private Dictionary<AccessControlledFeature, bool> Features { get; }


        /// <summary>
        /// Initializes a new instance of the <see cref="AccessControlLevelValues"/> class.
        /// </summary>
        /// <param name="id">unique ID token.<see cref="System.Guid"/></param>
        /// <param name="name">Name string.<see cref="string"/></param>
        /// <param name="pwd">The password.<see cref="string"/></param>
        /// <param name="pwdRequired">Indicates if we have fixed password.<see cref="bool"/></param>
        /// <param name="features">A dictionary of features.<see cref="Dictionary{AccessControlledFeature, Boolean}"/></param>
        public AccessControlLevelValues( Guid id, string name, string pwd, bool pwdRequired, Dictionary<AccessControlledFeature, bool> features )
        {
            this.Id = id;
            this.Name = name;
            // A null password becomes an empty string. The parameterless constructor leaves
            // Password null.
            this.Password = pwd ?? string.Empty;
            this.RequiresPassword = pwdRequired;
            // The dictionary is kept by reference. Passing a shared map, such as one from
            // GetAccessLevelFeatures, ties this level to that instance.
            this.Features = features;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessControlLevelValues"/> class.
        /// </summary>
        public AccessControlLevelValues()
        {
            this.Features = new Dictionary<AccessControlledFeature, bool>();
        }
 
        /// <summary>
        /// Indicates if the feature requested is enabled for this access level.
        /// </summary>
        /// <param name="feature">The enum feature required.<see cref="AccessControlledFeature"/></param>
        /// <returns>True/False based on feature status for this access level.</returns>
        public bool IsFeatureEnabled( AccessControlledFeature feature )
        {
            // A feature missing from the map counts as disabled.
            return this.Features.TryGetValueOrDefault( feature, false );
        }

        /// <summary>
        /// Indicates if the feature requested is enabled for this access level.
        /// </summary>
        /// <param name="feature">the string feature required.<see cref="string"/></param>
        /// <returns>True/False based on feature status for this access level.</returns>
        public bool IsFeatureEnabled( string feature )
        {
            // An unknown name returns false. Because of the short-circuit, the ConfigLoadExport
            // default from the failed lookup is never checked.
            return AccessControlFeatures.GetAccessControlledFeature( feature, out var accessControlledFeature ) && IsFeatureEnabled( accessControlledFeature );
        }

        /// <summary>
        /// Creates a string based on this class.
        /// </summary>
        /// <returns>A string based on this classes contents<see cref="string"/></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append( $"Unique ID: {this.Id}, " );
            // The password value is left out of this text.
            sb.Append( $"Name: {this.Name}, Password: <Hidden>, RequiresPassword : {this.RequiresPassword}" );
            return sb.ToString();
        }
    }
}
