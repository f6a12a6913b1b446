/*
 * Singleton holding the two internal I/O blocks, the FX loop and the Dante port, created once by
 * the static field initializer through the private constructor. ConnectToServer loads each child
 * in that order, and Dispose drops the references.
 */
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.IO;

namespace PRIRORA.ViewModel.IO
{
	public class LocalIOViewModel : UIFramework.ViewModel
	{
		#region Construction

		private LocalIOViewModel()
		{
			// Assigning inside the initializer makes the child list and the named properties refer
			// to the same four objects.
			AddChildren(new UIFramework.ViewModel[]
				{
					InternalA = new InternalIOViewModel(1),
					InternalB = new InternalIOViewModel(2),
					FXLoop = new FXLoopViewModel(),
					Dante = new DanteViewModel()
				});
		}

		#endregion
		#region Singleton

		// Singleton obj
		static readonly LocalIOViewModel s_instance = new LocalIOViewModel();

		public static LocalIOViewModel Instance
		{
			get { return s_instance; }
		}

		#endregion
		#region Fields
		#endregion
		#region Properties

		public InternalIOViewModel InternalA { get; private set; }
		public InternalIOViewModel InternalB { get; private set; }
		public FXLoopViewModel FXLoop { get; private set; }
		public DanteViewModel Dante { get; private set; }

		#endregion
		#region Functions

		public void ConnectToServer()
		{
			InternalA.Load();
			InternalB.Load();
			FXLoop.Load();
			Dante.Load();
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					InternalA = null;
					InternalB = null;
					FXLoop = null;
					Dante = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#endregion
	}
}
