#region Using Directives

using System;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Base class for logical devices
    /// </summary>
    public abstract class DialogManagerRegistryTree : BuilderContextRegistryTree
    {
        #region Constants

        /// <summary>
        /// Parameter is index of valid connector (0..1)
        /// </summary>
        public const Int32 firstFilterAndcancelInitialized = 0x0002;
        /// <summary>
        /// Parameter is index of valid daisy chain entry (0..15)
        /// </summary>
        public const Int32 captionListAndcancelInitialized = 0x0001;
        /// <summary>
        /// Maximum daisy chain entry index
        /// </summary>
        public const Int32 idAndcancelInitialized = 0x0010;

        #endregion

        #region Abstract

        /// <summary>
        /// Each implementation has a requested initialization level
        /// </summary>
        public abstract ushort RebuildDomain { get; }

        /// <summary>
        /// Only the base constructor runs; subclasses supply the requested value through
        /// RebuildDomain.
        /// </summary>
        protected internal DialogManagerRegistryTree(LineHelperRegistryTree device, UInt32 enableRegister)
            : base(device, enableRegister)
        {
        }

        protected abstract void CleanMenuItem(UInt16 configuration);

        #endregion

        #region Implementation of DriveOptionsRegistryTree

        /// <summary>
        /// Hardware self-test implementation is determined with a table when
        /// dependant memory types have been detected and configured
        /// </summary>
        public override ushort TestOptions
        {
            get
            {
                // Always reports the single-chain-entry parameter kind (0x0001) unless overridden.
                return captionListAndcancelInitialized;
            }
        }

        /// <summary>
        /// Array of addresses for individual memory locations on a page
        /// subordinate to this device (i.e. EEPROMs)
        /// </summary>
        public virtual LineSiteRegistryTree[] EnableConfig
        {
            // Null means no subordinate devices; Dispose skips cleanup in that case.
            get { return null; }
        }

        /// <summary>
        /// Perform additional clone implementation
        /// </summary>
        protected virtual void SaveContext()
        {
            // Writable hardware is pushed to the requested value; otherwise the current value is
            // read back and handed to CleanMenuItem.
            if (this.ListAssembly)
            {
                LineListRegistryTree hardware = DisableProjectAndTestStream;
                if (hardware != null)
                {
                	// Perform any/all outstanding operations synchronously
                    hardware.NavigateSolution(this.TestContext, RebuildDomain);
                }
            }
            else
            {
                UInt16 result;
                if (this.UpdateFormAndTestStream(out result))
                {
                    this.CleanMenuItem(result);
                }
            }
        }

        #endregion

        /// <summary>
        /// Hardware self-test result
        /// </summary>
        /// <param name="result">Self-test result if function returns true</param>
        /// <returns>True if self-test was possible</returns>
        public Boolean UpdateFormAndTestStream(out UInt16 result)
        {
            // Zero in result whenever the method returns false, so callers cannot use a stale
            // value.
            result = 0;
            ViewEditorRegistryTree input = SaveDockingPaneAndTestStream;
            if (input == null)
            {
                return false;
            }
            // Reads the word at this device's register through the memory map reader.
            result = input.InsertPane(TestContext);
            return true;
        }

        #region Overrides of BuilderContextRegistryTree

        public sealed override ushort CloneCommand(PageDictionaryRegistryTree configuration, UInt32 enableOverride)
        {
            // Takes one half of the stored configuration word as the flags before the
            // configuration is advanced.
            ushort flags = DiskDictionaryRegistryTree.JoinAspect(configuration.SplitStore());
            // Marks the configuration as handled at chain-entry level before the flags are
            // applied.
            configuration.NavigateSolution((ushort)captionListAndcancelInitialized);
            CleanMenuItem(flags);

            // Successful detection
            return captionListAndcancelInitialized;
        }

        #endregion

        /// <summary>
        /// Attempt to correct configuration problems on this device
        /// </summary>
        /// <returns>True if correction was successful</returns>
        public Boolean EditLineAndTestStream()
        {
        	// This is irrelevant if device is not hardware
            if (!this.ListAssembly)
            {
                // Devices without writable memory report failure instead of attempting a write.
                return false;
            }
            LineListRegistryTree output = DisableProjectAndTestStream;
            // False if the writer is gone or the write to the register did not complete.
            return (output != null) && output.NavigateSolution(TestContext, RebuildDomain);
        }

        /// <summary>
        /// Perform additional dispose operations
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    LineSiteRegistryTree[] dependents = EnableConfig;
                    if (dependents != null)
                    {
                        // Subordinate devices are released before the base clears the context they
                        // may rely on.
                        dependents.ConnectWindow();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Determine which bits in a test result are different
        /// </summary>
        /// <param name="result">Testing result</param>
        /// <param name="expected">Test value</param>
        /// <returns>Index of each bit that is different</returns>
        public static Int32[] InsertDirectoryAndTestStream(UInt16 result, UInt16 expected)
        {
            // Compares only the low 16 bits (indexes 0..15); e.g. result 0x0005 and expected
            // 0x0004 give {0}.
            Int32[] relative;
            
            // Connection configuration correction flags
            UInt16 callConnection = result;
            
            // Requested connection configuration correction flags
            UInt16 loadConnection = expected;
            
            // Correction is required for which connections?
            relative =
                Enumerable.Range(0, (Int32) idAndcancelInitialized)
                    .Where(index => (callConnection & (1 << index)) != (loadConnection & (1 << index))).ToArray();
            return relative;
        }
    }
}
