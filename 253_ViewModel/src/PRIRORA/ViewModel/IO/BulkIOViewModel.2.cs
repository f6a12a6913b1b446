/*
 * Represents one numbered bulk I/O channel that has an editable name and a route-names child.
 * LoadInScope creates the assigner control for the name. The control's prepare events decide
 * whether the name may be written, and its display events push incoming text into the name view
 * model. BuildRange produces channels numbered from 1.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO.Device;

namespace PRIRORA.ViewModel.IO
{
	public class BulkIOViewModel:PRIRORA.UIFramework.ViewModel,IIo,INotifyPropertyChanged,ILoadsInAssignerScope
	{
		private readonly int _number;
		public int Number{get{return _number;}}

		private NameViewModel _name;
		public NameViewModel Name{get{return _name;}private set{_name=value;}}

		private RouteNamesAssignerControlViewModel _routeNames;
		public RouteNamesAssignerControlViewModel RouteNames{get{return _routeNames;}private set{_routeNames=value;}}

		public BulkIOViewModel(int number)
		{
			_number=number;
			Initialise();
		}
		void IIo.ApplyDefaultNamePrefix(string prefix)
		{
		}
		private void Initialise()
		{
			Name=new NameViewModel{Legend="Name",GetDefaultValue=new Func<string>(GetDefaultName)};
			RouteNames=new RouteNamesAssignerControlViewModel();
			AddChildren(new PRIRORA.UIFramework.ViewModel[]{Name,RouteNames});
		}
		public void LoadInScope(AssignerScope scope)
		{
			var assignerControl=CreateNameControl(scope);
			assignerControl.PrepareChanged+=OnNamePrepareChanged;
			assignerControl.DisplayChanged+=OnNameDisplayChanged;
			RouteNames.BuildAssignerControl(scope," Route Names "+Number);
		}
		private EventAssignerControl CreateNameControl(AssignerScope scope)
		{
			// The control id joins the scope prefix with the channel number, so prefix "In" and
			// number 3 give "In Name 3".
			var controlId=new ControlId(scope.NamePrefix+" Name "+Number,scope.Regularity,scope.Regular,scope.Index);
			return new EventAssignerControl(controlId);
		}
		private void OnNamePrepareChanged(object sender,PrepareEventArgs e)
		{
			var assignerControl=sender as AssignerControl;
			// While input is valid, setting the name sends it as text through this control.
			// Otherwise RequestSetValue is cleared so that no value is sent.
			if(e.InputValid==InputValidity.Valid)
			{
				Name.RequestSetValue=(value)=>((AssignableControl)assignerControl).Send(new TextValueEventArgs(value));
			}else
			{
				Name.RequestSetValue=null;
			}
		}
		private void OnNameDisplayChanged(object sender,ValueEventArgs e)
		{
			var textValueEventArgs=e as TextValueEventArgs;
			// Only text values update the displayed name, and other value types are ignored.
			if(textValueEventArgs==null)
			{
				return;
			}
			UpdateUI(()=>Name.Display(textValueEventArgs.TxtValue));
		}
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					Name=null;
					RouteNames=null;
				}
			}
			finally
			{
				// The base disposal sits in finally, so it still runs if clearing the children
				// throws.
				base.Dispose(disposing);
			}
		}
		public static BulkIOViewModel[] BuildRange(int count)
		{
			// Numbers run from 1 to count. A count of 0 gives an empty array, and a negative count
			// makes Enumerable.Range throw.
			return Enumerable.Range(1,count).Select((number)=>new BulkIOViewModel(number)).ToArray();
		}
		/// <summary>
		/// The default name is the channel number formatted with the invariant culture, so it reads
		/// the same in any locale.
		/// </summary>
		private string GetDefaultName()
		{
			return Number.ToString(CultureInfo.InvariantCulture);
		}
	}
}
