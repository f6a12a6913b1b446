/*
 * Holds eight float parameters behind properties named independently of the fields, with
 * ConnectDatabase through QuoteResource mapping to parameter0 through parameter7 in order.
 * OrderAssistant, also run by the constructor, restores the defaults.
 */
namespace AudioEngine
{
	internal class DatabaseEventArgs
	{
		private float parameter0;
		private float parameter1;
		private float parameter2;
		private float parameter3;
		private float parameter4;
		private float parameter5;
		private float parameter6;
		private float parameter7;

		public DatabaseEventArgs()
		{
			this.OrderAssistant();
		}

		public float ConnectDatabase
		{
			get { return this.parameter0; }
			set { this.parameter0 = value; }
		}

		public float CloseBookmark
		{
			get { return this.parameter1; }
			set { this.parameter1 = value; }
		}

		public float OrderTreeNode
		{
			get { return this.parameter2; }
			set { this.parameter2 = value; }
		}

		public float AllocateEditor
		{
			get { return this.parameter3; }
			set { this.parameter3 = value; }
		}

		public float LoadAssistant
		{
			get { return this.parameter4; }
			set { this.parameter4 = value; }
		}

		public float SelectProject
		{
			get { return this.parameter5; }
			set { this.parameter5 = value; }
		}

		public float QuoteTreeNode
		{
			get { return this.parameter6; }
			set { this.parameter6 = value; }
		}

		public float QuoteResource
		{
			get { return this.parameter7; }
			set { this.parameter7 = value; }
		}

		/// <summary>
		/// Defaults are ConnectDatabase 0, CloseBookmark 1.01, OrderTreeNode and AllocateEditor
		/// 0.5, and the remaining four 0. Because it sets through the properties, changing the
		/// field mapping needs no edit here.
		/// </summary>
		public void OrderAssistant()
		{
			this.ConnectDatabase = 0.0f;
			this.CloseBookmark = 1.01f;
			this.OrderTreeNode = 0.5f;
			this.AllocateEditor = 0.5f;
			this.LoadAssistant = 0.0f;
			this.SelectProject = 0.0f;
			this.QuoteTreeNode = 0.0f;
			this.QuoteResource = 0.0f;
		}
	}
}
