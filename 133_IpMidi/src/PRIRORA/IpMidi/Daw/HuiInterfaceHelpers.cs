/*
 * Builds HUI-style MIDI sequences for switches, knobs, plain controllers and touch events, and
 * maps DawControlMessage values to the numeric codes those builders take. Each typed overload
 * accepts a DawControlValue, checks that it is the expected subclass, and forwards to the int or
 * bool overload. On a mismatch it traces an error and returns null, so callers must handle a null
 * sequence. Every CC is built on channel 0. Codes above 0xff carry a zone in the high byte and a
 * port in the low byte, and smaller codes act as controller bases that a channel number is added
 * to.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;

using Midi=PRIRORA.IpMidi.Midi;

namespace PRIRORA.IpMidi.Daw {
	public static class HuiInterfaceHelpers {
		static readonly SeverityTraceSource trace=new SeverityTraceSource( "HuiInterfaceHelpers" );
		/// <summary>
		/// Built on the first call to MakeActiveSenseMsg and returned as the same instance
		/// afterwards, so callers share it and must not alter it.
		/// </summary>
		static Midi.MidiSequence active_sense_seq=null;

		public static Midi.MidiSequence MakeActiveSenseMsg() {
			if( active_sense_seq==null )
				active_sense_seq=new Midi.MidiSequence( new Midi.NoteOn( 0, 0, 127 ) );

			return active_sense_seq;
		}

		/// <summary>
		/// Only the low 16 bits of the code are used. The zone goes out on CC 15 and the port on CC
		/// 47, with bit 0x40 marking a press. For example, 0x0e04 pressed gives CC15=0x0e and
		/// CC47=0x44, and released gives CC47=0x04. A port of 0x40 or above would collide with the
		/// press bit.
		/// </summary>
		public static Midi.MidiSequence MakeSwitchMsg( int ptoolsCode, bool switchPress ) {
			var code=(int)ptoolsCode;
			var upper=(int)(0xff00&code)>>8;
			var lower=(int)(0x00ff&code);

			return new Midi.MidiSequence(
				new Midi.Cc( 0, 15, upper ),				// zone
				new Midi.Cc( 0, 47, (switchPress == true) ? lower|0x40 : lower )
			);
		}

		public static Midi.MidiSequence MakeSwitchMsg( int ptoolsCode, DawControlValue value ) {
			Midi.MidiSequence ret=null;

			var cv=value as SwitchDawControlValue;
			if( cv==null ) {
				trace.TraceEvent( TraceEventType.Error, 0, "MakeSwitchMsg: passed invalid value {0} for code {1}.", value, ptoolsCode );
			} else {
				// Any switch action other than Press is sent as a release.
				var action=cv.Value==SwitchDawControlValue.SwitchAction.Press;
				ret=MakeSwitchMsg( ptoolsCode, action );
			}

			return ret;
		}

		/// <summary>
		/// Sends one CC on controller ptoolsCode+chan, with the magnitude in the low bits and bit
		/// 0x40 set for non-negative values. For example, code 64, chan 1 and value 10 give CC 65
		/// with data 10/4=2 ORed with 0x40, which is 0x42. Value -130 gives 130/4=32, clamped to
		/// 31, so the data is 31 with the bit clear. Values from -3 to 3 lose their magnitude, and
		/// 0 is sent as 0x40.
		/// </summary>
		public static Midi.MidiSequence MakeKnobMsg( int ptoolsCode, int value, int chan=1 ) {
			var controller=(int)ptoolsCode+chan;
			var sign=(value<0);		// -ve
			// Taking the absolute value before dividing makes the truncation symmetric around
			// zero. Math.Abs throws OverflowException for int.MinValue.
			if( sign==true )
				value=Math.Abs( value );

			value/=4;
			if( value>31 )
				value=31;

			return new Midi.MidiSequence(
				new Midi.Cc( 0, controller, ((sign==false) ? (value|0x40) : value) )
			);
		}

		public static Midi.MidiSequence MakeKnobMsg( int ptoolsCode, DawControlValue value, int chan=1 ) {
			Midi.MidiSequence ret=null;

			var cv=value as IntDawControlValue;
			if( cv==null ) {
				trace.TraceEvent( TraceEventType.Error, 0, "MakeKnobMsg: passed invalid value {0} for code {1}.", value, ptoolsCode );
			} else {
				var iv=cv.Value;
				ret=MakeKnobMsg( ptoolsCode, iv, chan );
			}

			return ret;
		}

		/// <summary>
		/// Controller number is ptoolsCode+chan, and the value is passed through with no range
		/// check or clamping.
		/// </summary>
		public static Midi.MidiSequence MakeCcMsg( int ptoolsCode, int value, int chan=1 ) {
			var cc=(int)ptoolsCode+chan;

			return new Midi.MidiSequence(
				new Midi.Cc( 0, cc, value )
			);
		}

		public static Midi.MidiSequence MakeCcMsg( int ptoolsCode, DawControlValue value, int chan=1 ) {
			Midi.MidiSequence ret=null;

			var cv=value as IntDawControlValue;
			if( cv==null ) {
				trace.TraceEvent( TraceEventType.Error, 0, "MakeCcMsg: passed invalid value {0} for code {1}.", value, ptoolsCode );
			} else {
				var iv=cv.Value;
				ret=MakeCcMsg( ptoolsCode, iv, chan );
			}

			return ret;
		}

		/// <summary>
		/// The code plus the channel is sent as the zone on CC 15. CC 47 then carries 0x40 for
		/// touched and 0 for released. With Touched, which maps to 0, and chan 3, this gives CC15=3
		/// and CC47=0x40.
		/// </summary>
		public static Midi.MidiSequence MakeTouchMsg( int ptoolsCode, bool touched, int chan=1 ) {
			var controller=(int)ptoolsCode+chan;

			var seq=new Midi.MidiSequence(
				new Midi.Cc( 0, 15, controller ),	// zone
				new Midi.Cc( 0, 47, touched ? 0x40 : 0x00 )
			);
			return seq;
		}

		public static Midi.MidiSequence MakeTouchMsg( int ptoolsCode, DawControlValue value, int chan=1 ) {
			Midi.MidiSequence ret=null;

			var cv=value as BoolDawControlValue;
			if( cv==null ) {
				trace.TraceEvent( TraceEventType.Error, 0, "MakeTouchMsg: passed invalid value {0} for code {1}.", value, ptoolsCode );
			} else {
				bool bv=cv.Value;
				ret=MakeTouchMsg( ptoolsCode, bv, chan );
			}

			return ret;
		}

		/// <summary>
		/// Inverse of Value2MsbLsb. The 7-bit msb supplies bits 3 to 9 and lsb&gt;&gt;4 supplies
		/// the low bits. For example, msb 100 and lsb 0x20 give 800+2=802. The msb comes first in
		/// the argument list despite the method name.
		/// </summary>
		public static int CombineLsbMsb( int msb, int lsb ) {
			return ((msb<<3)+(lsb>>4));
		}

		/// <summary>
		/// Splits a 10-bit value: bits 3 to 9 go to msb, and bits 1 and 2 move up to bits 5 and 6
		/// of lsb. For example, 802 (0x322) gives msb 100 and lsb 0x20, and combining those returns
		/// 802. Bit 0 and any bits above 9 are dropped, so 803 gives the same pair as 802.
		/// </summary>
		public static void Value2MsbLsb( int v, out int msb, out int lsb ) {
			msb=(0x03f8&v)>>3;
			lsb=(0x0006&v)<<4;
		}

		/// <summary>
		/// Extension method giving the HUI code for a message. Several messages share one code,
		/// such as Select and SelSw both giving 1, and KpMinus and TcNudgeDown both giving 0x1503,
		/// so a code cannot always be mapped back to a single message. Unlisted messages trace an
		/// error and return 0, which is also the code of FaderMsb, FaderPos and Touched, so 0 alone
		/// does not signal failure.
		/// </summary>
		public static int HuiCode( this DawControlMessage message ) {
			switch( message ) {
				// HUI Faders:
				case DawControlMessage.FaderMsb:
					return 0;	/* Fader msb CC 0 */

				case DawControlMessage.FaderLsb:
					return 32;		/* Fader lsb CC 32 */

				// HUI Switches:

				case DawControlMessage.Select:
					return 1;

				case DawControlMessage.Recrdy:
					return 7;

				case DawControlMessage.Solo:
					return 3;

				case DawControlMessage.Cut:
					return 2;

				case DawControlMessage.SelSw:
					return 1;

				case DawControlMessage.ChVsel:
					return 5;

				case DawControlMessage.ChVpot:
					return 64;

				case DawControlMessage.AutoSw:
					return 4;

				case DawControlMessage.Insert:
					return 6;

				case DawControlMessage.FaderPos:
					return 0;

				// Both touch messages give 0, so MakeTouchMsg sends just the channel number as the
				// zone.
				case DawControlMessage.Touched:
				case DawControlMessage.Touched2:
					return 0;

				// Transport switches share zone 0x0e and differ only in their port in the low
				// byte, so MakeSwitchMsg sends the same CC 15 value for all of them.
				case DawControlMessage.TcRw:
					return 0x0e01;
				case DawControlMessage.TcFw:
					return 0x0e02;
				case DawControlMessage.TcStop:
					return 0x0e03;
				case DawControlMessage.TcPlay:
					return 0x0e04;
				case DawControlMessage.TcRec:
					return 0x0e05;

				// HUI Switches:

				case DawControlMessage.FootPlay:
					return 0x1d00;
				case DawControlMessage.FootRec:
					return 0x1d01;

				// JogWheel returns a small value like the fader and knob bases rather than a zone
				// and port pair, unlike the scrub and shuttle switches beside it.
				case DawControlMessage.JogWheel:
					return 13;
				case DawControlMessage.TcScrub:
					return 0x0d05;
				case DawControlMessage.TcShuttle:
					return 0x0d06;

				case DawControlMessage.TcAud:
					return 0x1000;
				case DawControlMessage.TcPre:
					return 0x1001;
				case DawControlMessage.TcIn:
					return 0x1002;
				case DawControlMessage.TcOut:
					return 0x1003;
				case DawControlMessage.TcPost:
					return 0x1004;
				case DawControlMessage.TcRtz:
					return 0x0f00;
				case DawControlMessage.TcEnd:
					return 0x0f01;
				case DawControlMessage.TcLoop:
					return 0x0f03;
				case DawControlMessage.TcPunch:
					return 0x0f04;
				case DawControlMessage.TcOnLine:
					return 0x0f02;

				case DawControlMessage.WsEdit:
					return 0x0901;
				case DawControlMessage.WsMix:
					return 0x0900;
				case DawControlMessage.WsMem:
					return 0x0903;
				case DawControlMessage.WsTrans:
					return 0x0902;
				case DawControlMessage.WsStatus:
					return 0x0904;
				case DawControlMessage.WsAlt:
					return 0x0905;

				case DawControlMessage.CursorMode:
					return 0x0d02;
				case DawControlMessage.CursorUp:
					return 0x0d04;
				case DawControlMessage.CursorDown:
					return 0x0d00;
				case DawControlMessage.CursorLeft:
					return 0x0d01;
				case DawControlMessage.CursorRight:
					return 0x0d03;

				// KpEnter and KpCopy produce identical switch messages.
				case DawControlMessage.KpEnter:
				case DawControlMessage.KpCopy:
					return 0x1400;

				case DawControlMessage.KpClr:
					return 0x1504;
				case DawControlMessage.KpEQ:
					return 0x1505;
				case DawControlMessage.KpSlash:
					return 0x1506;
				case DawControlMessage.KpAsterix:
					return 0x1507;
				case DawControlMessage.TcNudgeDown:
				case DawControlMessage.KpMinus:
					return 0x1503;
				case DawControlMessage.TcNudgeUp:
				case DawControlMessage.KpPlus:
					return 0x1401;
				// Keypad digits are not in numeric port order, for example Kp2 is 0x1303 and Kp3
				// is 0x1306, so a code cannot be computed from a digit's value.
				case DawControlMessage.KpPoint:
					return 0x1305;
				case DawControlMessage.Kp0:
					return 0x1300;
				case DawControlMessage.Kp1:
					return 0x1301;
				case DawControlMessage.Kp2:
					return 0x1303;
				case DawControlMessage.Kp3:
					return 0x1306;
				case DawControlMessage.Kp4:
					return 0x1302;
				case DawControlMessage.Kp5:
					return 0x1304;
				case DawControlMessage.Kp6:
					return 0x1307;
				case DawControlMessage.Kp7:
					return 0x1500;
				case DawControlMessage.Kp8:
					return 0x1501;
				case DawControlMessage.Kp9:
					return 0x1502;

				// not HUI, Daw_HUI extensions

				case DawControlMessage.CsAssign:
					return 0x0c00;

				case DawControlMessage.CsDefault:
					return 0x0c01;

				case DawControlMessage.CsSuspend:
					return 0x0c02;

				case DawControlMessage.CsFlip:
					return 0x0c03;

				case DawControlMessage.CsMute:
					return 0x0c04;

				case DawControlMessage.CsRdyall:
					return 0x0c06;

				// AsBypass and CsBypass share one code.
				case DawControlMessage.AsBypass:
				case DawControlMessage.CsBypass:
					return 0x1c06;

				case DawControlMessage.AsCompare:
					return 0x1c07;

				case DawControlMessage.AsAssign:
					return 0x1c01;

				case DawControlMessage.CsOutput:
					return 0x0b00;

				case DawControlMessage.CsInput:
					return 0x0b01;

				case DawControlMessage.CsPan:
					return 0x0b02;

				case DawControlMessage.BanksChanRight:
					return 0x0a02;
				case DawControlMessage.BanksChanLeft:
					return 0x0a00;
				case DawControlMessage.BanksBankRight:
					return 0x0a03;
				case DawControlMessage.BanksBankLeft:
					return 0x0a01;

				case DawControlMessage.CsSendA:
					return 0x0b07;
				case DawControlMessage.CsSendB:
					return 0x0b06;
				case DawControlMessage.CsSendC:
					return 0x0b05;
				case DawControlMessage.CsSendD:
					return 0x0b04;
				case DawControlMessage.CsSendE:
					return 0x0b03;

				case DawControlMessage.AmTrim:
					return 0x1800;
				case DawControlMessage.AmLatch:
					return 0x1801;
				case DawControlMessage.AmRead:
					return 0x1802;
				case DawControlMessage.AmOff:
					return 0x1803;
				case DawControlMessage.AmWrite:
					return 0x1804;
				case DawControlMessage.AmTouch:
					return 0x1805;

				case DawControlMessage.StPhase:
					return 0x1900;
				case DawControlMessage.StMonitor:
					return 0x1901;
				case DawControlMessage.StAuto:
					return 0x1902;
				case DawControlMessage.StSuspend:
					return 0x1903;
				case DawControlMessage.StCreate:
					return 0x1904;
				case DawControlMessage.StGroup:
					return 0x1905;

				case DawControlMessage.EdCapture:
					return 0x1a02;
				case DawControlMessage.EdCut:
					return 0x1a01;
				case DawControlMessage.EdPaste:
					return 0x1a00;
				case DawControlMessage.EdSeper:
					return 0x1a05;
				case DawControlMessage.EdCopy:
					return 0x1a04;
				case DawControlMessage.EdDelete:
					return 0x1a03;
				case DawControlMessage.EdUndo:
					return 0x0803;
				case DawControlMessage.EdMode:
					return 0x0802;
				case DawControlMessage.EdShift:
					return 0x0801;
				case DawControlMessage.EdCtrl:
					return 0x0800;
				case DawControlMessage.EdSave:
					return 0x0807;
				case DawControlMessage.EdTool:
					return 0x0806;
				case DawControlMessage.EdOption:
					return 0x0805;
				case DawControlMessage.EdAlt:
					return 0x0804;

				case DawControlMessage.AsSel1:
					return 0x1c02;
				case DawControlMessage.AsSel2:
					return 0x1c03;
				case DawControlMessage.AsSel3:
					return 0x1c04;
				case DawControlMessage.AsSel4:
					return 0x1c05;

				case DawControlMessage.F1:
					return 0x1b00;
				case DawControlMessage.F2:
					return 0x1b01;
				case DawControlMessage.F3:
					return 0x1b02;
				case DawControlMessage.F4:
					return 0x1b03;
				case DawControlMessage.F5:
					return 0x1b04;
				case DawControlMessage.F6:
					return 0x1b05;
				case DawControlMessage.F7:
					return 0x1b06;
				case DawControlMessage.F8:
					return 0x1b07;

				case DawControlMessage.AePlugin:
					return 0x1700;
				case DawControlMessage.AePan:
					return 0x1701;
				case DawControlMessage.AeFader:
					return 0x1702;
				case DawControlMessage.AeSendmute:
					return 0x1703;
				case DawControlMessage.AeSend:
					return 0x1704;
				case DawControlMessage.AeMute:
					return 0x1705;

				// The DSP knobs form a consecutive run from 72, so with MakeKnobMsg or MakeCcMsg
				// the default chan of 1 shifts each one onto the next controller number.
				case DawControlMessage.DspKnob1:
					return 72;
				case DawControlMessage.DspKnob2:
					return 73;
				case DawControlMessage.DspKnob3:
					return 74;
				case DawControlMessage.DspKnob4:
					return 75;

				case DawControlMessage.AsUkn1:
					return 0x1c00;
				case DawControlMessage.AsUkn2:
					return 0x1c08;
				case DawControlMessage.AsUkn3:
					return 0x1c09;
				case DawControlMessage.AsUkn4:
					return 0x1c0a;
				case DawControlMessage.AsUkn5:
					return 0x1c0b;
			}

			// Reached only for messages with no case above. It returns 0 rather than throwing, so
			// callers keep running with a zero code.
			trace.TraceEvent( TraceEventType.Error, 0, "HuiCode called for unsupported message {0}.", message );
			return 0;
		}
	}
}
