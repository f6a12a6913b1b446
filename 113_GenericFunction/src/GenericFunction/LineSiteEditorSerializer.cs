/*
 * Base class whose action-linkable function list is always an empty sequence, so derived types
 * expose no functions through this member unless they supply their own elsewhere.
 */
using System.Linq;
using Enumerable = System.Linq.Enumerable;

namespace PRIRORA.GenericFunctionLib;

#pragma warning disable
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;
using static PRIRORA.Severity.SeverityTraceSource;
using System.Collections.Generic;

internal abstract class LineSiteEditorSerializer : IHasActionLinkableFunctions
{
    protected LineSiteEditorSerializer()
    {
    }

    public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions => Enumerable.Empty<GenericAssignerFunction>();
}
