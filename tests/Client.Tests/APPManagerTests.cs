using System.Collections.Generic;
using System.ComponentModel;
using APPManager;
using Xunit;

namespace Client.Tests
{
    public class APPManagerTests
    {
        private class Model : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            private string name = "";

            public bool SetName(string value)
            {
                return PropertyChanged.ChangeAndNotify(ref name, value, () => Name);
            }

            public string Name
            {
                get { return name; }
            }
        }

        [Fact]
        public void ChangeAndNotifySetsTheFieldAndNamesThePropertyOnlyWhenTheValueChanges()
        {
            Model model = new Model();
            List<string> changed = new List<string>();
            model.PropertyChanged += (s, e) =>
            {
                Assert.Same(model, s);
                changed.Add(e.PropertyName);
            };

            Assert.True(model.SetName("A"));
            Assert.False(model.SetName("A"));

            Assert.Equal("A", model.Name);
            Assert.Equal(new[] { "Name" }, changed);
        }
    }
}
