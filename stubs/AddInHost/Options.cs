// Stand-in for the IDE framework's options storage and pages, and the check-box editor they use.
// Not the real framework: storage is one file a page in the settings folder (ADDIN_HOST_SETTINGS,
// else a folder under the user's application data).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.DXCore.Controls.XtraEditors.Controls;

namespace DevExpress.CodeRush.Core
{
    /// <summary>A page's stored values: "section.key=value" lines, written through at once.</summary>
    public class DecoupledStorage : IDisposable
    {
        readonly Dictionary<string, string> _Values = new Dictionary<string, string>();

        public DecoupledStorage(string category, string page)
        {
            string folder = Environment.GetEnvironmentVariable("ADDIN_HOST_SETTINGS");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AddInHost");
            Directory.CreateDirectory(folder);
            string name = string.Concat((category + "\\" + page).Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '\\' ? '_' : c));
            FilePath = Path.Combine(folder, name + ".txt");
            if (File.Exists(FilePath))
                foreach (string line in File.ReadAllLines(FilePath).Where(l => l.Contains('=')))
                    _Values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
        }

        public string FilePath { get; }

        public string ReadString(string section, string key, string defaultValue) =>
            _Values.TryGetValue(section + "." + key, out string value) ? value : defaultValue;
        public bool ReadBoolean(string section, string key, bool defaultValue) =>
            bool.TryParse(ReadString(section, key, null), out bool value) ? value : defaultValue;
        public T ReadEnum<T>(string section, string key, T defaultValue) where T : struct =>
            Enum.TryParse(ReadString(section, key, null), out T value) ? value : defaultValue;

        public void WriteString(string section, string key, string value)
        {
            _Values[section + "." + key] = value;
            File.WriteAllLines(FilePath, _Values.Select(p => p.Key + "=" + p.Value));
        }
        public void WriteBoolean(string section, string key, bool value) => WriteString(section, key, value.ToString());
        public void WriteEnum<T>(string section, string key, T value) where T : struct =>
            WriteString(section, key, Convert.ToInt32(value).ToString());

        public void Dispose() { }
    }

    public class OptionsPageEventArgs : EventArgs { }
    public class OptionsPageStorageEventArgs : OptionsPageEventArgs
    {
        public OptionsPageStorageEventArgs(DecoupledStorage storage) { Storage = storage; }
        public DecoupledStorage Storage { get; }
    }

    /// <summary>A page of the host's Options dialog; the host prepares it, may restore its
    /// defaults, and commits it.</summary>
    public class OptionsPage : UserControl, ISupportInitialize
    {
        public delegate void RestoreDefaultsEventHandler(object sender, OptionsPageEventArgs ea);
        public delegate void PreparePageEventHandler(object sender, OptionsPageStorageEventArgs ea);
        public delegate void CommitChangesEventHandler(object sender, OptionsPageStorageEventArgs ea);

        public event RestoreDefaultsEventHandler RestoreDefaults;
        public event PreparePageEventHandler PreparePage;
        public event CommitChangesEventHandler CommitChanges;

        public virtual string Category => string.Empty;
        public virtual string PageName => string.Empty;
        protected virtual void Initialize() { }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        public void Prepare(DecoupledStorage storage)
        {
            Initialize();
            PreparePage?.Invoke(this, new OptionsPageStorageEventArgs(storage));
        }
        public void RestoreDefaultValues() => RestoreDefaults?.Invoke(this, new OptionsPageEventArgs());
        public void Commit(DecoupledStorage storage) => CommitChanges?.Invoke(this, new OptionsPageStorageEventArgs(storage));
    }
}

namespace DevExpress.DXCore.Controls.XtraEditors.Controls
{
    public enum CheckStyles { Standard }
}

namespace DevExpress.DXCore.Controls.XtraEditors
{
    public class RepositoryItemCheckEdit : ISupportInitialize
    {
        readonly CheckEdit _Owner;
        internal RepositoryItemCheckEdit(CheckEdit owner) { _Owner = owner; }
        /// <summary>The text that the box shows.</summary>
        public string Caption
        {
            get => _Owner.Text;
            set => _Owner.Text = value;
        }
        /// <summary>
        /// Only stored here; the box always draws and acts as a plain WinForms check box, unlike
        /// the editor library's CheckEdit, where the style chooses the glyph that is drawn.
        /// </summary>
        public CheckStyles CheckStyle { get; set; }
        public int RadioGroupIndex { get; set; } = -1;
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>A WinForms check box. A click checks a box of a radio group and toggles one with no
    /// group; checking one clears the others of its radio group in the same parent.</summary>
    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new RepositoryItemCheckEdit(this);
            AutoCheck = false;
        }

        public RepositoryItemCheckEdit Properties { get; }
        public object EditValue
        {
            get => Checked;
            set => Checked = value is bool b && b;
        }

        /// <summary>Clicks the box as the user would.</summary>
        public void PerformClick() => OnClick(EventArgs.Empty);

        protected override void OnClick(EventArgs e)
        {
            Checked = Properties.RadioGroupIndex >= 0 || !Checked;
            base.OnClick(e);
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            if (Checked && Properties.RadioGroupIndex >= 0 && Parent != null)
                foreach (CheckEdit other in Parent.Controls.OfType<CheckEdit>())
                    if (other != this && other.Properties.RadioGroupIndex == Properties.RadioGroupIndex)
                        other.Checked = false;
            base.OnCheckedChanged(e);
        }
    }
}
