using System.Collections.Generic;
using Shared.Utils;

namespace Shared.LiveParamsEditor
{
    /// <summary>
    /// Called after each live edit with the edited object.
    /// </summary>
    public delegate void LiveParamChangedCallback(object changedObject);

    /// <summary>
    /// One registered object or curve, under its name.
    /// </summary>
    public class LiveParamEntry
    {
        public string Name { get; private set; }
        public object Object { get; private set; }
        public LiveParamChangedCallback OnChanged { get; private set; }

        public LiveParamEntry(string name, object obj, LiveParamChangedCallback onChanged)
        {
            Name = name;
            Object = obj;
            OnChanged = onChanged;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Keeps the objects and curves the game exposes for live tuning, by name, and shows them in
    /// a window where the chosen one is edited in place. Registering a name again replaces the
    /// entry; unregistering an unknown name or object does nothing.
    /// </summary>
    public class LiveEditorInGameManager
    {
        private static LiveEditorInGameManager instance;

        private List<LiveParamEntry> objects = new List<LiveParamEntry>();
        private List<LiveParamEntry> curves = new List<LiveParamEntry>();
        private LiveEditorForm form;

        public static LiveEditorInGameManager Instance
        {
            get { return instance; }
        }

        public static void Create()
        {
            instance = new LiveEditorInGameManager();
        }

        public void RegisterObject(string name, object obj, LiveParamChangedCallback onChanged = null)
        {
            Register(objects, new LiveParamEntry(name, obj, onChanged));
        }

        public void UnregisterObject(string name)
        {
            objects.RemoveAll(delegate(LiveParamEntry entry) { return entry.Name == name; });
            UpdateForm();
        }

        public void UnregisterObject(object obj)
        {
            objects.RemoveAll(delegate(LiveParamEntry entry) { return entry.Object == obj; });
            UpdateForm();
        }

        public void RegisterCurve(string name, IPointsCurve curve, LiveParamChangedCallback onChanged)
        {
            Register(curves, new LiveParamEntry(name, curve, onChanged));
        }

        public void UnregisterCurve(string name)
        {
            curves.RemoveAll(delegate(LiveParamEntry entry) { return entry.Name == name; });
            UpdateForm();
        }

        /// <summary>
        /// Opens the editor window, or brings it to the front when it is already open.
        /// </summary>
        public void ShowForm()
        {
            if (form == null || form.IsDisposed)
            {
                form = new LiveEditorForm();
                UpdateForm();
            }
            form.Show();
            form.Activate();
        }

        private void Register(List<LiveParamEntry> entries, LiveParamEntry entry)
        {
            entries.RemoveAll(delegate(LiveParamEntry old) { return old.Name == entry.Name; });
            entries.Add(entry);
            UpdateForm();
        }

        private void UpdateForm()
        {
            if (form != null && !form.IsDisposed)
            {
                List<LiveParamEntry> all = new List<LiveParamEntry>(objects);
                all.AddRange(curves);
                form.SetEntries(all);
            }
        }
    }
}
