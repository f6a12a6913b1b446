/*
 * Mirrors the name of an attached nameable object into a fixed-size block of device memory, and
 * back again. When a nameable is attached or its name changes, the name is encoded to words and
 * written only if it differs from a local mirror of the block, and ValueUpdated subscribers are
 * then told the current value. When device memory changes, HandleMemoryChanged merges the changed
 * words into a copy of the mirror. A writable block is then rewritten from the current name, while
 * a read-only block adopts the memory contents as the nameable's new name. One lock guards the
 * nameable reference and another guards the mirror.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Block memory reader and writer for the name of an <see cref="SolraLor.INameable"/>
    /// </summary>
    public class NameStringInMemory : BlockOfMemory
    {
        #region DELEGATES

        /// <summary>
        /// Supplies the replacement name when UncheckedSet is given a value that fails IsValid.
        /// </summary>
        public delegate string NullOrWhiteSpaceFallback();

        #endregion DELEGATES

        #region FIELDS

        /// <summary>
        /// Guards only the _nameable reference and its NameChanged subscription, not the memory
        /// mirror.
        /// </summary>
        private readonly object _nameSetProtectorForDesignList = new object();
        /// <summary>
        /// Serialises use of _localMemoryMirror between name-driven writes and HandleMemoryChanged.
        /// </summary>
        private readonly object _memoryProtector = new object();
        /// <summary>
        /// Last known contents of the block, MaxWords long, compared with freshly encoded names so
        /// that an unchanged name causes no write.
        /// </summary>
        private readonly ushort[] _localMemoryMirror;
        private readonly ushort _ushortLength;
        /// <summary>
        /// String decoded from memory by the last HandleMemoryChanged call; it starts empty and is
        /// used to put the nameable's name back when the block cannot be written.
        /// </summary>
        private string _lastLoggedString = string.Empty;
        private StringWriteStyles _writeStyle;
        private INameable _nameable;
        private NullOrWhiteSpaceFallback _fallbackToUseForNullOrWhiteSpace;
        /// <summary>
        /// Backing delegate for ValueUpdated, swapped by compare-and-exchange in the event
        /// accessors.
        /// </summary>
        private EventHandler<ParameterValueEventArgs<string>> _valueUpdated;

        #endregion FIELDS

        #region PROPERTIES

        public override ushort MaxWords => _ushortLength;

        /// <summary>
        /// Style of write (padding)
        /// </summary>
        public StringWriteStyles WriteStyle
        {
            get => _writeStyle;
            set => _writeStyle = value;
        }

        public INameable NameableObject
        {
            get
            {
                lock (_nameSetProtectorForDesignList)
                {
                    return _nameable;
                }
            }
            // Assigning the same instance returns early with no write and no event; assigning null
            // writes and reports the empty string.
            set
            {
                lock (_nameSetProtectorForDesignList)
                {
                    if (_nameable == value)
                    {
                        return;
                    }

                    if (_nameable != null)
                    {
                        _nameable.NameChanged -= OnNameChanged;
                    }

                    _nameable = value;

                    if (_nameable != null)
                    {
                        _nameable.NameChanged += OnNameChanged;
                    }
                }

                // The write and the notification run after the lock is released, and Value
                // re-reads NameableObject so it reflects the newly attached object.
                WriteStringToMemoryIfDifferent(Value);
                OnValueUpdated(new ParameterValueEventArgs<string>(Value));
            }
        }

        public NullOrWhiteSpaceFallback Fallback
        {
            get => _fallbackToUseForNullOrWhiteSpace;
            set => _fallbackToUseForNullOrWhiteSpace = value;
        }

        public string Value
        {
            get
            {
                var nameable = NameableObject;
                return nameable == null ? string.Empty : nameable.Name;
            }
        }

        #endregion

        #region CTORS

        /// <summary>
        /// Seeds the mirror with the real memory contents, so the first comparison in
        /// WriteStringToMemoryIfDifferent is made against what the device already holds.
        /// </summary>
        public NameStringInMemory(IContext context, uint localAddress, ushort maxWords) : base(context, localAddress)
        {
            WriteStyle = StringWriteStyles.TRUNCATE;
            _ushortLength = maxWords;
            _localMemoryMirror = context.MemoryReader.ReadMemory(LocalAddress, _ushortLength);
        }

        #endregion

        #region OVERRIDES

        /// <summary>
        /// Detaches the nameable directly instead of through the setter, and base.Dispose still
        /// runs if this cleanup throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    _valueUpdated = null;
                    // Unsubscribes from the old nameable's NameChanged event and clears it without
                    // writing an empty name to memory.
                    lock (_nameSetProtectorForDesignList)
                    {
                        if (_nameable != null)
                        {
                            _nameable.NameChanged -= OnNameChanged;
                            _nameable = null;
                        }
                    }
                    Fallback = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region INTERFACE

        /// <summary>
        /// A value is valid when it is non-empty and has at least one non-NUL character, so "\0\0"
        /// is invalid while a single space is valid.
        /// </summary>
        public static bool IsValid(string value) => !string.IsNullOrEmpty(value) && value.Any(c => c != 0);

        public bool RequestSet(string value)
        {
            // Fails for read-only blocks, and otherwise returns the result of UncheckedSet.
            return CanBeWrittenTo && UncheckedSet(value);
        }

        #endregion INTERFACE

        #region PRIVATES

        /// <summary>
        /// Invalidate the latest copy of the memory
        /// </summary>
        private void InvalidateLocalMemoryMirror()
        {
            for (int i = 0; i < _localMemoryMirror.Length; i++)
            {
                _localMemoryMirror[i] = 0;
            }
        }

        /// <summary>
        /// Sets the nameable's Name without checking CanBeWrittenTo, which is what lets
        /// HandleMemoryChanged apply memory contents to read-only blocks. It returns false when no
        /// nameable is attached, or when the token is invalid and no Fallback exists; the Fallback
        /// result is used without validation.
        /// </summary>
        private bool UncheckedSet(string nameToken)
        {
            if (NameableObject is null)
            {
                return false;
            }

            string newName;
            if (IsValid(nameToken))
            {
                newName = nameToken;
            }
            else
            {
                if (Fallback is null)
                {
                    return false;
                }

                newName = Fallback();
            }

            NameableObject.Name = newName;
            return true;
        }

        private void OnNameChanged(object sender, NameChangedEventArgs e)
        {
            // Value is captured once so that the written string and the reported string are the
            // same.
            var val = Value;
            WriteStringToMemoryIfDifferent(val);
            OnValueUpdated(new ParameterValueEventArgs<string>(val));
        }

        private void WriteStringToMemoryIfDifferent(string nameToken)
        {
            // For a read-only block, nothing is written; instead the nameable's name is reset to
            // the last string decoded from memory, so the name keeps following the device.
            if (!CanBeWrittenTo)
            {
                if (NameableObject != null)
                {
                    NameableObject.Name = _lastLoggedString;
                }
                return;
            }
            var context = Context;
            // Produces the words that memory should hold. This fails for a missing context or when
            // the conversion rejects the string, for example a too-long name under TOO_LONG_FAIL.
            if (context == null || !context.MemoryReader.ConvertStringToWords(nameToken, MaxWords, WriteStyle, out var words))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, $"Failed to convert \"{nameToken}\" to words");
                return;
            }

            lock (_memoryProtector)
            {
                if (!AreDifferent(_localMemoryMirror, words))
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, $"No difference between current value \"{nameToken}\" and what should be in memory already");
                    return;
                }

                // The writer encodes the string again itself. A null writer counts as a failure
                // and leaves the mirror untouched.
                if (!(MemoryWriter?.WriteStringToMemory(LocalAddress, nameToken, MaxWords, WriteStyle) ?? false))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, $"Failed to write name string \"{nameToken}\" to memory");
                    return;
                }

                // The mirror is zeroed first because words can be shorter than the block when the
                // style does not pad. For example, with an 8-word block and a 3-word name, mirror
                // words 3 to 7 become zero instead of keeping old characters.
                InvalidateLocalMemoryMirror();
                Array.Copy(words, 0, _localMemoryMirror, 0, Math.Min(words.Length, _localMemoryMirror.Length));
            }
        }

        #endregion PRIVATES

        #region WINDOW PROCESSORS

        public sealed override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
        {
            // Example: with LocalAddress 100 and MaxWords 8, a change at 103 gives offset 3 and at
            // most 5 words taken; 99 or 108 throws.
            if (localAddress < LocalAddress)
            {
                throw new ArgumentException("Local address is below the memory range of this object", nameof(localAddress));
            }

            var offset = (ushort)(localAddress - LocalAddress);
            if (offset >= MaxWords)
            {
                throw new ArgumentException("Local address is above the memory range of this object", nameof(localAddress));
            }

            var wordsLeftInBlock = (ushort)(MaxWords - offset);
            // The returned count is used as the number of words copied into the block; a count of
            // zero throws.
            var result = memoryWindow.Take(wordsLeftInBlock, out var windowWords);
            if (result == 0)
            {
                throw new ApplicationException();
            }

            var newMemory = windowWords.GetWords().ToArray();
            var canSetFromMemory = false;
            lock (_memoryProtector)
            {
                // The changes are merged into a clone so the mirror stays unchanged until the
                // writable and read-only cases are decided.
                var newMemoryBlock = (ushort[])_localMemoryMirror.Clone();
                Array.Copy(newMemory, 0, newMemoryBlock, offset, result);
                // For a writable block, differing memory is overwritten with the current name and
                // the mirror is left as it was. For a read-only block, the mirror takes the new
                // memory and the name is later set from it.
                if (CanBeWrittenTo)
                {
                    if (AreDifferent(newMemoryBlock, _localMemoryMirror))
                    {
                        MemoryWriter?.WriteStringToMemory(LocalAddress, Value, MaxWords, WriteStyle);
                    }
                }
                else
                {
                    InvalidateLocalMemoryMirror();
                    Array.Copy(newMemoryBlock, 0, _localMemoryMirror, 0, _localMemoryMirror.Length);
                    canSetFromMemory = true;
                }
                if (MemoryReader != null)
                {
                    // Decoding stops at the first zero word, and the result feeds both
                    // UncheckedSet and the read-only reset in WriteStringToMemoryIfDifferent.
                    _lastLoggedString = MemoryReader.ConvertWordsToString(newMemoryBlock);
                }
            }

            if (canSetFromMemory)
            {
                // Applied only after _memoryProtector has been released.
                UncheckedSet(_lastLoggedString);
            }

            return (ushort)result;
        }

        #endregion WINDOW PROCESSORS

        #region UTIL
        
        public override string ToString()
        {
            return $"\"{Value}\", max words: {MaxWords}, setter: \"{NameableObject}\"";
        }

        #endregion UTIL

        #region Event Handling

        public event EventHandler<ParameterValueEventArgs<string>> ValueUpdated
        {
            add
            {
                EventHandler<ParameterValueEventArgs<string>> comparand;
                // Retries until CompareExchange confirms that no other thread changed the handler
                // between the read and the swap.
                do
                {
                    comparand = _valueUpdated;
                    var combine = (EventHandler<ParameterValueEventArgs<string>>)Delegate.Combine(comparand, value);
                    if (Interlocked.CompareExchange(ref _valueUpdated, combine, comparand) == comparand)
                        return;
                } while (true);
            }
            remove
            {
                EventHandler<ParameterValueEventArgs<string>> comparand;
                do
                {
                    comparand = _valueUpdated;
                    var remove = (EventHandler<ParameterValueEventArgs<string>>)Delegate.Remove(comparand, value);
                    if (Interlocked.CompareExchange(ref _valueUpdated, remove, comparand) == comparand)
                        break;
                } while (true);
            }
        }

        protected internal void OnValueUpdated(ParameterValueEventArgs<string> e)
        {
            // The handler is read once, so a concurrent removal cannot null it between the check
            // and the call.
            _valueUpdated?.Invoke(this, e);
        }

        #endregion Event Handling
    }
}
