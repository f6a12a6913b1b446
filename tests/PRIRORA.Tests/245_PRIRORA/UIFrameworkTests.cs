using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework;
using Xunit;

namespace PRIRORA.Tests.UIFramework
{
    public class MenuListNodeTests
    {
        private static string Names(MenuListNode node) => string.Join(",", node.ReadOnlyChildren.Select(child => child.DisplayString));

        [Fact]
        public void AMenuNodeKeepsItsChildrenInTheOrderTheyArePutIn()
        {
            var menu = new MenuListNode("Menu");
            var a = new MenuListNode("A");
            var changes = new List<string>();
            ((System.Collections.Specialized.INotifyCollectionChanged)menu.ReadOnlyChildren).CollectionChanged += (sender, e) => changes.Add(e.Action.ToString());

            menu.AddChild(a);
            menu.AddChild(new MenuListNode("B"));
            menu.InsertChild(0, new MenuListNode("C"));
            menu.MoveChild(0, 2);
            Assert.Equal("A,B,C", Names(menu));

            menu.RemoveChild(a);
            menu.RemoveChildAtIndex(1);
            Assert.Equal("B", Names(menu));
            Assert.Equal(new[] { "Add", "Add", "Add", "Move", "Remove", "Remove" }, changes);
        }

        [Fact]
        public void RemovingAChildPastTheEndThrows()
        {
            var menu = new MenuListNode("Menu");

            Assert.Throws<System.ArgumentOutOfRangeException>(() => menu.RemoveChildAtIndex(0));
        }
    }
}
