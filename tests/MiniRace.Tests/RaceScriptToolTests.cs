using System.Linq;
using System.Windows.Forms;
using RaceScriptTool;
using Xunit;

namespace MiniRace.Tests
{
    public class RaceScriptToolTests
    {
        [Fact]
        public void PropertyGridEditsTheRaceScriptInfoItWasGiven()
        {
            var info = new RaceScriptInfo();
            using (var form = new RaceScriptForm(info))
            {
                var grid = form.Controls.OfType<PropertyGrid>().Single();
                Assert.Same(info, grid.SelectedObject);

                GridItem root = grid.SelectedGridItem;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }
                GridItem active = root.GridItems.Cast<GridItem>()
                    .SelectMany(item => item.GridItems.Cast<GridItem>().Concat(new[] { item }))
                    .First(item => item.Label == "Active");
                active.PropertyDescriptor.SetValue(grid.SelectedObject, false);

                Assert.False(info.Active);
            }
        }
    }
}
