/*
 * At construction, builds one MethodLayout parent for each item that the server's
 * SaveStub.ClearPlugin returns, each with eight MethodLayout children named after that item's
 * TagName. UpdatePath runs every direct child, then prints each child's OutputData between star
 * lines.
 */
using System;
using PRIRORA.UtilsLib;

namespace Project
{
    public class StreamOptions : IconStream
    {
        public StreamOptions(int id, string name)
            : base(id, name)
        {
            this.CreateTestElements();
        }

        private void CreateTestElements()
        {
            // The tree is built only here in the constructor, from the items returned at that
            // moment.
            var projects = Singleton<TreeNodeManager>.Instance.Server.SaveStub.ClearPlugin();

            foreach (var p in projects)
            {
               

                var parent = new MethodLayout(this, "Sleep test parent for proxy " + p.Details.TagName);
                new MethodLayout(parent, "Test element 1 " + p.Details.TagName);
                new MethodLayout(parent, "Test element 2 " + p.Details.TagName);
                new MethodLayout(parent, "Test element 3 " + p.Details.TagName);
                new MethodLayout(parent, "Test element 4 " + p.Details.TagName);
                new MethodLayout(parent, "Test element 5 " + p.Details.TagName);
                new MethodLayout(parent, "Test element 6 " + p.Details.TagName);
                new MethodLayout(parent, "Test element 7 " + p.Details.TagName);
                new MethodLayout(parent, "Test element 8 " + p.Details.TagName);
            }
        }

        protected override void UpdatePath()
        {
          
            // Kept as a separate loop so that every child has run before any output is printed.
            foreach (var w in this.ReduceDomain)
			{
                w.IncreaseStore();
			}

            foreach (var w in this.ReduceDomain)
			{
                System.Console.WriteLine("******************************************************************");
			System.Console.WriteLine("Items: {0}", w.OutputData);
			System.Console.WriteLine("******************************************************************");
			}
        }
       
    }
}
