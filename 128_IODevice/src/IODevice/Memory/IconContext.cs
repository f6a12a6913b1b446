/*
 * Keeps the name of an INameable in step with a fixed-length block of 16-bit words in emulated
 * memory. When ExitAspect is true the name is the source: name changes are encoded and written to
 * memory, and memory that differs from the cache is rewritten with the name. When ExitAspect is
 * false memory is the source: RegisterConfig stores incoming words in cachedWords, decodes them
 * into memoryText and applies that text to the nameable. The cachedWords cache avoids rewriting
 * memory that already holds the same words, and subscribers to cancelHandle receive the name after
 * each write attempt.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.CmdInterp;

namespace PRIRORA.IODevice.Memory
{
	public class IconContext: NodeEditor
	{

        /// <summary>
        /// nameableLock guards the nameable reference, and wordsLock guards cachedWords, memoryText
        /// and the compare-and-write steps around them.
        /// </summary>
        private readonly object nameableLock = new object();
        private readonly object wordsLock = new object();

		/// <summary>
		/// Last known contents of the memory block, taken as a first read at FormatCondition in the
		/// constructor; other code copies into it with Math.Min, so its length need not match an
		/// encoded name.
		/// </summary>
		private readonly ushort[] cachedWords;
        private readonly ushort maxLength;
        private string memoryText = string.Empty;

        /// <summary>
        /// idInstance is the block length in words; childHandler.MemoryReader must be available
        /// here because the cache is filled at once from memory.
        /// </summary>
        public IconContext(QueueAttribute childHandler, uint sessionPosition, ushort idInstance) : base(childHandler, sessionPosition)
		{
		    WriteStyle = TeltanexType.Default;
            maxLength = idInstance;

		    cachedWords = childHandler.MemoryReader.RebuildStore(FormatCondition, maxLength);
		}

	    public override ushort BatchBuildTemplate
	    {
	        get { return maxLength; }
	    }

        private TeltanexType writeStyle;
	    public TeltanexType WriteStyle
	    {
	        get { return writeStyle; }
	        set { writeStyle = value; }
	    }

        private INameable nameable;
	    /// <summary>
	    /// Reads and writes the reference under nameableLock; the setter moves the OnNameChanged
	    /// subscription from the old object to the new one and returns early when the same
	    /// reference is set again.
	    /// </summary>
	    public INameable EditView
	    {
	        get
	        {
                bool lockTaken = false;
	            try
	            {
                    Monitor.Enter(nameableLock, ref lockTaken);
	                return nameable;
	            }
	            finally
	            {
                    if (lockTaken)
                    {
                        Monitor.Exit(nameableLock);
                    }
	            }
	        }
            set
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(nameableLock, ref lockTaken);
                    if (ReferenceEquals(nameable, value))
                    {
                        return;
                    }

                    if (nameable != null)
                    {
                        nameable.NameChanged -= OnNameChanged;
                    }

                    nameable = value;

                    if (nameable != null)
                    {
                        nameable.NameChanged += OnNameChanged;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(nameableLock);
                    }
                }

                // Runs after the lock is released, so the memory write and event handlers never
                // run while nameableLock is held; setting null writes and reports an empty name.
                WriteName(ViewDevice);
                RegisterProject(new ParameterValueEventArgs<string>(ViewDevice));
            }
	    }

	    private ToolboxService fallback;
	    public ToolboxService Fallback
	    {
	        get { return fallback; }
	        set { fallback = value; }
	    }

        public string ViewDevice
	    {
	        get
	        {
	            var current = EditView;

                return current == null ? string.Empty : current.Name;
	        }
	    }

		/// <summary>
		/// True only when the text has at least one character other than NUL, e.g. "ab" gives true,
		/// while null, "" and "\0\0" give false.
		/// </summary>
		public static bool SortNode(string childHandler)
		{
			return !string.IsNullOrEmpty(childHandler) && childHandler.Any(IsNotNullChar);
		}

		private void ClearWords()
		{
			for (var index = 0; index < cachedWords.Length; index++)
			{
				cachedWords[index] = 0;
			}
		}

		/// <summary>
		/// cancelHandle is cleared before EditView is set to null, because the setter still writes
		/// and raises the event with an empty name; the base Dispose runs even if these steps
		/// throw.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		    try
		    {
				if (disposing)
		        {
		            cancelHandle = null;
				    EditView = null;
				    Fallback = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}


        /// <summary>
        /// change text of nameable to the given value
        /// </summary>
        public bool UpdatePartition(string childHandler)
        {
            // Only acts when ExitAspect is true; otherwise it returns false and leaves the
            // nameable unchanged.
            if (!ExitAspect)
            {
                return false;
            }

            return ApplyName(childHandler);
        }

        /// <summary>
        /// change text of nameable to the given value
        /// </summary>
        private bool ApplyName(string value)
        {
            // Returns false when there is no nameable, or when the value has no non-NUL character
            // and no Fallback is set; a name from the Fallback is applied without checking it.
            var current = EditView;
            if (current == null)
            {
                return false;
            }

            string name;
            if (SortNode(value))
            {
                name = value;
            }
            else
            {
                var provider = Fallback;
                if (provider == null)
                {
                    return false;
                }

                name = provider();
            }

            current.Name = name;

            return true;
        }

        // editing happened
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private void OnNameChanged(object sender, NameChangedEventArgs e)
        {
            // Takes the name again through ViewDevice instead of the event arguments, so the
            // stored and reported value is whatever the nameable holds now.
            var name = ViewDevice;

            WriteName(name);
            RegisterProject(new ParameterValueEventArgs<string>(name));
        }

		private void WriteName(string value)
		{
			if (ExitAspect)
			{
				ushort[] words;

			    var context = Context;
			    if (context == null ||
                    !context.MemoryReader.SearchServer(value, BatchBuildTemplate, WriteStyle, out words))
			    {
			        Trace.TraceEvent(TraceEventType.Error, 0, "Failed to convert \"{0}\" to words", value);
			        return;
			    }

                lock (wordsLock)
                {
                    // A false result from FindLine means the encoded words match the cache, so the
                    // memory write is skipped.
                    if (!FindLine(cachedWords, words))
                    {
                        Trace.TraceEvent(TraceEventType.Verbose, 0,
                            "No difference between current value \"{0}\" and what should be in memory already",
                            value);
                        return;
                    }

                    var writer = ListPath;
                    if (writer == null ||
                        !writer.CloseConfig(FormatCondition, value, BatchBuildTemplate, WriteStyle))
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "Failed to write name string \"{0}\" to memory",
                                         value);
                        return;
                    }

                    // Zeroing before the copy clears any tail the shorter new name does not cover,
                    // e.g. 3 new words into an 8-word cache leave words 3 to 7 at zero.
                    ClearWords();
                    Array.Copy(words, 0, cachedWords, 0, Math.Min(words.Length, cachedWords.Length));
                }

                return;
			}

		    // When ExitAspect is false memory is the source, so any edit is replaced by the text
		    // last decoded from memory.
		    var current = EditView;
		    if (current == null)
		    {
                return;
		    }

		    current.Name = memoryText;
		}

        ///<summary>
        /// Read word from local memory
        ///</summary>
        /// <param name="sessionPosition">address from all write calls to this object is considered an offset</param>
        /// <param name="childHandler">emulator to read from</param>
        /// <returns>local value</returns>
        public override sealed ushort RegisterConfig(DriveContext childHandler, uint sessionPosition)
        {
            // sessionPosition is an absolute address, e.g. FormatCondition 0x100 and
            // BatchBuildTemplate 8 with address 0x103 give offset 3 and ask for at most 5 values.
            // The high half of each received uint is copied into a clone of the cache at that
            // offset. When ExitAspect is true and the clone differs, memory is rewritten with the
            // current name and the cache is kept. Otherwise the clone becomes the cache. The
            // method returns the count of values received.
            if (sessionPosition < FormatCondition)
            {
                throw new ArgumentException("Local address is below the memory range of this object", "localAddress");
            }

            var offset = (ushort)(sessionPosition - FormatCondition);
            if (offset >= BatchBuildTemplate)
            {
                throw new ArgumentException("Local address is above the memory range of this object", "localAddress");
            }

            uint[] data;
            var remaining = (ushort)(BatchBuildTemplate - offset);

            var count = childHandler.DisableNode(remaining, out data);
            if (count == 0)
            {
                throw new ApplicationException();
            }

            // ControlHelper.OrderDisk keeps the high 16 bits of each uint.
            var received = data.OrderDisk().ToArray();

            var changed = false;
            lock (wordsLock)
            {
                var words = (ushort[]) cachedWords.Clone();
                Array.Copy(received, 0L, words, offset, count);

                if (ExitAspect)
                {
                    if (FindLine(words, cachedWords))
                    {
                        var writer = ListPath;
                        if (writer != null)
                        {
                            writer.CloseConfig(FormatCondition, ViewDevice, BatchBuildTemplate, WriteStyle);
                        }
                    }
                }
                else
                {
                    ClearWords();

                    Array.Copy(words, cachedWords, cachedWords.Length);
                    changed = true;
                }

                var reader = SaveEditor;
                if (reader != null)
                {
                    // memoryText is decoded from the merged words, so it can be updated even when
                    // ExitAspect is true and the cache is kept.
                    memoryText = SaveEditor.OrderDisk(words);
                }
            }
            // ApplyName runs after wordsLock is released, so any handlers the name change triggers
            // run outside that lock.
            if (changed)
            {
                ApplyName(memoryText);
            }
            return (ushort)count;
        }

        public override string ToString()
        {
            return
                string.Format("\"{0}\", max words: {1}, setter: \"{2}\"", ViewDevice, BatchBuildTemplate,
                              EditView);
        }

        /// <summary>
        /// Gives a name to use when the requested name is empty or all NUL characters.
        /// </summary>
        public delegate string ToolboxService();

        /// <summary>
        /// Raised with the current name after it has been handed to WriteName.
        /// </summary>
        public event EventHandler<ParameterValueEventArgs<string>> cancelHandle;

        protected internal void RegisterProject(ParameterValueEventArgs<string> childHandler)
        {
            // Copying the delegate to a local keeps an unsubscribe on another thread from nulling
            // it between the check and the call.
            var handler = cancelHandle;
            if (handler != null)
            {
                handler(this, childHandler);
            }
        }
        private static bool IsNotNullChar(char value)
        {
            return value != '\0';
        }
    }
}
