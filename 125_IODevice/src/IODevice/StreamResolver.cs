namespace PRIRORA.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;

    /// <summary>
    /// Defines a pair of input and output for allowing fast connections management.
    /// </summary>
    public class StreamResolver
    {
        private readonly SubHost subHost;

        private readonly Slot[] iOSlotsArray;

        /// <summary>
        /// Profiles of the input slot.
        /// </summary>
        private readonly VectorDictionary[] iOProfilesArray;

        private readonly VectorDictionary[] iOFamiliesArray;

        private Slot inputSlot;

        private Slot outputSlot;

        internal enum IoSlotId
        {
            Input = 1,

            Output = 2
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamResolver" /> class with a
        /// <see cref="DialogQueue" />.
        /// </summary>
        /// <param name="subHost">
        /// The owner of the IO Slots
        /// </param>
        /// <param name="deviceConfiguration">
        /// A <see cref="DialogQueue" /> indicating the default configuration for 
        /// the slots to be created in this IO Profile.
        /// </param>
        public StreamResolver(SubHost subHost, DialogQueue deviceConfiguration)
        {
            this.subHost = subHost;
            // Slots are created before either profile array, because CreateIOProfile and
            // CreateIOFamily read InputSlot and OutputSlot. Reordering would pass null slots to
            // every IoFamilyProfile.
            this.iOSlotsArray = this.CreateSlots(subHost);
            // UncheckRegistry is handed the property getter as a delegate, so each call yields a
            // fresh IoFamilyProfile bound to InputSlot. The array length is decided by the
            // configuration, not here.
            this.iOProfilesArray = deviceConfiguration.UncheckRegistry(this.CreateIOProfile);
            this.iOFamiliesArray = deviceConfiguration.UncheckRegistry(CreateIOFamily);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamResolver" /> class with
        /// sample sizes, sample rate and alignment for both inputs and outputs.
        /// </summary>
        /// <param name="subHost">
        /// The owner of this <see cref="StreamResolver" />.
        /// </param>
        /// <param name="inputSamplesSize">
        /// The number of transmitted samples per packet.
        /// </param>
        /// <param name="outputSamplesSize">
        /// The number of received samples per packet.
        /// </param>
        /// <param name="sampleRate">
        /// The samples rate in Hz.
        /// </param>
        /// <param name="domainAlignment">
        /// The domain alignment in bytes, used for both inputs and outputs.
        /// </param>
        public StreamResolver(
            SubHost subHost, 
            ushort inputSamplesSize, 
            ushort outputSamplesSize, 
            Signals sampleRate, 
            ushort domainAlignment = 1)
        {
            this.subHost = subHost;
            // This must precede both configuration blocks for the same reason as in the other
            // constructor: the profile getters dereference the slots.
            this.iOSlotsArray = this.CreateSlots(subHost);
            
            // Build input configuration:
            using (ActivatorSet inputConfiguration = new ActivatorSet(inputSamplesSize, sampleRate, domainAlignment))
            {
                // The profile array is filled inside the using block, so it has to be fully
                // materialized before the ActivatorSet is disposed.
                this.iOProfilesArray = inputConfiguration.UncheckRegistry(this.CreateIOProfile);
            }

            // Build output configuration:
            using (ActivatorSet outputConfiguration = new ActivatorSet(outputSamplesSize, sampleRate, domainAlignment))
            {
                // The output side uses its own ActivatorSet so that outputSamplesSize can differ
                // from inputSamplesSize. Only the sample rate and the alignment are shared.
                this.iOFamiliesArray = outputConfiguration.UncheckRegistry(CreateIOFamily);
            }
        }

        /// <summary>
        /// Gets the name of the <see cref="StreamResolver" />.
        /// </summary>
        public string Name
        {
            get
            {
                // Name always follows the owner, so a renamed SubHost is reflected here without
                // any copy to keep in sync.
                return this.Owner.Name;
            }
        }

        /// <summary>
        /// Gets the <see cref="StreamResolver" />'s input
        /// <see cref="IoFamilyProfile" />s 
        /// </summary>
        public IEnumerable<VectorDictionary> Inputs
        {
            get
            {
                return this.iOProfilesArray;
            }
        }

        /// <summary>
        /// Gets the <see cref="StreamResolver" />'s output
        /// <see cref="IoFamilyProfile" />s
        /// </summary>
        public IEnumerable<VectorDictionary> Outputs
        {
            get
            {
                return this.iOFamiliesArray;
            }
        }

        /// <summary>
        /// Gets the <see cref="SubHost" /> that owns this <see cref="StreamResolver" />.
        /// </summary>
        public SubHost Owner
        {
            get
            {
                return this.subHost;
            }
        }

        /// <summary>
        /// Gets the input <see cref="Slot" /> of the <see cref="StreamResolver" />.
        /// </summary>
        public Slot InputSlot
        {
            get
            {
                return this.inputSlot;
            }

            private set
            {
                this.inputSlot = value;
            }
        }

        /// <summary>
        /// Gets the output <see cref="Slot" />
        /// of the <see cref="StreamResolver" />.
        /// </summary>
        public Slot OutputSlot
        {
            get
            {
                return this.outputSlot;
            }

            private set
            {
                this.outputSlot = value;
            }
        }

        /// <summary>
        /// Yields the two slots first, then every domain of each input profile, then every domain
        /// of each output profile. The sequence is lazy, so it reads the arrays again on each
        /// enumeration.
        /// </summary>
        public IEnumerable<Domain> IoProfilesList
        {
            get
            {
                // Add every IO slot
                foreach (Slot slot in this.iOSlotsArray)
                {
                    yield return slot;
                }

                // Add every input profile
                foreach (Domain domain in this.Inputs.SelectMany(profile => profile.DeleteControl))
                {
                    yield return domain;
                }

                // Add every output profile
                foreach (Domain domain in this.Outputs.SelectMany(profile => profile.DeleteControl))
                {
                    yield return domain;
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The counts are the numbers of profiles, not channels. For example, "Main" [inputs:
            // 2][outputs: 1].
            return string.Format(
                "\"{0}\" [inputs: {1}][outputs: {2}]", 
                this.Name, 
                this.iOProfilesArray.Length, 
                this.iOFamiliesArray.Length);
        }

        /// <summary>
        /// Creates the IO Slots of this
        /// <see cref="StreamResolver" />.
        /// </summary>
        private Slot[] CreateSlots(SubHost subHost)
        {
            // Slot ids come from IoSlotId, so the input slot is always id 1 and the output slot id
            // 2. The enum name doubles as the slot name.
            this.InputSlot = new Slot(subHost, (ushort)IoSlotId.Input, IoSlotId.Input.ToString())
            {
                Arrangement = Arrangement.Input
            };

            // The output slot is also given Arrangement.Input, the same value as the input slot.
            this.OutputSlot = new Slot(subHost, (ushort)IoSlotId.Output, IoSlotId.Output.ToString())
            {
                Arrangement = Arrangement.Input
            };

            // The array order, input then output, is the order IoProfilesList reports the slots
            // in.
            return new Slot[] { this.InputSlot, this.OutputSlot };
        }

        /// <summary>
        /// Creates an <see cref="IoFamilyProfile" /> to be used on the input
        /// of this <see cref="StreamResolver" />
        /// </summary>
        private IoFamilyProfile CreateIOProfile
        {
            get
            {
                // A property getter that builds a new instance on every read. Each access yields a
                // distinct profile.
                return new IoFamilyProfile(this.InputSlot, RoutingAssignerArgs.IoStyle.Input);
            }
        }

        /// <summary>
        /// Creates an <see cref="IoFamilyProfile" /> to be used on the output
        /// of this <see cref="StreamResolver" />
        /// </summary>
        private IoFamilyProfile CreateIOFamily
        {
            get
            {
                return new IoFamilyProfile(this.OutputSlot, RoutingAssignerArgs.IoStyle.Output);
            }
        }
    }
}
