/*
 * Declares per-input calls that set a double or an int value and return a bool, and exposes an
 * input count.
 */
namespace AudioServer
{
    interface TextFileProvider
    {
        bool SelectDrive(int input, double value);

        bool ResolveForm(int input, int value = 0);

        int NumInputs { get; }

        int EnableContext { get; }
    }
}
