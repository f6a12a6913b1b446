/*
 * Delegate type for void callbacks that receive a single connected flag.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    public delegate void SelectionServiceServerLayout(bool connected);
}
