/*
 * Tests drive the live parameter editor through its real Windows Forms window. Objects are
 * registered with the singleton manager, the form is shown and found by name among the
 * application's open forms, and its list box and property grid are used as a user would use them.
 * The first test checks that a value committed in the grid reaches both the object and its change
 * callback. The second checks how duplicate names and unknown unregistrations shape the list.
 */
using System.Reflection;
using System.Windows.Forms;
using Shared.LiveParamsEditor;
using Xunit;

namespace MiniRace.Tests
{
    public class LiveEditorTests
    {
        public class Tuning
        {
            public float Grip { get; set; }
        }

        [Fact]
        public void AnEditInTheWindowReachesTheObjectAndItsCallback()
        {
            // Instance is read only after Create, and both tests call Create first.
            LiveEditorInGameManager.Create();
            Tuning tuning = new Tuning { Grip = 1.0f };
            object changed = null;
            LiveEditorInGameManager.Instance.RegisterObject("Tuning", tuning, obj => changed = obj);
            LiveEditorInGameManager.Instance.ShowForm();

            Form form = Application.OpenForms["LiveEditorForm"];
            ListBox list = (ListBox)form.Controls["listBoxEntries"];
            PropertyGrid grid = (PropertyGrid)form.Controls["propertyGridEntry"];
            // Selecting the only entry puts the registered object into the grid; DoEvents lets the
            // form handle that selection before the grid's items are walked.
            list.SelectedIndex = 0;
            Application.DoEvents();

            // Commit "5" on the Grip row the way the grid does when the user types it.
            GridItem root = grid.SelectedGridItem;
            // Climbs from whichever row is selected to the grid's root, so the Grip row can then
            // be found by its category and name.
            while (root.Parent != null)
                root = root.Parent;
            GridItem grip = root.GridItems[0].GridItems["Grip"];
            // The grid item's non-public SetValue(object, out string) is reached through
            // reflection; the null in the argument array fills the out parameter.
            grip.GetType().GetMethod("SetValue", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new[] { typeof(object), typeof(string).MakeByRefType() }, null).Invoke(grip, new object[] { "5", null });
            form.Close();

            Assert.Equal(5.0f, tuning.Grip);
            Assert.Same(tuning, changed);
        }

        [Fact]
        public void ANameRegisteredTwiceIsListedOnceAndUnknownNamesUnregisterQuietly()
        {
            LiveEditorInGameManager.Create();
            LiveEditorInGameManager editor = LiveEditorInGameManager.Instance;
            Tuning second = new Tuning();
            editor.RegisterObject("Tuning", new Tuning(), null);
            editor.RegisterObject("Tuning", second, null);
            editor.RegisterObject("Other", new Tuning());
            editor.UnregisterObject("Unknown");
            editor.UnregisterObject((object)new Tuning());
            editor.UnregisterCurve("Unknown");
            editor.ShowForm();

            Form form = Application.OpenForms["LiveEditorForm"];
            ListBox list = (ListBox)form.Controls["listBoxEntries"];
            // Three registrations under two names give two entries, and the three calls for things
            // never registered leave the list unchanged.
            Assert.Equal(2, list.Items.Count);
            list.SelectedIndex = 0;
            // The second registration under "Tuning" replaced the first object.
            Assert.Same(second, ((PropertyGrid)form.Controls["propertyGridEntry"]).SelectedObject);

            // Unregistering by reference updates the open form's list at once.
            editor.UnregisterObject((object)second);
            Assert.Single(list.Items);
            form.Close();
        }
    }
}
