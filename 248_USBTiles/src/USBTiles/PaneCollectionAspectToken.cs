using System;

using USBUtils;

namespace USBTiles
    {
    /// <summary>
    /// Tile holding a display bitmap and sending its changed blocks to the hardware.
    /// </summary>
    public class PaneCollectionAspectToken : RegistrySettingsAspectToken
        {
        public PaneCollectionAspectToken(TemplateInfoAspectToken templateInfo, int tileNumber)
            : base(templateInfo, tileNumber)
            {
            Bitmap = new DiskSettingsAspectToken();
            // The timer is created without starting; namesMenu arms it as a one-shot on each send.
            screenSettings = new System.Threading.Timer(namesContext);
            }

        /// <summary>
        /// The bitmap currently shown by the tile.
        /// </summary>
        public DiskSettingsAspectToken Bitmap
            {
            get
                {
                return propStoreLength;
                }
            private set
                {
                propStoreLength = value;
                }
            }

        // Destructor
        ~PaneCollectionAspectToken()
            {
            if (screenSettings != null)
                {
                screenSettings.Dispose();
                screenSettings = null;
                }
            }

        /// <summary>
        /// Forgets the data last sent and sends the whole bitmap again.
        /// </summary>
        public override void DeployBuilder()
            {
            // Clearing the stored copy makes the next send transmit all four blocks.
            lock(this.propStoreName)
                {
                this.namesHandleMime = null;
                }

            this.UncheckEmulator();
            }

        void namesMenu()
            {
            // Sends are held back for 100 ms after each one; frames drawn in that time are copied
            // into labelPascal and sent when the timer fires.
            this.repaintForce = true;
            this.screenSettings.Change(propStoreNote, -1);
            }

        void namesContext(object queryEngine)
            {
            lock(this.propStoreName)
                {
                this.repaintForce = false;

                this.PathMaintainCalibNewZoneExhook(this.labelPascal);
                }
            }

        /// <summary>
        /// Sends the current bitmap to the hardware.
        /// </summary>
        public void UncheckEmulator()
            {
            this.UncheckEmulator(this.propStoreLength);
            }

        /// <summary>
        /// Sends the given bitmap to the hardware, or keeps it until the update delay has passed.
        /// </summary>
        /// <param name="queryEngine">The bitmap to send.</param>
        public void UncheckEmulator(DiskSettingsAspectToken queryEngine)
            {
            lock(this.propStoreName)
                {
                if (this.repaintForce)
                    {
                    // Copies the bytes so later drawing into the source cannot change the pending
                    // frame.
                    queryEngine.SaveOptions.CopyTo(this.labelPascal, 0);
                    }
                else
                    {
                    this.propStoreLength = queryEngine;
                    this.PathMaintainCalibNewZoneExhook(this.propStoreLength.SaveOptions);
                    }
                }
            }

        /// <summary>
        /// Sends the blocks of the byte array that changed since the last update.
        /// </summary>
        /// <param name="layoutArray">The bitmap data to send.</param>
        void PathMaintainCalibNewZoneExhook(byte[] layoutArray)
            {
            // Padded to 192 bytes, so a shorter array is sent with zeros at the end; a longer one
            // throws.
            byte[] socketValue = new byte[192];
            for (int descriptorResult = 0; descriptorResult < layoutArray.Length; descriptorResult++)
                {
                    socketValue[descriptorResult] = layoutArray[descriptorResult];
                }

            lock(this.propStoreName)
                {
                this.namesMenu();
                
                // First time (after starting an emulator), send all blocks
                if (this.namesHandleMime == null)
                    {
                    // 192 bytes are sent as four 48-byte blocks, each with its own command.
                    for (uint tagAlign = 0; tagAlign < 4; tagAlign++)
                        {
                        this.FlashUtilsUpdateCalibration(socketValue, tagAlign);
                        }
                    this.namesHandleMime = new byte[192];
                    }
                // Only use changed data to save time, subsequently
                else
                    {
                    for (uint tagAlign = 0; tagAlign < 4; tagAlign++)
                        {
                        // A block is sent only when any of its 48 bytes differs from the copy last
                        // sent.
                        if (!FlashUtilsMergeCalibrationData(this.namesHandleMime, socketValue, tagAlign))
                            {
                            this.FlashUtilsUpdateCalibration(socketValue, tagAlign);
                            }
                        }
                    }
                // Remember the data sent.
                socketValue.CopyTo(this.namesHandleMime, 0);
                }
            }

        private static bool FlashUtilsMergeCalibrationData(byte[] paintContext, byte[] relayFormat, uint tagAlign)
            {
            // Example: block 2 covers bytes 96 to 143.
            uint fieldSize = tagAlign * 48;
            uint namesIp = fieldSize + 48;

            for (uint namesStub = fieldSize; namesStub < namesIp; namesStub ++)
                {
                if (paintContext[namesStub] != relayFormat[namesStub])
                    return false;
                }
            return true;
            }

        private void FlashUtilsUpdateCalibration(byte[] socketQuery, uint tagAlign)
            {
            EmulatorOptionsAspectToken clientInfo = null;

            string menuPath;
            lock(this.pathCache)
                {
                clientInfo = EmulatorOptionsAspectToken.ReplaceDeployment((byte)28);
                clientInfo.GenerateReference((byte)this.uriHandle);
                clientInfo.GenerateReference((byte)tagAlign);
                clientInfo.ExitBuilder(socketQuery, (int)(tagAlign * 48), 48);
                clientInfo.CloseEmulator();
                // The key holds the block index, so a pending block is queued apart from the other
                // blocks.
                menuPath = String.Format("{0}_{1}", this.EnableControl(28), tagAlign);

                sessionCache.SearchConfig(menuPath, clientInfo, true);
                }
            }

        /// <summary>
        /// Sends command 44 with the given flag to the hardware.
        /// </summary>
        /// <param name="queryEngine">The flag to send.</param>
        public void ToggleMethod(bool queryEngine)
            {
            EmulatorOptionsAspectToken selectList = EmulatorOptionsAspectToken.ReplaceDeployment((byte)44);
            selectList.GenerateReference((byte)this.uriHandle);
            selectList.GenerateReference(queryEngine ? (byte)1 : (byte)0);
            selectList.CloseEmulator();
            // Unlike the bitmap blocks, this command is queued with the last flag false.
            sessionCache.SearchConfig(EnableControl(44), selectList, false);
            }

        //
        // Private Members
        //

        private DiskSettingsAspectToken propStoreLength;
        private System.Threading.Timer screenSettings;
        private readonly object propStoreName = new object();
        private bool repaintForce = false;

        private byte[] namesHandleMime;
        private readonly byte[] labelPascal = new byte[192];

        private const byte descriptorWithin = 4;
        private const byte offsetAllowing = (byte)48u;
        private const int propStoreNote = 100;
        public const int session = (int)48u;
        public const int cancelList = (int)32u;
        }
    }
