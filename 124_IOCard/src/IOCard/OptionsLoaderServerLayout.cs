/*
 * Holds a card configuration as a card type plus four ushort counts, and keeps four preset
 * configurations that can be found by an integer card code. AttachNode looks the code up in
 * standardConfigurations and returns the shared preset, or null when the code is not there.
 * Instances built with the public constructor have IsStandard false and all counts zero until
 * someone sets them.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
    public class OptionsLoaderServerLayout
    {
        public const int nextPropStore = 0x10;
        public const int syncObjectCache = 0x10;
        public const int activeManager = 0x10;
        public const int wrapperDisposed = 0x10;
        /// <summary>
        /// Preset with CheckMenuItem and NavigateDialog set to 16; CopyEmulator and UpdateDisk stay
        /// 0.
        /// </summary>
        public static readonly OptionsLoaderServerLayout firstName = new OptionsLoaderServerLayout(ToolboxEditorServerLayout.nextPropStore)
        {
            IsStandard = true,
            CheckMenuItem = 0x10,
            NavigateDialog = 0x10
        };
        /// <summary>
        /// Same type as firstName, but only CheckMenuItem is 16.
        /// </summary>
        public static readonly OptionsLoaderServerLayout filterInitialized = new OptionsLoaderServerLayout(ToolboxEditorServerLayout.nextPropStore)
        {
            IsStandard = true,
            CheckMenuItem = 0x10
        };
        /// <summary>
        /// Same type, but only NavigateDialog is 16.
        /// </summary>
        public static readonly OptionsLoaderServerLayout timerInstance = new OptionsLoaderServerLayout(ToolboxEditorServerLayout.nextPropStore)
        {
            IsStandard = true,
            NavigateDialog = 0x10
        };
        /// <summary>
        /// Uses the other card type and sets CopyEmulator and UpdateDisk to 16 instead.
        /// </summary>
        public static readonly OptionsLoaderServerLayout firstKeywords = new OptionsLoaderServerLayout(ToolboxEditorServerLayout.syncObjectCache)
        {
            IsStandard = true,
            CopyEmulator = 0x10,
            UpdateDisk = 0x10
        };
        /// <summary>
        /// Static initializers run in textual order, so this map must stay below the presets or its
        /// values would be null. A duplicate key would make type initialization fail.
        /// </summary>
        private static readonly Dictionary<int, OptionsLoaderServerLayout> standardConfigurations = new Dictionary<int, OptionsLoaderServerLayout>()
        {
            { 19, firstName },
            { 18, filterInitialized },
            { 17, timerInstance },
            { 35, firstKeywords }
        };
        /// <summary>
        /// Returns the shared preset itself, so setting its public counts changes them for every
        /// later caller.
        /// </summary>
        public static OptionsLoaderServerLayout AttachNode(int cardCode)
        {
            if (!standardConfigurations.ContainsKey(cardCode))
                return null;
            return standardConfigurations[cardCode];
        }
        private readonly ToolboxEditorServerLayout cardType;
        private ushort checkMenuItem;
        private ushort navigateDialog;
        private ushort copyEmulator;
        private ushort updateDisk;
        public OptionsLoaderServerLayout(ToolboxEditorServerLayout type)
        {
            cardType = type;
        }

        public ToolboxEditorServerLayout InsertSymbol
        {
            get
            {
                return cardType;
            }
        }

        private bool isStandard;
        public bool IsStandard
        {
            get
            {
                return isStandard;
            }
            // The private setter means only the presets in this class are marked standard.
            private set
            {
                isStandard = value;
            }
        }
        public ushort CheckMenuItem
        {
            get
            {
                return checkMenuItem;
            }
            set
            {
                checkMenuItem = value;
            }
        }
        public ushort NavigateDialog
        {
            get
            {
                return navigateDialog;
            }
            set
            {
                navigateDialog = value;
            }
        }
        public ushort CopyEmulator
        {
            get
            {
                return copyEmulator;
            }
            set
            {
                copyEmulator = value;
            }
        }
        public ushort UpdateDisk
        {
            get
            {
                return updateDisk;
            }
            set
            {
                updateDisk = value;
            }
        }
    }
}
