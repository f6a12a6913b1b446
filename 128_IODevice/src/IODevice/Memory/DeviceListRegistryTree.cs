using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
    public class DeviceListRegistryTree : BuilderContextRegistryTree
    {
        /// <summary>
        /// A link to the device that is basing the registry
        /// </summary>
        private INameable device;

        /// <summary>
        /// The memory allocated to the registry
        /// </summary>
        private readonly ushort[] memoryWords;

        private readonly ushort wordLength;

        /// <summary>
        /// The event occurs when the device`s name has been changed
        /// </summary>
        public event EventHandler<ParameterValueEventArgs<string>> nodeDisposedAndcancelInitialized;

        private AddinEventArgsRegistryTree writeStyle;
        private ProcessLayoutRegistryTree fallbackProvider;

        public DeviceListRegistryTree(BuilderContextRegistryTree.LineHelperRegistryTree context, uint address, ushort length) : 
            base(context, address)
        {
            WriteStyle = AddinEventArgsRegistryTree.atlNameValue;
            wordLength = length;
            // The registry keeps the word buffer handed out by the memory reader for its address
            // and length, and later reads and writes use that buffer.
            memoryWords = context.MemoryReader.InsertPane(TestContext, wordLength);
        }

        /// <summary>
        /// Returns the word length
        /// </summary>
        public override ushort TestOptions
        {
            get { return wordLength; }
        }

        /// <summary>
        /// The method of marshalling the registry
        /// </summary>
        public AddinEventArgsRegistryTree WriteStyle
        {
            get { return writeStyle; }
            set { writeStyle = value; }
        }

        /// <summary>
        /// Returns or sets the device that is basing the registry
        /// </summary>
        public INameable ViewContextAndTestStream
        {
            get
            {
                lock (deviceSync)
                    return device;
            }

            set
            {
                lock (deviceSync)
                {
                    // Setting the same device again does nothing and sends no event.
                    if (device == value)
                        return;

                    // Unsubscribing from the old device keeps it from raising name updates after
                    // it has been replaced.
                    if (device != null)
                        device.NameChanged -= OnDeviceNameChanged;

                    device = value;

                    if (device != null)
                        device.NameChanged += OnDeviceNameChanged;
                }

                // Runs outside deviceSync; the name is read back through the getter, which takes
                // the lock again.
                WriteNameToMemory(RebuildDomain);
                CloseTeltanexAndTestStream(new ParameterValueEventArgs<string>(RebuildDomain));
            }
        }

        public ProcessLayoutRegistryTree Fallback
        {
            get { return fallbackProvider; }
            set { fallbackProvider = value; }
        }

        /// <summary>
        /// Returns the value currently being set for the device name
        /// </summary>
        public string RebuildDomain
        {
            get
            {
                var list = ViewContextAndTestStream;
                // With no device the name is empty, which ConnectNetworkAndTestStream treats as
                // invalid.
                return (list == null) ? string.Empty : list.Name;
            }
        }

        /// <summary>
        /// Determines whether the string is a valid device name
        /// </summary>
        public static bool ConnectNetworkAndTestStream(string name)
        {
            // A name that is only '\0' characters counts as empty, since zeroed memory decodes to
            // such characters.
            return !string.IsNullOrEmpty(name) && name.Any(IsNonZero);
        }

        /// <summary>
        /// Zeroes the registry
        /// </summary>
        private void ClearMemory()
        {
            for (var i = 0; i < memoryWords.Length; i++)
                memoryWords[i] = 0;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Clearing handlers first stops listeners from getting the name change raised
                    // by setting the device to null below.
                    nodeDisposedAndcancelInitialized = null;
                    ViewContextAndTestStream = null;
                    Fallback = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Sets the new device name if it is valid or the default one otherwise.
        /// Does not change the registry
        /// </summary>
        /// <param name="name">The new device name value</param>
        /// <returns>
        /// Returns true if completed (or the name is the same as the existing one) or false 
        /// if <see cref="DeviceListRegistryTree.ViewContextAndTestStream">the device name</see> or 
        /// <see cref="DeviceListRegistryTree.Fallback"/> is not set
        /// </returns>
        public bool UnregisterStreamAndTestStream(string name)
        {
            // When ListAssembly is false the name is never assigned and the method returns false.
            return ListAssembly && AssignName(name);
        }

        /// <summary>
        /// Assigns a new value to the device name
        /// </summary>
        /// <param name="newName">The new device name</param>
        /// <returns>
        /// Returns true if the name assigned or false if
        /// <see cref="DeviceListRegistryTree.ViewContextAndTestStream">the device name</see> or 
        /// <see cref="DeviceListRegistryTree.Fallback"/> is not set
        /// </returns>
        private bool AssignName(string newName)
        {
            var list = ViewContextAndTestStream;
            if (list == null)
                return false;

            string name;
            if (ConnectNetworkAndTestStream(newName))
                name = newName;
            else
            {
                var fallback = Fallback;
                if (fallback == null)
                    return false;

                // An invalid name is replaced with the fallback's output, which is assigned
                // without being checked.
                name = fallback();
            }

            list.Name = name;
            return true;
        }

        /// <summary>
        /// The event handler for attached device`s NameChanged event
        /// </summary>
        private void OnDeviceNameChanged(object sender, NameChangedEventArgs e)
        {
            var name = RebuildDomain;

            WriteNameToMemory(name);
            CloseTeltanexAndTestStream(new ParameterValueEventArgs<string>(name));
        }

        /// <summary>
        /// Sends the value to registry
        /// </summary>
        private void WriteNameToMemory(string name)
        {
            if (ListAssembly)
            {
                ushort[] words;
                if (Context == null || !Context.MemoryReader.JoinAspect(name, TestOptions, WriteStyle, out words))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, @"Failed to convert ""{0}"" to words", name);
                    return;
                }
                
                // The compare, the device write and the buffer update run under one lock so that
                // CloneCommand can't interleave with them.
                lock (memorySync)
                {
                    // If the encoded words already match memory, the device write is skipped.
                    if (!SelectPathAndTestStream(memoryWords, words))
                    {
                        Trace.TraceEvent(TraceEventType.Verbose, 0, @"No difference between current value ""{0}"" and what should be in memory already", name);
                        return;
                    }
                    
                    if (DisableProjectAndTestStream == null || !DisableProjectAndTestStream.SplitStore(TestContext, name, TestOptions, WriteStyle))
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, @"Failed to write name string ""{0}"" to memory", name);
                        return;
                    }

                    // Clearing first zero-pads the buffer when the new name encodes to fewer words
                    // than the registry holds.
                    ClearMemory();
                    Array.Copy(words, 0, memoryWords, 0, Math.Min(words.Length, memoryWords.Length));
                }

                return;
            }

            // When ListAssembly is false, memory is the source of truth: the device gets back the
            // name last decoded from memory.
            if (ViewContextAndTestStream != null)
                ViewContextAndTestStream.Name = nameCopy;
        }

        /// <summary>
        /// Intended for synchronization
        /// </summary>
        private readonly object deviceSync = new object();

        /// <summary>
        /// Intended for synchronization
        /// </summary>
        private readonly object memorySync = new object();

        /// <summary>
        /// The copy of the device name
        /// </summary>
        private string nameCopy = string.Empty;

        public sealed override ushort CloneCommand(PageDictionaryRegistryTree window, uint localAddress)
        {
            if (localAddress < TestContext)
                throw new ArgumentException(@"Local address is below the memory range of this object", @"localAddress");

            // p is the word offset inside this registry; for example, TestContext 100 with
            // localAddress 103 gives p 3.
            var p = (ushort)(localAddress - TestContext);
            if (p >= TestOptions)
                throw new ArgumentException(@"Local address is above the memory range of this object", @"localAddress");

            uint[] array;
            var amountWords = (ushort)(TestOptions - p);
            // Reads at most up to the end of this registry, so a wider window can't spill into the
            // next registry.
            var read = window.DisconnectDialog(amountWords, out array);
            if (read == 0)
                throw new ApplicationException();

            var newWords = DiskDictionaryRegistryTree.UnregisterEditor(array).ToArray();

            var sendResults = false;
            ushort[] sendWords;

            lock (memorySync)
            {
                // The new words are merged into a copy of the buffer, so both compare paths can
                // see the old and new content.
                sendWords = (ushort[])memoryWords.Clone();
                Array.Copy(newWords, 0, sendWords, p, read);

                if (ListAssembly)
                {
                    // When ListAssembly is true, memory is not updated here; if the content
                    // differs, the device's current name is written back instead.
                    if (SelectPathAndTestStream(sendWords, memoryWords))
                        if (DisableProjectAndTestStream != null)
                            DisableProjectAndTestStream.SplitStore(TestContext, RebuildDomain, TestOptions, WriteStyle);
                }
                else
                {
                    ClearMemory();
                    Array.Copy(sendWords, 0, memoryWords, 0, memoryWords.Length);
                    sendResults = true;
                }

                // nameCopy is decoded from the merged words on both paths, not from the stored
                // buffer.
                if (SaveDockingPaneAndTestStream != null)
                    nameCopy = SaveDockingPaneAndTestStream.UnregisterEditor(sendWords);
            }

            // AssignName runs outside memorySync, so the device's NameChanged handler can take
            // that lock again without deadlock.
            if (sendResults)
                AssignName(nameCopy);

            return (ushort)read;
        }

        /// <summary>
        /// Returns a string represrntation of the class instance
        /// </summary>
        public override string ToString()
        {
            return string.Format(@"""{0}"", max words: {1}, setter: ""{2}""", RebuildDomain, TestOptions, ViewContextAndTestStream);
        }

        public delegate string ProcessLayoutRegistryTree();

        /// <summary>
        /// Called when the device`s name has been changed
        /// </summary>
        protected internal void CloseTeltanexAndTestStream(ParameterValueEventArgs<string> e)
        {
            var handler = nodeDisposedAndcancelInitialized;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Returns true if the character is not zero
        /// </summary>
        private static bool IsNonZero(char c)
        {
            return c != 0;
        }
    }
}
