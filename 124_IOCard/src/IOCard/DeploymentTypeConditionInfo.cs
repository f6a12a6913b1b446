using PRIRORA.IODevice.Memory;
using System.Linq;
using System.Collections.Generic;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// The available keys as they are being stored in the memory.
    /// </summary>
    internal enum FunctionTokenConditionInfo
    {
        PreviousDisk = 0,
        /// <summary>
        /// Each key is an offset from the previous one, so changing one increment moves every key
        /// after it; the gaps reserve room for multi-word values.
        /// </summary>
        NextTrack = PreviousDisk + 2,
        PartitionSet = NextTrack + 16,
        /// <summary>
        /// Worked values: NextTrack is 0 + 2 = 2, PartitionSet is 2 + 16 = 18, and ActiveHandler is
        /// 18 + 16 = 34.
        /// </summary>
        ActiveHandler = PartitionSet + 16,
        /// <summary>
        /// The five preamp keys sit next to each other: ActiveHandler through IndicatorNavigates
        /// are 34 to 38.
        /// </summary>
        CurrentWindow = ActiveHandler + 1,
        DeploymentNotes = CurrentWindow + 1,
        FunctionSection = DeploymentNotes + 1,
        IndicatorNavigates = FunctionSection + 1,
        /// <summary>
        /// This skips 11 keys, so PreviousKeyword is 38 + 11 = 49 and the keys after it run from 50
        /// to 54.
        /// </summary>
        PreviousKeyword = IndicatorNavigates + 11,
        RecordBlock = PreviousKeyword + 1,
        TaskIndex = RecordBlock + 1,
        IndicatorCaption = TaskIndex + 1,
        SelectTask = IndicatorCaption + 1,
        InviteDetails = SelectTask + 1
    }


    /// <summary>
    /// A struct used to describe which memory key holds the value of a given ADC parameter.
    /// </summary>
    internal struct DeploymentTypeConditionInfo
    {
        private readonly FunctionTokenConditionInfo memoryKey;
        private readonly PRIRORA.IOCard.Adc.ParameterId parameterId;
        private readonly bool memoryOption;

        /// <summary>
        /// Creates an option from a memory key, the ADC parameter it belongs to and the flag
        /// used when its memory word is opened.
        /// </summary>
        /// <param name="memoryKey">The memory key holding the value</param>
        /// <param name="parameterId">The ADC parameter the value is reported to</param>
        /// <param name="memoryOption">The flag passed on when the memory word is opened</param>
        private DeploymentTypeConditionInfo(FunctionTokenConditionInfo memoryKey, PRIRORA.IOCard.Adc.ParameterId parameterId, bool memoryOption)
        {
            this.memoryKey = memoryKey;
            this.parameterId = parameterId;
            this.memoryOption = memoryOption;
        }


        /// <summary>
        /// The list of options available, along with their memory keys and ADC parameters.
        /// </summary>
        private static readonly DeploymentTypeConditionInfo[] optionsCollection = new[]
        {
            new DeploymentTypeConditionInfo(FunctionTokenConditionInfo.ActiveHandler, PRIRORA.IOCard.Adc.ParameterId.PhantomPower, false),
            new DeploymentTypeConditionInfo(FunctionTokenConditionInfo.CurrentWindow, PRIRORA.IOCard.Adc.ParameterId.Attention, false),
            new DeploymentTypeConditionInfo(FunctionTokenConditionInfo.DeploymentNotes, PRIRORA.IOCard.Adc.ParameterId.Pad, false),
            new DeploymentTypeConditionInfo(FunctionTokenConditionInfo.FunctionSection, PRIRORA.IOCard.Adc.ParameterId.HpfIn, false),
            new DeploymentTypeConditionInfo(FunctionTokenConditionInfo.IndicatorNavigates, PRIRORA.IOCard.Adc.ParameterId.Limiter, false),
        };

        #region Public Access
        /// <summary>
        /// Receive the memory key of this option
        /// </summary>
        public FunctionTokenConditionInfo FormatLine { get { return this.memoryKey; } }

        /// <summary>
        /// Receive the ADC parameter this option reports to
        /// </summary>
        public PRIRORA.IOCard.Adc.ParameterId CheckMenu { get { return this.parameterId; } }

        /// <summary>
        /// Receive the flag passed on when the memory word is opened
        /// </summary>
        public bool NavigateLine { get { return this.memoryOption; } }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the dictionary of memory words for all options, opened through the given driver.
        /// </summary>
        /// <param name="driver">The card driver used to open the memory words</param>
        /// <returns>The <see cref="Dictionary{TKey,TValue}"/> mapping each ADC parameter to its memory word</returns>
        public static Dictionary<PRIRORA.IOCard.Adc.ParameterId, WordInMemory> CheckSelection(PRIRORA.IOCard.CardDriver driver)
        {
            // ToDictionary throws ArgumentException if two options share a ParameterId, so each
            // parameter may appear only once in optionsCollection. It runs at once, so every call
            // opens all five memory words again and never returns a cached dictionary. The
            // parameter's enum name is passed as the word's name. A null driver fails only when
            // the first word is opened.
            return optionsCollection.ToDictionary(
                option => option.CheckMenu,
                option => driver.OpenGroupAndDisconnectNetwork(option.CheckMenu.ToString(), option.FormatLine,
                option.NavigateLine, false));
        }
        #endregion
    }
}
