/*
 * Maps DawControlMessage values to MCU note numbers and decodes per-strip notes back into a strip
 * index. Five messages are bases of eight-wide blocks (0, 8, 16, 24 and 32), so one message covers
 * a button on each of eight strips. The remaining MCU buttons use single numbers from 40 to 103.
 * TryDecodeNote combines McuCode with InRange to test whether an incoming note belongs to a block
 * and which strip it addresses.
 */
namespace PRIRORA.IpMidi.Daw {
	public static class McuInterfaceHelpers {
		/// <summary>
		/// Tests the half-open interval [min, min+range). For example, with min 8 and range 8, the
		/// values 8 to 15 give true and 16 gives false.
		/// </summary>
		public static bool InRange( int x, int min, int range ) {
			return ((min<=x)&&(x<(min+range)));
		}

		/// <summary>
		/// The out value is set to control minus the message's base even when the method returns
		/// false, so it is only meaningful on true. For example, Solo has base 8: control 11 yields
		/// 3 and true, while control 16 yields 8 and false. Messages that McuCode maps to 0 match
		/// controls 0 to 7, the same as Recrdy.
		/// </summary>
		internal static bool TryDecodeNote( int control, DawControlMessage message, out int controls ) {
			var offset=McuCode( message );
			controls=(control-offset);

			return (McuInterfaceHelpers.InRange( control, McuCode( message ), 8 ));
		}

		internal static int EncodeVpot( int first, int second ) {
			return 0;
		}
		internal static int EncodeJogWheel( int first, int second ) {
			return 0;
		}

		/// <summary>
		/// Extension method giving the MCU note number for a message. HUI-only messages and any
		/// unlisted value fall to the shared default of 0, which cannot be told apart from Recrdy's
		/// base. Only Null gives 0x100, which lies above every 7-bit note number.
		/// </summary>
		public static int McuCode( this DawControlMessage message ) {
			switch( message ) {
				// 8-knob control messages
				case DawControlMessage.Recrdy:
					return 0;
				case DawControlMessage.Solo:
					return 8;
				case DawControlMessage.Cut:
					return 16;
				case DawControlMessage.SelSw:
					return 24;
				case DawControlMessage.ChVsel:
					return 32;

				case DawControlMessage.AssignTrack:
					return 40;
				case DawControlMessage.AssignSend:
					return 41;
				case DawControlMessage.AssignPanSur:
					return 42;
				case DawControlMessage.AssignPlugin:
					return 43;
				case DawControlMessage.AssignEQ:
					return 44;
				case DawControlMessage.AssignInst:
					return 45;

				case DawControlMessage.BanksBankLeft:
					return 46;
				case DawControlMessage.BanksBankRight:
					return 47;

				case DawControlMessage.BanksChanLeft:
					return 48;
				case DawControlMessage.BanksChanRight:
					return 49;
				case DawControlMessage.CsFlip:
					return 50;
				case DawControlMessage.GlobalView:
					return 51;
				case DawControlMessage.NameVal:
					return 52;
				case DawControlMessage.SmpteBeats:
					return 53;
				case DawControlMessage.F1:
					return 54;
				case DawControlMessage.F2:
					return 55;
				case DawControlMessage.F3:
					return 56;
				case DawControlMessage.F4:
					return 57;
				case DawControlMessage.F5:
					return 58;
				case DawControlMessage.F6:
					return 59;
				case DawControlMessage.F7:
					return 60;
				case DawControlMessage.F8:
					return 61;

				case DawControlMessage.ViewMidiTracks:
					return 62;
				case DawControlMessage.ViewInputs:
					return 63;
				case DawControlMessage.ViewAudioTracks:
					return 64;
				case DawControlMessage.ViewAudioInst:
					return 65;
				case DawControlMessage.ViewAux:
					return 66;
				case DawControlMessage.ViewBusses:
					return 67;
				case DawControlMessage.ViewOutputs:
					return 68;
				case DawControlMessage.ViewUser:
					return 69;
				case DawControlMessage.EdShift:
					return 70;
				case DawControlMessage.EdOption:
					return 71;
				case DawControlMessage.EdCtrl:
					return 72;
				case DawControlMessage.EdAlt:
					return 73;

				case DawControlMessage.AmRead:
					return 74;
				case DawControlMessage.AmWrite:
					return 75;
				case DawControlMessage.AmTrim:
					return 76;
				case DawControlMessage.AmTouch:
					return 77;
				case DawControlMessage.AmLatch:
					return 78;
				case DawControlMessage.Group:
					return 79;

				case DawControlMessage.Save:
					return 80;
				case DawControlMessage.Undo:
					return 81;
				case DawControlMessage.Cancel:
					return 82;
				case DawControlMessage.Enter:
					return 83;
				case DawControlMessage.Marker:
					return 84;
				case DawControlMessage.Nudge:
					return 85;
				case DawControlMessage.TcCycle:
					return 86;
				case DawControlMessage.TcDrop:
					return 87;
				case DawControlMessage.TcReplace:
					return 88;
				case DawControlMessage.TcClick:
					return 89;
				case DawControlMessage.TcSolo:
					return 90;
				case DawControlMessage.TcRw:
					return 91;
				case DawControlMessage.TcFw:
					return 92;
				case DawControlMessage.TcStop:
					return 93;
				case DawControlMessage.TcPlay:
					return 94;
				case DawControlMessage.TcRec:
					return 95;

				case DawControlMessage.CursorUp:
					return 96;
				case DawControlMessage.CursorDown:
					return 97;
				case DawControlMessage.CursorLeft:
					return 98;
				case DawControlMessage.CursorRight:
					return 99;
				case DawControlMessage.CsZoom:
					return 100;
				case DawControlMessage.TcScrub:
					return 101;
				case DawControlMessage.UserA:
					return 102;
				case DawControlMessage.UserB:
					return 103;

				// These cases only group HUI-only messages with the default, and all of them
				// return 0.
				case DawControlMessage.Insert:
				case DawControlMessage.ChVpot:
				case DawControlMessage.AutoSw:
				case DawControlMessage.FaderPos:

				// HUI Switches:
				case DawControlMessage.Touched:
				case DawControlMessage.Touched2:

				case DawControlMessage.FootPlay:
				case DawControlMessage.FootRec:
				case DawControlMessage.JogWheel:
				case DawControlMessage.TcShuttle:

				case DawControlMessage.TcAud:
				case DawControlMessage.TcPre:
				case DawControlMessage.TcIn:
				case DawControlMessage.TcOut:
				case DawControlMessage.TcPost:
				case DawControlMessage.TcRtz:
				case DawControlMessage.TcEnd:
				case DawControlMessage.TcLoop:
				case DawControlMessage.TcPunch:
				case DawControlMessage.TcOnLine:

				case DawControlMessage.CursorMode:
				case DawControlMessage.KpEnter:
				case DawControlMessage.KpCopy:
				case DawControlMessage.KpClr:
				case DawControlMessage.KpEQ:
				case DawControlMessage.KpSlash:
				case DawControlMessage.KpAsterix:
				case DawControlMessage.KpMinus:
				case DawControlMessage.KpPlus:
				case DawControlMessage.KpPoint:
				case DawControlMessage.Kp0:
				case DawControlMessage.Kp1:
				case DawControlMessage.Kp2:
				case DawControlMessage.Kp3:
				case DawControlMessage.Kp4:
				case DawControlMessage.Kp5:
				case DawControlMessage.Kp6:
				case DawControlMessage.Kp7:
				case DawControlMessage.Kp8:
				case DawControlMessage.Kp9:
				// HUI Sysex:
				case DawControlMessage.ConnectionQuery:
				// other:
				default:
					return 0;
				// A case placed after default is still selected for Null, because C# matches
				// switch labels by value regardless of their order.
				case DawControlMessage.Null:
					return 0x100;
			}
		}
	}
}
