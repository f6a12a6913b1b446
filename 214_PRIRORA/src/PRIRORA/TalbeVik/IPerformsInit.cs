namespace PRIRORA.TalbeVik
{
        using System.Text;
        

        

        /// <summary>Delegate for an object that can perform an initialisation based on a set of globally available parameters.</summary>
        /// <param name="parameters">Well-defined the parameters object supplied on construction of the <see cref="InitialisationManager"/>.</param>
        public delegate void InitElementImpl(InitParameters parameters);
        

        /// <summary>
        /// Contract that must be supported by any object that can perform initialisation of its contained data, 
        /// typically via a fixture.
        /// An object that implements this interface can be managed by a <see cref="InitialisationManagerInitialiser{T}"/>.
        /// </summary>
        public interface IPerformsInit
        {
                /// <summary>Gets the object name for use in messages.</summary>
                string Name { get; }

                /// <summary>
                /// The binding for the initialisation, typically the call of an object default method
                /// against the globally-available <see paramref="parameters"/>.
                /// </summary>
                void PerformInit(InitParameters parameters);

                /// <summary>Appends a message to the <see cref="StringBuilder"/> containing any errors that have occured during initialisation.</summary>
                /// <param name="stringBuilder">A valid StringBuilder.</param>
                /// <param name="prefix">A prefix that will be used on the lines of the messages appended.</param>
                void Print(StringBuilder stringBuilder, string prefix = "");
        }
        
}
