namespace PRIRORA.UtilsLib
{
	public class PageInvokerPaneSite
	{
		public PageInvokerPaneSite ( )
		{
		}


		/// <summary>
		/// Width of Node group panel where workplace is rendered
		/// </summary>
		public static double childHandler = 500;
	}
}
