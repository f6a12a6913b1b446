using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: textBox.PasswordChar = passwordChar
    /// </summary>
    internal static class DeploymentQueue
    {
        internal static void ChangeLine(TextBox textBox, char passwordChar)
        {
            textBox.PasswordChar = passwordChar;
        }
    }
}
