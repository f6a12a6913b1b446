using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using Xunit;

namespace PRIRORA.Tests.UIFramework
{
    /// <summary>
    /// The base of the real value's view model (the real value itself holds WPF validation rules,
    /// which Mono lacks).
    /// </summary>
    public class PropertyViewModelTests
    {
        private sealed class IntProperty : PropertyViewModel<int>
        {
        }

        private sealed class Section : ServerStateViewModel
        {
            public Section(global::PRIRORA.UIFramework.ViewModel child)
            {
                AddChildren(child);
            }
        }

        [Fact]
        public void APropertySendsAValueOnlyWhileItAndItsParentTakeInputAndShowsOnlyWhatIsDisplayed()
        {
            var sent = new List<int>();
            var property = new IntProperty();
            var section = new Section(property);

            property.Value = 3;
            Assert.Empty(sent);
            Assert.Equal(InputValidity.InputInvalid, property.InputValidity);
            Assert.False(property.SetToDefault.CanExecute(null));

            property.RequestSetValue = sent.Add;
            property.GetDefaultValue = () => 1;
            property.Value = 4;
            property.SetToDefault.Execute(null);
            Assert.Equal(new[] { 4, 1 }, sent);
            Assert.Equal(0, property.Value);

            Assert.True(property.Display(4));
            Assert.Equal(4, property.Value);

            section.LocalInputValidity = InputValidity.InputInvalid;
            property.Value = 5;
            Assert.False(property.SetToDefault.CanExecute(null));
            Assert.Equal(new[] { 4, 1 }, sent);

            section.LocalInputValidity = InputValidity.InputValid;
            property.Value = 6;
            Assert.Equal(new[] { 4, 1, 6 }, sent);
        }
    }
}
