/*
 * Callback signature that takes one Boolean, named connected, and returns nothing.
 */
using System;

namespace Project
{
    public delegate void OptionsContextRegistryTree(Boolean connected);
}
