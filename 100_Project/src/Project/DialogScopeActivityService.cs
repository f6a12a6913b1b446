/*
 * An InvalidOperationException that also carries the ElementInfo of the step it concerns, built
 * from a message alone or a message wrapping an inner exception.
 */
using System;
using PRIRORA.ProjectLib;

namespace Project
{
internal class DialogScopeActivityService : InvalidOperationException
{
	public DialogScopeActivityService(string description, ElementInfo step) : base(description)
	{
		SourceElementInfo = step;
	}

	public DialogScopeActivityService(string description, ElementInfo step, Exception inner) : base(description, inner)
	{
		SourceElementInfo = step;
	}

	/// <summary>
	/// Gets or sets the source step.
	/// </summary>
	/// <value>The step.</value>
	public ElementInfo SourceElementInfo { get; set; }
}
}
