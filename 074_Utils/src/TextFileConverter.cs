using System.IO;

namespace PRIRORA.UtilsLib
{
    /// <summary>
/// Helper methods for reading files.
/// </summary>
public static class TextFileConverter {
    /// <summary>
    /// Reads the whole content of a file into a byte array.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static byte[] ProcessVector(string path) {
        byte[] bytes;

        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
            // The cast limits this to files under 2 GB. The loop repeats because Read may return
            // fewer bytes than requested. If the file shrinks, the tail stays zero.
            int length = (int)stream.Length;
            bytes = new byte[length];
            int read;

            int offset = 0;
            while ((read = stream.Read(bytes, offset, length - offset)) > 0) {
                offset += read;
            }
        }

        return bytes;
    }
}
}
