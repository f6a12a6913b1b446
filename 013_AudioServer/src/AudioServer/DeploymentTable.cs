/*
 * Contract exposing a read-only list of GenericFunction values.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;

namespace AudioServer;

internal interface DeploymentTable
{
    IReadOnlyList<GenericFunction> RemoveForm { get; }
}
