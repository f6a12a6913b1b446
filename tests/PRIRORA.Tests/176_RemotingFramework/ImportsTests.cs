using System;
using System.Collections.Generic;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.RemotingFramework
{
    public class ImportsTests
    {
        private sealed class Component
        {
            public int Value = 42;
        }

        [Fact]
        public void WaitingCallbacksRunOnceTheComponentsAreStored()
        {
            var imports = new Imports();
            var component = new Component();
            var seen = new List<Component>();

            imports.CallWhenReady(components => seen.Add(components.Get<Component>()));
            Assert.Empty(seen);

            imports.StoreComponents(new Container().Register(component));
            Assert.Equal(new[] { component }, seen);

            imports.CallWhenReady(components => seen.Add(components.Get<Component>()));
            Assert.Equal(2, seen.Count);
            Assert.Equal(42, imports.UseComponent<Component, int>(c => c.Value));
        }

        [Fact]
        public void ComponentsAreUsedOnlyOnceStoredAndMayBeStoredOnlyOnce()
        {
            var imports = new Imports();
            var used = false;

            imports.UseComponent<Component>(c => used = true);
            Assert.False(used);
            Assert.Equal(0, imports.UseComponent<Component, int>(c => c.Value));

            imports.StoreComponents(new Container().Register(new Component()));
            imports.UseComponent<Component>(c => used = true);
            Assert.True(used);

            Assert.Throws<InvalidOperationException>(() => imports.StoreComponents(new Container()));
        }

        [Fact]
        public void CallbacksWaitingWhenOneThrowsAreDropped()
        {
            var imports = new Imports();
            var secondRan = false;
            imports.CallWhenReady(components => throw new InvalidOperationException("first"));
            imports.CallWhenReady(components => secondRan = true);

            Assert.Throws<InvalidOperationException>(() => imports.StoreComponents(new Container()));

            Assert.False(secondRan);
            Assert.True(imports.Call(components => { }));
        }
    }
}
