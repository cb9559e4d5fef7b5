// Stand-in for the pendant SDK's dialog framework (DRAVEVIO.Robotics.Tps.Windows.Forms), built on
// System.Windows.Forms. A dialog is a 640x480 window, shown without blocking, with its work area
// (MainPanel) above a command bar that holds its menu items and, on the right, OK and Cancel.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using SWF = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// Builds pendant-style dialogs and controls on Windows Forms. GTPUMasterDialog puts a work
    /// panel above a command bar and rebuilds that bar's buttons through SyncCommandBar whenever
    /// the menu is set, an item is added or changed, or the bar is resized; changes reach it
    /// because Menu.OnChanged passes each change up the Parent chain to the top menu. Each bar
    /// button forwards to MenuItem.PerformClick, which opens a drop-down of the item's sub-items or
    /// raises Click. OK and Cancel set DialogResult and call CloseMe, which does nothing unless
    /// ShowMe came first, then raises Closing, which can cancel, hides the window and raises
    /// Closed. GTPUMessageBox shows without blocking, closes on an answer and then passes the
    /// parent it was shown over to the handler.
    /// </summary>
    public static class TpsFont
    {
        public static readonly Font Font12b = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold);
    }

    public class GTPUMasterDialog : SWF.Form
    {
        private const int BarHeight = 44;
        private readonly SWF.Panel _commandBar = new SWF.Panel();
        private readonly Dictionary<MenuItem, SWF.Button> _buttons = new Dictionary<MenuItem, SWF.Button>();
        private MainMenu _menu;
        private bool _open;

        public GTPUMasterDialog()
        {
            FormBorderStyle = SWF.FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = SWF.FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 480);
            MainPanel = new SWF.Panel();
            MainPanel.Dock = SWF.DockStyle.Fill;
            _commandBar.Dock = SWF.DockStyle.Bottom;
            _commandBar.Height = BarHeight;
            _commandBar.BackColor = SystemColors.ControlDark;
            Controls.Add(MainPanel);
            Controls.Add(_commandBar);
            ActionItem = new MenuItem("OK");
            ActionItem.Click += (s, e) => ActionItem_Click(s, e);
            ActionItem.Changed += (s, e) => SyncCommandBar();
            CancelItem = new MenuItem("Cancel");
            CancelItem.Click += (s, e) => CancelItem_Click(s, e);
            CancelItem.Changed += (s, e) => SyncCommandBar();
            _commandBar.Resize += (s, e) => SyncCommandBar();
            SyncCommandBar();
        }

        /// <summary>Raised by CloseMe before the dialog hides; cancelling keeps it up.</summary>
        public new event CancelEventHandler Closing;

        /// <summary>Raised by CloseMe after the dialog has hidden.</summary>
        public new event EventHandler Closed;

        public SWF.Panel MainPanel { get; private set; }
        public MenuItem ActionItem { get; private set; }
        public MenuItem CancelItem { get; private set; }

        public new Image Icon { get; set; }

        public bool ActionItemEnabled
        {
            get { return ActionItem.Enabled; }
            set { ActionItem.Enabled = value; }
        }

        public bool CancelItemEnabled
        {
            get { return CancelItem.Enabled; }
            set { CancelItem.Enabled = value; }
        }

        /// <summary>The menu shown in the command bar; items may be added after it is set.</summary>
        public new MainMenu Menu
        {
            get { return _menu; }
            set
            {
                if (_menu != null) _menu.Changed -= OnMenuChanged;
                _menu = value;
                if (_menu != null) _menu.Changed += OnMenuChanged;
                SyncCommandBar();
            }
        }

        /// <summary>Shows the dialog and returns at once.</summary>
        public void ShowMe(SWF.Control parent)
        {
            _open = true;
            Show();
            BringToFront();
        }

        /// <summary>Hides the dialog without disposing it, unless Closing cancels; then Closed follows.</summary>
        public void CloseMe()
        {
            if (!_open)
            {
                return;
            }
            CancelEventArgs e = new CancelEventArgs();
            if (Closing != null) Closing(this, e);
            if (e.Cancel)
            {
                return;
            }
            _open = false;
            Hide();
            if (Closed != null) Closed(this, EventArgs.Empty);
        }

        protected virtual void ActionItem_Click(object sender, EventArgs e)
        {
            DialogResult = SWF.DialogResult.OK;
            CloseMe();
        }

        protected virtual void CancelItem_Click(object sender, EventArgs e)
        {
            DialogResult = SWF.DialogResult.Cancel;
            CloseMe();
        }

        private void OnMenuChanged(object sender, EventArgs e)
        {
            SyncCommandBar();
        }

        /// <summary>One button an item: the menu's from the left, OK and Cancel on the right.</summary>
        private void SyncCommandBar()
        {
            List<MenuItem> items = _menu == null ? new List<MenuItem>() : _menu.MenuItems.ToList();
            foreach (MenuItem gone in _buttons.Keys.Where(i => !items.Contains(i) && i != ActionItem && i != CancelItem).ToList())
            {
                _commandBar.Controls.Remove(_buttons[gone]);
                _buttons.Remove(gone);
            }
            int x = 0;
            foreach (MenuItem item in items)
            {
                int width = item.Width > 0 ? item.Width : 120;
                Place(item, x, width);
                x += width;
            }
            Place(CancelItem, _commandBar.Width - 110, 110);
            Place(ActionItem, _commandBar.Width - 220, 110);
        }

        private void Place(MenuItem item, int x, int width)
        {
            SWF.Button button;
            if (!_buttons.TryGetValue(item, out button))
            {
                button = new SWF.Button();
                button.Font = TpsFont.Font12b;
                button.Click += (s, e) => item.PerformClick();
                _buttons[item] = button;
                _commandBar.Controls.Add(button);
            }
            item.Button = button;
            button.Text = item.Text;
            button.Image = item.Image;
            button.Enabled = item.Enabled;
            button.Bounds = new Rectangle(x, 2, width, BarHeight - 4);
        }
    }

    /// <summary>A dialog with four labels above its work area.</summary>
    public class GTPUMasterDialog_Input1 : GTPUMasterDialog
    {
        private readonly SWF.Panel _labels = new SWF.Panel();

        public GTPUMasterDialog_Input1()
        {
            _labels.Dock = SWF.DockStyle.Top;
            _labels.Height = 96;
            Controls.Add(_labels);
            LabelDescription = AddLabel(0, 4, 640);
            LabelItemType = AddLabel(0, 34, 320);
            LabelItem = AddLabel(320, 34, 320);
            LabelAction = AddLabel(0, 64, 640);
        }

        public SWF.Label LabelDescription { get; private set; }
        public SWF.Label LabelItemType { get; private set; }
        public SWF.Label LabelItem { get; private set; }
        public SWF.Label LabelAction { get; private set; }

        private SWF.Label AddLabel(int x, int y, int width)
        {
            SWF.Label label = new SWF.Label();
            label.Bounds = new Rectangle(x + 5, y, width - 10, 28);
            label.Font = TpsFont.Font12b;
            _labels.Controls.Add(label);
            return label;
        }
    }

    /// <summary>The pendant's on-screen keyboard: a small dialog that edits SelectedText.</summary>
    public class AlphaPad : GTPUMasterDialog
    {
        private readonly SWF.TextBox _text = new SWF.TextBox();

        public AlphaPad()
        {
            Text = "ABC...";
            _text.Font = new Font(FontFamily.GenericMonospace, 16f);
            _text.Bounds = new Rectangle(20, 40, 600, 40);
            MainPanel.Controls.Add(_text);
        }

        public string SelectedText
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }
    }

    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(SWF.DialogResult result, object state)
        {
            DialogResult = result;
            State = state;
        }

        public SWF.DialogResult DialogResult { get; private set; }
        public object State { get; private set; }
    }

    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    /// <summary>
    /// A message box that does not block: when answered it closes and calls the handler with the
    /// parent it was shown over. It stays up when that parent closes.
    /// </summary>
    public class GTPUMessageBox : SWF.Form
    {
        private GTPUMessageBox(SWF.Control parent, MessageBoxEventHandler handler, string text, string caption,
            SWF.MessageBoxButtons buttons, object state)
        {
            Text = caption;
            FormBorderStyle = SWF.FormBorderStyle.FixedDialog;
            ControlBox = false;
            TopMost = true;
            StartPosition = SWF.FormStartPosition.CenterScreen;
            ClientSize = new Size(480, 200);
            SWF.Label message = new SWF.Label();
            message.Bounds = new Rectangle(10, 10, 460, 130);
            message.Font = TpsFont.Font12b;
            message.Text = text;
            Controls.Add(message);
            SWF.DialogResult[] answers = Answers(buttons);
            for (int i = 0; i < answers.Length; i++)
            {
                SWF.DialogResult answer = answers[i];
                SWF.Button button = new SWF.Button();
                button.Text = answer.ToString();
                button.Bounds = new Rectangle(480 - (answers.Length - i) * 110, 150, 100, 40);
                button.Click += (s, e) =>
                {
                    Close();
                    if (handler != null) handler(parent, new MessageBoxEventArgs(answer, state));
                };
                Controls.Add(button);
            }
        }

        public static void Show(SWF.Control parent, MessageBoxEventHandler handler, string text, string caption,
            SWF.MessageBoxIcon icon, SWF.MessageBoxButtons buttons)
        {
            Show(parent, handler, text, caption, icon, buttons, null);
        }

        public static void Show(SWF.Control parent, MessageBoxEventHandler handler, string text, string caption,
            SWF.MessageBoxIcon icon, SWF.MessageBoxButtons buttons, object state)
        {
            new GTPUMessageBox(parent, handler, text, caption, buttons, state).Show();
        }

        private static SWF.DialogResult[] Answers(SWF.MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case SWF.MessageBoxButtons.OKCancel: return new[] { SWF.DialogResult.OK, SWF.DialogResult.Cancel };
                case SWF.MessageBoxButtons.YesNo: return new[] { SWF.DialogResult.Yes, SWF.DialogResult.No };
                default: return new[] { SWF.DialogResult.OK };
            }
        }
    }

    public class Menu : Component
    {
        public Menu()
        {
            MenuItems = new MenuItemCollection(this);
        }

        /// <summary>Raised when an item is added or one of the items changes.</summary>
        internal event EventHandler Changed;

        public MenuItemCollection MenuItems { get; private set; }

        internal Menu Parent { get; set; }

        internal void OnChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
            if (Parent != null) Parent.OnChanged();
        }
    }

    public class MenuItemCollection : Collection<MenuItem>
    {
        private readonly Menu _owner;

        internal MenuItemCollection(Menu owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, MenuItem item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
            _owner.OnChanged();
        }
    }

    public class MainMenu : Menu
    {
    }

    /// <summary>
    /// A menu item: clicking one with items raises PopUp and opens them; clicking one without
    /// raises Click. A disabled item does nothing.
    /// </summary>
    public class MenuItem : Menu
    {
        private string _text = string.Empty;
        private bool _enabled = true;
        private Image _image;
        private SWF.ContextMenuStrip _dropDown;

        public MenuItem() { }

        public MenuItem(string text)
        {
            _text = text;
        }

        public event EventHandler Click;
        public event EventHandler PopUp;

        public string Text
        {
            get { return _text; }
            set { _text = value; OnChanged(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; OnChanged(); }
        }

        public Image Image
        {
            get { return _image; }
            set { _image = value; OnChanged(); }
        }

        public int Width { get; set; }

        /// <summary>The command bar button that shows this item, if any.</summary>
        internal SWF.Button Button { get; set; }

        public void PerformClick()
        {
            if (!_enabled)
            {
                return;
            }
            if (MenuItems.Count > 0)
            {
                if (PopUp != null) PopUp(this, EventArgs.Empty);
                ShowDropDown();
                return;
            }
            MenuItem parent = Parent as MenuItem;
            if (parent != null && parent._dropDown != null)
            {
                parent._dropDown.Close();
            }
            if (Click != null) Click(this, EventArgs.Empty);
        }

        private void ShowDropDown()
        {
            if (Button == null || !Button.Visible)
            {
                return;
            }
            if (_dropDown != null) _dropDown.Dispose();
            _dropDown = new SWF.ContextMenuStrip();
            foreach (MenuItem item in MenuItems)
            {
                MenuItem clicked = item;
                SWF.ToolStripItem entry = _dropDown.Items.Add(item.Text, item.Image, (s, e) => clicked.PerformClick());
                entry.Enabled = item.Enabled;
                entry.Font = TpsFont.Font12b;
            }
            _dropDown.Show(Button, new Point(0, -_dropDown.PreferredSize.Height));
        }
    }

    public class ComboBox : SWF.ComboBox
    {
        public ComboBox()
        {
            DropDownStyle = SWF.ComboBoxStyle.DropDownList;
            Font = TpsFont.Font12b;
        }

        /// <summary>Setting the text of an item selects that item.</summary>
        public override string Text
        {
            get { return SelectedIndex >= 0 ? GetItemText(SelectedItem) : base.Text; }
            set
            {
                int index = FindStringExact(value);
                if (index >= 0) SelectedIndex = index;
                else base.Text = value;
            }
        }
    }

    public class TextBox : SWF.TextBox
    {
    }

    public class Button : SWF.Button
    {
    }

    public class TreeView : SWF.TreeView
    {
    }

    public class ColumnHeader : SWF.ColumnHeader
    {
    }

    public class ListView : SWF.ListView
    {
        public ListView()
        {
            FullRowSelect = true;
            MultiSelect = false;
        }

        public bool ShowNumberOfItems { get; set; }
        public bool SelectionEnabledOverScrollbuttons { get; set; }

        public bool ShowSelection
        {
            get { return !HideSelection; }
            set { HideSelection = !value; }
        }

        /// <summary>The selected item's index, -1 for none.</summary>
        public int SelectedIndex
        {
            get { return SelectedIndices.Count > 0 ? SelectedIndices[0] : -1; }
            set
            {
                SelectedIndices.Clear();
                if (value >= 0) Items[value].Selected = true;
            }
        }

        public SWF.ListViewItem SelectedItem
        {
            get { return SelectedItems.Count > 0 ? SelectedItems[0] : null; }
        }

        /// <summary>Orders the items by their text.</summary>
        public new void Sort()
        {
            SWF.ListViewItem[] items = Items.Cast<SWF.ListViewItem>().OrderBy(i => i.Text, StringComparer.OrdinalIgnoreCase).ToArray();
            Items.Clear();
            Items.AddRange(items);
        }
    }

    public class ListViewItem : SWF.ListViewItem
    {
        private bool _enabled = true;

        public ListViewItem() { }

        public ListViewItem(string text) : base(text) { }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; ForeColor = value ? SystemColors.WindowText : SystemColors.GrayText; }
        }
    }
}
