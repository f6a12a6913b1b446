/*
 * A generic function connection that, when constructed, passes ReduceDatabase a TextFile built
 * from its name, regularity, regular, display id and legends, together with a BitmapLayout created
 * with 0 and a DeploymentScope.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	public class XmlFileFactory : GenericFunction.ConnectionType
	{
		public XmlFileFactory(string name, AssignerRegularity regularity, int regular, int displayId, string[] legends, bool controlOn) : base(new BoolValueEventArgs(controlOn))
		{
			base.ReduceDatabase(new GenericFunction.TextFile(name, regularity, regular, displayId, legends, this), new GenericFunction.BitmapLayout(this, 0), new GenericFunction.DeploymentScope(this));
		}

		/// <summary>
		/// Takes regular before regularity and a single legend, which it wraps in a one-element
		/// array for the main constructor.
		/// </summary>
		public XmlFileFactory(string name, int regular, AssignerRegularity regularity, int displayId, string legend, bool on) : this(name, regularity, regular, displayId, new string[]
		{
			legend
		}, on)
		{
		}

		protected override void UpdateHardware()
		{
		}
	}
}
