using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.UtilsLib; // to check embedded/full application

namespace PRIRORA.EmbeddedUtils {
   /// <summary>
   /// File stream that stores writes in memory when the PersistentFile is
   /// suspended.
   /// </summary>
   public class ReferenceList : Stream {
      private FileStream sessionPosition = null;
      private long syncObjectCache;
      private long optionsInitialized;
      private string sessionCount;
      private FileMode filterCache;
      private FileAccess childFilter;
      private FileShare nextCategory;
      private bool optionsMap;
      private bool urlList;
      private bool categoryHeader;

      private object rootUri = new object(); // sync
      private List< byte[] > urlID = new List< byte[] >( );
      private List< long > urlOffsets = new List< long >( );
      private bool closePending; // disposed while suspended; resume writes the data, then closes

      /// <summary>
      /// Only the factory method calls this constructor, and the factory takes this path only for
      /// files on drives other than C: on embedded Windows.
      /// </summary>
      protected ReferenceList( 
         string sessionPosition, FileMode rootUri, FileAccess syncObjectCache, 
         FileShare optionsInitialized
      ) { 
         // The new instance is added to the shared list while its own lock is held, so suspend and
         // resume reach only fully set up streams.
         lock( this.rootUri ) {
            sessionCount = sessionPosition;
            filterCache = rootUri;
            childFilter = syncObjectCache;
            nextCategory = optionsInitialized;
            // The mode and share values are kept so the same file can be reopened on resume; the
            // new file stream throws here on failure, and the instance is then never registered.
            this.sessionPosition = new FileStream( sessionPosition, rootUri, syncObjectCache, optionsInitialized );
            lock( windowCount ) {
               windowCount.Add( this );
            }
         }
      }

      /// <summary>
      /// Register the stream for suspend/resume getting files and using
      /// a singleton static collection.
      /// </summary>
      private static readonly List< ReferenceList > windowCount = new List< ReferenceList >( );

      /// <summary>
      /// Creates a standard file stream for full Windows and a PersistentFile
      /// in other case.
      /// </summary>
      public static Stream PrintGroup(
         string sessionPosition, FileMode rootUri, FileAccess syncObjectCache, 
         FileShare optionsInitialized
      ) { 
         if( ! ProcessUtil.BuildServer ) { // full Windows
            return new FileStream( 
               sessionPosition, rootUri, syncObjectCache, optionsInitialized
            );
         }
         string rightSignalPath = Path.GetFullPath( sessionPosition );
         string sessionPath = Path.GetPathRoot( rightSignalPath ).ToUpper();
         // Paths with no drive letter, such as UNC shares, are never suspended.
         if( sessionPath.Length < 3 || sessionPath[ 1 ] != ':' ) { // not a drive path
            return new FileStream( 
               sessionPosition, rootUri, syncObjectCache, optionsInitialized
            );
         }
         char letter = sessionPath[ 0 ];
         if( letter == 'C' ) {
            return new FileStream( 
               sessionPosition, rootUri, syncObjectCache, optionsInitialized
            );
         }
         // suspendable files when not using C: drive
         return new ReferenceList( 
            sessionPosition, rootUri, syncObjectCache, optionsInitialized
         );
      }

      /// <summary>
      /// Hibernates PersistentFiles on drives other than C:.
      /// </summary>
      internal static int LoadClient() {
         // Every registered stream is counted, even one that was already suspended.
         int callCount = 0;
         lock( windowCount ) {
            foreach( ReferenceList file in windowCount ) {
               file.ShowIcon();
               ++callCount;
            }
         }
         return callCount;
      }

      /// <summary>
      /// Resume PersistentFiles on drives other than C:.
      /// </summary>
      internal static int BuildServer() {
         int callCount = 0;
         lock( windowCount ) {
            foreach( ReferenceList file in windowCount.ToArray( ) ) {
               // Only streams that reopened without error are counted.
               if( file.ChangeAssembly() ) {
                  ++callCount;
               }
            }
         }
         return callCount;
      }

      private void ShowIcon() {
         lock( rootUri ) {
            if( sessionPosition != null ) {
               // The position, length and capabilities are saved so the Stream members can still
               // answer while the file is closed.
               syncObjectCache = sessionPosition.Position;
               optionsInitialized = sessionPosition.Length;
               optionsMap = sessionPosition.CanRead;
               urlList = sessionPosition.CanSeek;
               categoryHeader = sessionPosition.CanWrite;
               sessionPosition.Dispose();
               sessionPosition = null;
            }
         }
      }

      private bool ChangeAssembly() {
         lock( rootUri ) {
            if( sessionPosition != null ) {
               return true;
            }
            try {
               // Reopens the existing file, so a mode such as Create or Truncate does not empty
               // the file again on resume.
               FileMode reopenMode = ( filterCache == FileMode.Create || filterCache == FileMode.Truncate || filterCache == FileMode.CreateNew ) ? FileMode.Open : filterCache;
               sessionPosition = new FileStream( 
                  sessionCount, reopenMode, childFilter, nextCategory
               );
               // Buffered writes go where they were issued; for example, if the position was 100
               // and 10 bytes were buffered, the file then ends at least at 110.
               for( int i = 0; i < urlID.Count; ++i ) {
                  sessionPosition.Position = urlOffsets[ i ];
                  sessionPosition.Write( urlID[ i ], 0, urlID[ i ].Length );
               }
               sessionPosition.Position = syncObjectCache;
               // Reached only when every write succeeded; on an exception the buffered data is
               // kept and false is returned.
               urlID.Clear();
               urlOffsets.Clear();
               if( closePending ) {
                  sessionPosition.Dispose();
                  sessionPosition = null;
                  lock( windowCount ) {
                     windowCount.Remove( this );
                  }
               }
            }
            catch( Exception ex ) {
               Console.WriteLine( "PersistentFile.Resume: {0}.", ex );
               if( sessionPosition != null ) {
                  FileStream failed = sessionPosition;
                  sessionPosition = null;
                  try { failed.Dispose(); } catch( IOException ) { }
               }
               return false; // error
            }
         }
         return true;
      }

      // Stream members:

      public override bool CanRead {
         get {
            lock( rootUri ) {
               return sessionPosition != null ? 
                  sessionPosition.CanRead : optionsMap;
            }
         }
      }

      public override bool CanSeek {
         get {
            lock( rootUri ) {
               return sessionPosition != null ? 
                  sessionPosition.CanSeek : urlList;
            }
         }
      }

      public override bool CanWrite {
         get {
            lock( rootUri ) {
               return sessionPosition != null ? 
                  sessionPosition.CanWrite : categoryHeader;
            }
         }
      }

      public override void Flush() {
         lock( rootUri ) {
            if( sessionPosition != null ) {
               sessionPosition.Flush();
            }
         }
      }

      public override long Length {
         get {
            lock( rootUri ) {
               return sessionPosition != null ? 
                  sessionPosition.Length : optionsInitialized;
            }
         }
      }

      public override long Position {
         get {
            lock( rootUri ) {
               return sessionPosition != null ? 
                  sessionPosition.Position : syncObjectCache;
            }
         }
         // While suspended only the saved value changes, and resume writes the buffered data
         // where it was issued.
         set {
            lock( rootUri ) {
               if( sessionPosition == null ) {
                  syncObjectCache = value;
               }
               else {
                  sessionPosition.Position = value;
               }
            }
         }
      }

      /// <summary>
      /// Reads, seeks and length changes cannot be served from memory, so they throw while the file
      /// is suspended.
      /// </summary>
      public override int Read( byte[] buffer, int offset, int count) {
         lock( rootUri ) {
            if( sessionPosition == null ) {
               throw new IOException("The file is suspended.");
            }
            return sessionPosition.Read( buffer, offset, count );
         }
      }

      public override long Seek( long offset, SeekOrigin origin ) {
         lock( rootUri ) {
            if( sessionPosition == null ) {
               throw new IOException("The file is suspended.");
            }
            return sessionPosition.Seek( offset, origin );
         }
      }

      public override void SetLength( long value ) {
         lock( rootUri ) {
            if( sessionPosition == null ) {
               throw new IOException("The file is suspended.");
            }
            sessionPosition.SetLength(value);
         }
      }

      public override void Write( byte[] buffer, int offset, int count ) {
         lock( rootUri ) {
            // The checks match the FileStream rules, so a bad argument fails in the same way
            // whether or not the file is suspended.
            if( sessionPosition == null ) { // add write to the store
               if (buffer == null) {
						throw new ArgumentNullException("buffer");
					}
					if (offset < 0) {
						throw new ArgumentOutOfRangeException("offset");
					}
					if (count < 0) {
						throw new ArgumentOutOfRangeException("count");
					}
					if (count > 0) {
						if (offset + count > buffer.Length) {
							throw new ArgumentException();
						}
						// The bytes are copied because the caller may reuse its buffer before the
						// resume.
						byte[] copy = new byte[count];
						Array.Copy(buffer, offset, copy, 0, count);
						urlID.Add( copy );
						urlOffsets.Add( syncObjectCache );
						syncObjectCache += count;
						if (syncObjectCache > optionsInitialized) {
							optionsInitialized = syncObjectCache;
						}
					}
				}
				else {
					sessionPosition.Write( buffer, offset, count );
				}
			}
		}

		public override void Close() {
			base.Close();
		}

		protected override void Dispose( bool disposing ) {
			base.Dispose(disposing);
			// Removing the stream from the list stops later suspends and resumes from reopening a
			// closed file; one with writes still held in memory stays listed until resume has
			// written them.
			if( disposing ) {
				lock( rootUri ) {
					if( sessionPosition == null && urlID.Count > 0 ) {
						closePending = true;
						return;
					}
				}
				lock( windowCount ) {
					windowCount.Remove( this );
				}
				lock( rootUri ) {
					if( sessionPosition != null ) {
						sessionPosition.Dispose();
						sessionPosition = null;
					}
				}
			}
		}
	}
}
