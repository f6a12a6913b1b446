/*
 * Pairs five parameters with fixed memory locations and turns that table into memory words
 * obtained from a card driver. DisconnectStub walks the static table and calls the driver once per
 * entry. Each call passes the parameter's name, its location, the entry's flag and a final false.
 * The resulting words are returned keyed by parameter.
 */
namespace PRIRORA.IOCard
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.IOCard;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.IODevice.Memory;

    internal struct EmulatorConverterDatabaseEditor
    {
        /// <summary>
        /// Every entry passes false as its flag. ToDictionary throws if two entries share a
        /// ParameterId, so each parameter must appear only once here.
        /// </summary>
        private static readonly EmulatorConverterDatabaseEditor[] parameterWords = new[]
        {
            new EmulatorConverterDatabaseEditor(DirectoryCollectionDatabaseEditor.namesInstance, ParameterId.PhantomPower, false),
            new EmulatorConverterDatabaseEditor(DirectoryCollectionDatabaseEditor.variableHandle, ParameterId.Attention, false),
            new EmulatorConverterDatabaseEditor(DirectoryCollectionDatabaseEditor.idAvailable, ParameterId.Pad, false),
            new EmulatorConverterDatabaseEditor(DirectoryCollectionDatabaseEditor.addressAvailable, ParameterId.HpfIn, false),
            new EmulatorConverterDatabaseEditor(DirectoryCollectionDatabaseEditor.querySet, ParameterId.Limiter, false)
        };

        private readonly DirectoryCollectionDatabaseEditor memoryAddress;
        private readonly ParameterId parameter;
        private readonly bool option;

        /// <summary>
        /// Private, so this table is the only place instances are created.
        /// </summary>
        private EmulatorConverterDatabaseEditor(DirectoryCollectionDatabaseEditor memoryAddress, ParameterId parameter, bool option)
        {
            this.memoryAddress = memoryAddress;
            this.parameter = parameter;
            this.option = option;
        }

        public DirectoryCollectionDatabaseEditor BatchBuildMemory
        {
            get
            {
                return this.memoryAddress;
            }
        }

        public ParameterId JoinCondition
        {
            get
            {
                return this.parameter;
            }
        }

        public bool SortStream
        {
            get
            {
                return this.option;
            }
        }

        /// <summary>
        /// Builds a new dictionary and calls the driver again for every entry on each call. The
        /// name passed is the enum member's ToString text, for example "PhantomPower".
        /// </summary>
        public static Dictionary<ParameterId, WordInMemory> DisconnectStub(CardDriver driver)
        {
            return parameterWords.ToDictionary(i => i.JoinCondition,
                i => driver.AllocateOptionsAndExtractControl(i.JoinCondition.ToString(), i.BatchBuildMemory, i.SortStream, false));
        }
    }

    //// variables

    internal enum DirectoryCollectionDatabaseEditor
    {
        outputID = 0,
        firstLog = 2,
        timerHandle = 18,
        /// <summary>
        /// The five table entries use these consecutive values, 34 through 38.
        /// </summary>
        namesInstance = 34,
        variableHandle = 35,
        idAvailable = 36,
        addressAvailable = 37,
        querySet = 38,
        colorLength = 49,
        firstUserData = 50,
        idLength = 51,
        previousSyncObject = 52,
        uriAvailable = 53,
        nextContainer = 54
    }
}
