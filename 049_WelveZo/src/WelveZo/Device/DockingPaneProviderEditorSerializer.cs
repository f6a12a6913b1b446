/*
 * Event arguments that carry one Arguments instance, stored at construction and returned unchanged
 * by ReplaceBuilder; null is not rejected.
 */
using System;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Device
{
	internal sealed class DockingPaneProviderEditorSerializer : EventArgs
	{
	  private readonly Arguments arguments;

	  public DockingPaneProviderEditorSerializer(Arguments arguments)
	  {
		this.arguments = arguments;
	  }

	  public Arguments ReplaceBuilder => this.arguments;
	}
}
