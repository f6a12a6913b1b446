/*
 * Event-manager assigner function that always displays as Level_Db combined with the chooser's
 * current assignment. The constructor only forwards its arguments to the base.
 */
using System;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
	class FormListActivityService : EventManagerAssignerFunction
	{
		public FormListActivityService(String functionName, AssignerRegularity regularity, Int32 regular, Int32 index, EventManager manager) : base(functionName, regularity, regular, index, DisplayAs.Level_Db | (DisplayAs)DisplayAsChooserOutput.CurrentAssignment, manager)
		{
		}
	}
}
