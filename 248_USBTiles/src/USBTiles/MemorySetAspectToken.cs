/*
 * Three RegistrySettingsAspectToken subclasses, each holding one value that is sent as a device
 * command when set and again from DeployBuilder. The commands are an int under code 30, a bool
 * under 21 and a ushort under 22. Every send runs under a lock on the inherited pathCache, and the
 * string from EnableControl travels with the finished command to sessionCache.SearchConfig.
 */
namespace USBTiles
{
    public class MemorySetAspectToken : RegistrySettingsAspectToken
    {
        private int firstHandler;

        public MemorySetAspectToken(TemplateInfoAspectToken queryID, int activeFont)

            : base(queryID, activeFont)
        {
            firstHandler = 0;
        }

        public int ViewCondition
        {
            get
            {
                return firstHandler;
            }
            set
            {
                // The equality check runs before the lock, so setting the current value again
                // sends nothing.
                if (firstHandler == value)
                    return;

                lock (pathCache)
                {
                    firstHandler = value;
                    SendCondition();
                }

            }
        }

        public override void DeployBuilder()
        {
            lock (pathCache)
            {
                SendCondition();
            }
        }

        private void SendCondition()
        {
            USBUtils.EmulatorOptionsAspectToken commandMode = USBUtils.EmulatorOptionsAspectToken.ReplaceDeployment((byte)30);
            commandMode.GenerateReference((byte)uriHandle);
            // Sent as 16 bits, so values wrap. For example, 70000 goes out as 4464 (70000 −
            // 65536).
            commandMode.IncreaseStore((ushort)firstHandler);
            commandMode.CloseEmulator();
            string commandInfo = EnableControl(30);
            // Only this command runs string.Format with the inherited activeFont before sending,
            // filling any {0} placeholder in the code-30 string.
            string commandPrototype = string.Format(commandInfo, activeFont);
            sessionCache.SearchConfig(commandPrototype, commandMode);
        }
    }



    public class ConditionServiceAspectToken : RegistrySettingsAspectToken
    {
        private bool currentCaption;

        public ConditionServiceAspectToken(TemplateInfoAspectToken queryID, int activeFont)

            : base(queryID, activeFont)
        {
            currentCaption = false;
        }

        public bool ClearPath
        {
            get
            {
                return currentCaption;
            }
            // No change check here, so every assignment sends a command, even with the same value.
            set
            {
                lock (pathCache)
                {
                    currentCaption = value;

                    USBUtils.EmulatorOptionsAspectToken clearCache = USBUtils.EmulatorOptionsAspectToken.ReplaceDeployment((byte)21);
                    // The handle is written as a 16-bit value followed by the bool, unlike the
                    // other commands, which write it as a single byte.
                    clearCache.IncreaseStore((ushort)uriHandle);
                    clearCache.DeployAspect(currentCaption);
                    clearCache.CloseEmulator();
                    string commandInfo = EnableControl(21);
                    sessionCache.SearchConfig(commandInfo, clearCache);
                }


            }
        }

        public override void DeployBuilder()
        {
            lock (pathCache)
            {
                // Assigning the stored value back to itself resends it because the setter never
                // compares.
                ClearPath = currentCaption;
            }
        }
    }


    public class PaneServiceAspectToken : RegistrySettingsAspectToken
    {
        private ushort categoryLength;

        public PaneServiceAspectToken(TemplateInfoAspectToken queryID, int activeFont)

            : base(queryID, activeFont)
        {
            categoryLength = 0;
        }

        public ushort DeployIcon
        {
            get
            {
                return categoryLength;
            }
            set
            {
                lock (pathCache)
                {
                    // Only a changed value is sent; DeployBuilder resends regardless.
                    if (value != categoryLength)
                    {
                        categoryLength = value;
                        UncheckEmulator();
                    }
                }


            }
        }

        public override void DeployBuilder()
        {
            lock (pathCache)
            {
                UncheckEmulator();
            }
        }



        private void UncheckEmulator()
        {
            USBUtils.EmulatorOptionsAspectToken querySystem = USBUtils.EmulatorOptionsAspectToken.ReplaceDeployment((byte)22);
            querySystem.GenerateReference((byte)uriHandle);
            querySystem.IncreaseStore(categoryLength);
            querySystem.CloseEmulator();
            string commandInfo = EnableControl(22);
            sessionCache.SearchConfig(commandInfo, querySystem);
        }
    }
}
