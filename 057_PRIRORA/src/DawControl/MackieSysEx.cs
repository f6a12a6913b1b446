namespace DawControl {
    using PRIRORA.NetworkTypes;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Mackie SysEx message constants and helpers.
    /// </summary>
    internal class MackieSysEx {
        public const byte FirstDeviceId = 20;
        public const byte SecondDeviceId = 21;
        public const byte UnknownMessageType = 255;
        private const byte SysExEnd = 247;
        public const byte ConnectionQuery = 1;
        public const byte ConnectionConfirmation = 3;
        public const byte ConnectionError = 4;
        public const byte VersionReply = 20;
        public const byte DeviceQuery = 0;
        public const byte GoOffline = 15;
        public const byte ConnectionReply = 2;
        public const byte VersionRequest = 19;
        public const byte FadersToMinimum = 97;
        public const byte AllLedsOff = 98;
        public const byte Reset = 99;
        public const byte TransportButtonClick = 10;
        public const byte LcdBacklightSaver = 11;
        public const byte TouchlessMovableFaders = 12;
        public const byte FaderTouchSensitivity = 14;
        public const byte LcdUpdate = 18;
        public const byte TimeCodeDisplay = 16;
        public const byte AssignmentDisplay = 17;
        public const byte ChannelMeterMode = 32;
        public const byte GlobalMeterMode = 33;
        public const byte DeviceIdIndex = 3;
        public const byte MessageTypeIndex = 4;
        public const byte HeaderLength = 5;
        #region Private members

        /// <summary>
        /// 240 is the MIDI SysEx start byte, 0xF0.
        /// </summary>
        private static readonly List<byte> Header = new List<byte> { 240, 0, 0, 102 };

        private static readonly List<byte> SerialPrefix = new List<byte> { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36 };

        /// <summary>
        /// The same list instance is returned by GetChallenge.
        /// </summary>
        private static readonly List<byte> Challenge = new List<byte> { 0x1, 0x2, 0x3, 0x4 };

        #endregion

        #region Public members

        /// <summary>
        /// The version bytes.
        /// </summary>
        public static readonly List<byte> Version = new List<byte> { 0x76, 0x31, 0x2e, 0x30, 0x30 };
        #endregion

        /// <summary>
        /// Gets the SysEx header bytes.
        /// </summary>
        public static readonly byte[] HeaderBytes = Header.ToArray();

        #region Port query

        /// <summary>
        /// Returns the device id byte to use. Responses and HUI mode use the first id; otherwise the second id is used.
        /// </summary>
        ///
        /// <param name="isResponse">
        /// true if we are preparing a response.
        /// </param>
        /// <param name="dawType">  The controller mode. </param>
        ///
        /// <returns>
        /// The device id byte.
        /// </returns>
        public static byte GetDeviceId( bool isResponse, DawType dawType ) {
            // Only non-response messages depend on the mode. Responses always use the first device
            // id.
            if ( !isResponse) {
				return dawType == DawType.hui ? FirstDeviceId : SecondDeviceId;
            }

            return FirstDeviceId;
        }
        #endregion

        #region Header validation

        /// <summary>
        /// Determines if the passed bytes form a valid SysEx Mackie header (we do not check the port).
        /// </summary>
        ///
        /// <param name="data"> An array of bytes to check. </param>
        ///
        /// <returns>
        /// true if a partial Mackie message header, false if not.
        /// </returns>
        public static bool IsMackieHeader( byte[] data ) {
            // The check begins after the 0xF0 start byte, so the array is expected without it. It
            // needs at least three bytes, or an index exception is thrown.
            return data[0] == HeaderBytes[1] && data[1] == HeaderBytes[2] && data[2] == HeaderBytes[3];
        }
        #endregion

        /// <summary>
        /// Determines if the passed bytes form a valid SysEx Mackie message.
        /// </summary>
        ///
        /// <param name="data">       An array of bytes to check. </param>
        /// <param name="isResponse"> true if we are checking a response. </param>
        /// <param name="dawType">    Specifies the controller mode, which dictates the device id to look for. </param>
        ///
        /// <returns>
        /// true if a valid Mackie message, false if not.
        /// </returns>
        public static bool IsValidMessage( byte[] data, bool isResponse, DawType dawType ) {
            // The length check comes first, so short arrays return false before any indexing.
            return data.Length > 5 && IsMackieHeader( data ) && data[3] == GetDeviceId( isResponse, dawType );
        }

        /// <summary>
        /// Gets the bytes that follow the header of a message.
        /// </summary>
        ///
        /// <param name="data"> The message bytes. </param>
        ///
        /// <returns>
        /// The payload; empty if the message is too short.
        /// </returns>
        public static byte[] GetPayload( byte[] data ) {
            // Exactly five bytes give an empty payload. Fewer than five also return empty, so the
            // result is never null.
            if ( data.Length >= 5 ) {
                byte[] payload = new byte[data.Length - 5];

                System.Array.Copy( data, 5, payload, 0, payload.Length );
                return payload;
            }

            return System.Array.Empty<byte>();
        }

        /// <summary>
        /// Returns the message type.
        /// </summary>
        ///
        /// <param name="data">
        /// The message bytes.
        /// </param>
        ///
        /// <returns>
        /// The message type; 255 if the message is too short.
        /// </returns>
        public static byte GetMessageType( byte[] data ) {
            // The message type is the byte at index 4. Arrays of up to four bytes give 255, which
            // is never a handshake type.
            if ( data.Length > 4 ) {
                return data[4];
            }

            return 255;
        }

        /// <summary>
        /// Generates a Mackie prefix: the header, the device id and the message type.
        /// </summary>
        ///
        /// <param name="isResponse">  true if preparing a response. </param>
        /// <param name="dawType">     The controller mode. </param>
        /// <param name="messageType"> The message type. </param>
        ///
        /// <returns>
        /// The new prefix.
        /// </returns>
        public static List<byte> CreatePrefix( bool isResponse, DawType dawType, byte messageType ) {
            // The prefix is six bytes: four header bytes, then the device id and the message type.
            var prefix = new List<byte>( Header ) {
                GetDeviceId( isResponse, dawType ),
                messageType
            };

            return prefix;
        }

        /// <summary>
        /// Appends the SysEx end byte to a list of bytes and converts it into a byte array, ready for sending.
        /// </summary>
        ///
        /// <param name="bytes"> The list of bytes. </param>
        ///
        /// <returns>
        /// An array of bytes.
        /// </returns>
        public static byte[] Terminate( List<byte> bytes ) {
            // The caller's list is changed in place, so calling this twice adds two end bytes.
            bytes.Add( 0xF7 );
            return bytes.ToArray();
        }

        /// <summary>
        /// Determines if the message type is one handled by the connection handshake.
        /// </summary>
        ///
        /// <param name="messageType"> The message type. </param>
        ///
        /// <returns>
        /// true for types 0, 2 and 15.
        /// </returns>
        public static bool IsHandshakeMessageType( byte messageType ) {
            return messageType == 2 || messageType == 0 || messageType == 0x0f;
        }

        /// <summary>
        /// Returns the bytes for an identity response, ending in the ASCII digit for the passed value.
        /// </summary>
        ///
        /// <param name="value"> The value to append. </param>
        ///
        /// <returns>
        /// A list containing the bytes for a Mackie response.
        /// </returns>
        public static List<byte> CreateIdentityResponse( int value ) {
            var response = new List<byte>();
            response.AddRange( SerialPrefix );
            // Values 0 to 9 give the ASCII digits; for example, 3 gives 0x33. The 0xff mask keeps
            // Convert.ToByte from throwing on other values.
            response.Add( System.Convert.ToByte( ( value + 0x30 ) & 0xff ) );
            return response;
        }

        /// <summary>
        /// Returns the challenge bytes.
        /// </summary>
        ///
        /// <returns>
        /// A list containing the challenge bytes.
        /// </returns>
        public static List<byte> GetChallenge() {
            // The shared list is returned, so a caller that changes it changes the challenge for
            // every later caller.
            return Challenge;
        }

        #region Challenge-response functions

        /// <summary>
        /// Calculates the response to a four byte challenge.
        /// </summary>
        ///
        /// <param name="challenge"> An array of four bytes containing the challenge. </param>
        ///
        /// <returns>
        /// An array of four bytes containing the response.
        /// </returns>
        public static byte[] ComputeChallengeResponse( byte[] challenge ) {
            // At least four challenge bytes are required, and any extra bytes are ignored.
            byte[] response = new byte[4];

            int l1 = ( int )challenge[0];
            int l2 = ( int )challenge[1];
            int l3 = ( int )challenge[2];
            int l4 = ( int )challenge[3];
            System.Console.WriteLine( $"challenge: l1={l1} l2={l2} l3={l3} l4={l4}" );

            // The 0x7F mask keeps each byte in 0 to 127, a valid SysEx data byte. For example, an
            // all-zero challenge gives 10, 0, 0 and 0x70.
            response[0] = ( byte )( 0x7F                                             & ( l1 + ( ( l2 ^ 0xA ) ) - l4 ) );
            response[1] = ( byte )( 0x7F                                             & ( ( ( l3 >> 4 ) ^ ( l1 + l4 ) ) ) );
            response[2] = ( byte )( 0x7F                                             & ( ( ( l4 - ( l3 << 2 ) ) ^ ( l1 | l2 ) ) ) );
            response[3] = ( byte )( 0x7F                                             & ( ( l2 - l3 ) + ( 0xF0 ^ ( l4 << 4 ) ) ) );
            System.Console.WriteLine( $" response: r1={response[0]} r2={response[1]} r3={response[2]} r4={response[3]}" );
            return response;
        }
        #endregion
    }
}
