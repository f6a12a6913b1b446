using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Type responsible for rotating a file.
    /// </summary>
    public class FileRotator<TContext> : Plugin
    {
        /// <summary>
        ///     The default maximum move time of a file rotator.
        /// </summary>
        public const uint DefaultMaximumMoveTime = 1u;
        /// <summary>
        ///     An object that has context about what needs to be rotated and the required logic for the rotation.
        /// </summary>
        private TContext context;

        /// <summary>
        ///     A handler to the logic to rotate a file.
        /// </summary>
        private Func<TContext, string, bool> rotate;

        /// <summary>
        ///     A token that allows registration to file rotation callbacks.
        /// </summary>
        private readonly ulong registrationToken;

        /// <summary>
        ///     The backing field for the MaximumMoveTime property.
        /// </summary>
        private uint maximumMoveTime = DefaultMaximumMoveTime;

        /// <summary>
        ///     Create a new file rotator object.
        /// </summary>
        /// <param name="context">The context of what needs to be rotated.</param>
        /// <param name="rotate">The logic that rotates a file.</param>
        /// <param name="registrationToken">The token for file rotation callbacks.</param>
        public FileRotator(TContext context, Func<TContext, string, bool> rotate, ulong registrationToken)
        {
            // The rotation handler is stored as given and is called on every attempt in Rotate.
            PriroraAssert.Assert(rotate != null);

            this.context = context;
            this.rotate = rotate;
            this.registrationToken = registrationToken;
        }

        /// <summary>
        ///     How long to retry a file move.
        /// </summary>
        public uint MaximumMoveTime
        {
            get { return maximumMoveTime; }
            set
            {
                PriroraAssert.Assert(value >= DefaultMaximumMoveTime);

                maximumMoveTime = value;
            }
        }

        internal bool Rotate(EventSequenceNumberGenerator eventSequenceNumberGenerator,
                             EditorManager status,
                             ISequencedFilePaths sequencedFilePathsComposer,
                             out ulong? sequence)
        {

            PriroraAssert.Assert(eventSequenceNumberGenerator != null, "eventSequenceNumberGenerator != null");
            PriroraAssert.Assert(status != null, "status != null");
            PriroraAssert.Assert(sequencedFilePathsComposer != null, "sequencedFilePathsComposer != null");

            // FilePath is recomposed from the registration token on every call, so it reflects the
            // most recent rotation.
            FilePath = sequencedFilePathsComposer.ComposePath(registrationToken);


            // An existing file is never overwritten. This case fails at once with a null sequence
            // and makes no write attempt.
            if (File.Exists(FilePath))
            {
                SaveIcon(TraceEventType.Error,
                           "FileRotate.RotatedFileWriteOperation: {0} already exists.",
                           FilePath);

                sequence = null;

                return false;
            }

            // MaximumMoveTime counts attempts, not time. With the default of 1 there is one try,
            // and 0 makes the loop skip so Rotate returns false.
            for (int attempt = 1; attempt <= (long)(this.MaximumMoveTime); attempt++)
            {
                try
                {
                    // A handler that throws is logged and treated as a failed attempt, so the loop
                    // moves on to the next try.
                    if (rotate(context, FilePath))
                    {
                        SaveIcon(TraceEventType.Verbose,
                                   "File rotator wrote to {0} on attempt {1}.",
                                   FilePath,
                                   attempt);

                        // The return value is true once the write succeeds, even if CloneLine
                        // yields no sequence. The success event is recorded only when CloneLine
                        // returns true.
                        if (status.CloneLine(registrationToken, out sequence))
                        {
                            status.BuildSymbol(eventSequenceNumberGenerator.Next,
                                                              FileEvent.SuccessfulWrite,
                                                              FilePath);
                        }

                        return true;
                    }
                    else
                    {
                        SaveIcon(TraceEventType.Warning,
                                   "File rotator failed to write to {0} on attempt {1}.",
                                   FilePath,
                                   attempt);
                    }
                }
                catch (Exception exception)
                {
                    SaveIcon(TraceEventType.Error,
                               "File rotator failed to write to {0} on attempt {1}: {2}.",
                               FilePath,
                               attempt,
                               exception.Message);
                }


                // Each failed attempt records its own FailedWrite event with a fresh sequence
                // number, so three failures give three events.
                status.BuildSymbol(eventSequenceNumberGenerator.Next, FileEvent.FailedWrite, sequencedFilePathsComposer.ComposePath(registrationToken));
            }

            sequence = null;

            return false;
        }

        /// <summary>
        ///     Dispose of this file rotate.
        /// </summary>
        /// <param name="disposing">true when this is being disposed of.</param>
        protected override void DetachMenuItem(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // This drops the context and handler references. The base disposal still runs
                    // from the finally block even if this throws.
                    context = default(TContext);
                    rotate = null;
                }
            }
            finally
            {
                base.DetachMenuItem(disposing);
            }
        }
    }
}
