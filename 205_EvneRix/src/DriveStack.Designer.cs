using System;

namespace EvneRix
{
    class DriveStack
    {
        internal static readonly byte[] Data;

        static DriveStack()
        {
            if (DriveStack.Data == null)
            {
                string _s = "U29sc2FBdXRoZW50aWNhdG9yJA==";
                byte[] bytes = Convert.FromBase64String(_s);
                _s = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(_s);
                DriveStack.Data = ActionSettings.ExitDrive(97, stream);
            }
        }

        public DriveStack()
        {
        }

        internal static string ChangeLine(int offset)
        {
            int length = 0;
            if ((DriveStack.Data[offset] & 0x80) == 0)
            {
                length = DriveStack.Data[offset];
                offset++;
            }
            else if ((DriveStack.Data[offset] & 0x40) == 0)
            {
                length = ((DriveStack.Data[offset] & ~0x80) << 8);
                length |= (DriveStack.Data[offset + 1]);
                offset += 2;
            }
            else
            {
                length = ((DriveStack.Data[offset] & ~0xC0) << 24);
                length |= (DriveStack.Data[offset + 1] << 16);
                length |= (DriveStack.Data[offset + 2] << 8);
                length |= (DriveStack.Data[offset + 3]);
                offset += 4;
            }
            if (length < 1) return string.Empty;
            string value = System.Text.Encoding.Unicode.GetString(DriveStack.Data, offset, length);
            return string.Intern(value);
        }
    }
}
