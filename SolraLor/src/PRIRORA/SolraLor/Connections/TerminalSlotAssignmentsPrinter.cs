using System;
using System.Collections.Generic;

namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// Writes terminal slot assignments to the console, a line each.
    /// </summary>
    public class TerminalSlotAssignmentsPrinter<T>
    {
        public void Print(KeyValuePair<TerminalSlot, T>[] assignments)
        {
            foreach (KeyValuePair<TerminalSlot, T> assignment in assignments)
            {
                Console.WriteLine("  {0}: {1}", assignment.Key.ToDecoratedString(NetManager.Instance, DecoratedStringFlags.Default), assignment.Value);
            }
        }
    }
}
