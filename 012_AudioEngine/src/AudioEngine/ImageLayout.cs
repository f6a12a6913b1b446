/*
 * Keeps a local copy of a gated reverb's controls and mirrors each change to a DSP object. A
 * setter stores one value and sends it at once under an even-numbered ID. FormatPartition re-sends
 * the whole state under the matching odd IDs, and CopyLine packs every field into one message
 * queued through idInstance. Setters and CopyLine lock nameHandle, so a setter and a packet build
 * cannot interleave on the same instance. ConnectTeltanex sets the defaults and runs from the
 * constructor once the base constructor has finished.
 */
using System;
using DspIO;
using PRIRORA.NetworkTypes;
using PriroraNetworkTypes;

namespace AudioEngine
{
	// Gated Reverb
	public sealed class ImageLayout : ProcessScope, MenuStream  // Implements a callable Gated Reverb
	{
		// Public constructor
		public ImageLayout( ContextDictionary refContext, int refPos  ) : base( refContext, refPos, 3806, 9616 )
		{
			ConnectTeltanex();
			return;
		}

		// For setting Controls
		override public void ConnectTeltanex()
		{
			// Both input routes start at 0. These slots come from the base class, and
			// FormatPartition uploads them as inputL and inputR.
			this.previousUserData[0] = 0;
			this.previousUserData[1] = 0;
			this.dataMap = false;
			this.captionList = 0.30;
			this.previousColor = 0.80f;
			this.fontID = 0.80f;
			this.rootId = 0.469992f; // Hz; corresponds to 44100 sample rate
			this.nextFont = 120.0f; // msec
			this.lastManager = new float[5]{ 0.0f, 0.0f, 0.0f, -1.999778f, 0.999778f };
			this.uriCache = 0.031623f; // -30 dB
			this.reasonHeader = 0.9996;
			return;
		}

		// For reading Controls
		override public void CopyLine()
		{
			lock( this.nameHandle )	// ensure only one thread at a time in here to keep the outgoing buffer for only this thread
			{
				// The field order and the writer used for each field set the packet layout:
				// IncreaseServer for float, CloseMethod for double, SelectDevice for bool and
				// HideXmlFile for int. Reordering a field or changing its type changes what is
				// sent.
				PathDesigner mxMsg = PathDesigner.ShowDockingPane( 3800, 8192 );
				mxMsg.HideXmlFile( this.SplitTreeNode );	// Body Flag
				mxMsg.SelectDevice( this.containerInstance );
				mxMsg.HideXmlFile( this.previousUserData[0] );
				mxMsg.HideXmlFile( this.previousUserData[1] );
				mxMsg.SelectDevice( this.dataMap );
				mxMsg.CloseMethod( this.captionList );
				mxMsg.IncreaseServer( this.previousColor );
				mxMsg.IncreaseServer( this.fontID );
				mxMsg.IncreaseServer( this.rootId );
				mxMsg.IncreaseServer( this.nextFont );
				mxMsg.IncreaseServer( this.lastManager[0] );
				mxMsg.IncreaseServer( this.lastManager[1] );
				mxMsg.IncreaseServer( this.lastManager[2] );
				mxMsg.IncreaseServer( this.lastManager[3] );
				mxMsg.IncreaseServer( this.lastManager[4] );
				mxMsg.IncreaseServer( this.uriCache );
				mxMsg.CloseMethod( this.reasonHeader );
				mxMsg.SearchPackage();	// finalise & pack the buffer for the DSP

				this.idInstance.DisconnectBookmark( mxMsg,false );	// queue the packet to be sent to the DSP
			}
			return;
		}

		// SETTERS of public facing variables
		public bool QuoteToolbox
		{
			set
			{
				// The setter stores the value and sends it while holding the lock, so a concurrent
				// CopyLine packs either the old value or the new one, never a half-finished
				// update.
				lock( this.nameHandle )
				{
					this.dataMap = value;
					this.HideDisk( 3804, this.dataMap );
				}
			}
		}

		public double AddDirectory
		{
			set
			{
				lock( this.nameHandle )
				{
					this.captionList = value;
					this.DisconnectDeployment( 3808, this.captionList );
				}
			}
		}

		public float SplitPackage
		{
			set
			{
				lock( this.nameHandle )
				{
					this.previousColor = value;
					this.LoadPath( 3810, this.previousColor );
				}
			}
		}

		public float BatchBuildDatabase
		{
			set
			{
				lock( this.nameHandle )
				{
					this.fontID = value;
					this.LoadPath( 3812, this.fontID );
				}
			}
		}

		public float JoinToolbox
		{
			set
			{
				lock( this.nameHandle )
				{
					this.rootId = value;
					this.LoadPath( 3814, this.rootId );
				}
			}
		}

		public float FindVector
		{
			set
			{
				lock( this.nameHandle )
				{
					this.nextFont = value;
					this.LoadPath( 3816, this.nextFont );
				}
			}
		}

		public void ClearStub( float[] refArray )
		{
			lock( this.nameHandle )
			{
				// Only a five-element array is accepted, because CopyLine reads exactly
				// lastManager[0] to [4]. Any other length is logged and the previous taps are
				// kept. The caller's array reference itself is stored, so later edits to that
				// array change lastManager without being sent.
				if( refArray.Length == 5 )
				{
					this.lastManager = refArray;
					this.ResolveComponent( 3818, this.lastManager );
				}
				else
				{
					Console.WriteLine( "ReverbGatedProcess.SetTapsGate(): ERROR: Invalid array size {0}", refArray.Length );
				}
			}
			return;
		}

		public float SearchToolbox
		{
			set
			{
				lock( this.nameHandle )
				{
					this.uriCache = value;
					this.LoadPath( 3820, this.uriCache );
				}
			}
		}

		public double IncreaseRegistry
		{
			set
			{
				lock( this.nameHandle )
				{
					this.reasonHeader = value;
					this.DisconnectDeployment( 3822, this.reasonHeader );
				}
			}
		}

		// Upload all object state to DSP object
		public override bool FormatPartition()
		{
			// The && chain stops at the first failed upload. For example, if the mix upload (3809)
			// fails, sizeMul through dischargeK are not sent and the method returns false.
			bool bSucceed = this.EditQueue( 3807, "Gated Reverb inputL", 0, 0, this.previousUserData[0] );
			bSucceed = bSucceed && this.EditQueue( 3807, "Gated Reverb inputR", 1, 1, this.previousUserData[1] );
			bSucceed = bSucceed && this.CleanSymbol( 3803, "Gated Reverb used", this.containerInstance );
			bSucceed = bSucceed && this.CleanSymbol( 3805, "Gated Reverb inState", this.dataMap );
			bSucceed = bSucceed && this.UncheckDrive( 3809, "Gated Reverb mix", this.captionList );
			bSucceed = bSucceed && this.OrderMemory( 3811, "Gated Reverb sizeMul", this.previousColor );
			bSucceed = bSucceed && this.OrderMemory( 3813, "Gated Reverb diffMul", this.fontID );
			bSucceed = bSucceed && this.OrderMemory( 3815, "Gated Reverb coeffLP", this.rootId );
			bSucceed = bSucceed && this.OrderMemory( 3817, "Gated Reverb gateTime", this.nextFont );
			bSucceed = bSucceed && this.ChangeForm( 3819, "Gated Reverb tapsGate", this.lastManager );
			bSucceed = bSucceed && this.OrderMemory( 3821, "Gated Reverb threshold", this.uriCache );
			bSucceed = bSucceed && this.UncheckDrive( 3823, "Gated Reverb dischargeK", this.reasonHeader );

			return bSucceed;
		}

		private	// Private Object Variables
			bool dataMap;
			double captionList;
			float previousColor;
			float fontID;
			float rootId;
			float nextFont;
			float[] lastManager;
			float uriCache;
			double reasonHeader;
	}
}
