using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComponentOwl.BetterListView;

// Try the list view's jobs by hand. Top list: pick a view above it; click a header to sort; drag
// a header border to resize it or a header to move it; collapse a group with its button; tick
// check boxes; select with the mouse (Ctrl/Shift, or a band from empty space) and the arrow keys;
// click a selected name again (or press F2) to edit it as text, a selected Kind to edit it with a
// drop-down; type letters to jump to an item; drag items to reorder them; hover an item for its
// tooltip. Bottom list: bound to a BindingList (Add row adds to the list). Right: the top list's
// properties; its flags ones (GroupHeaderBehavior, HotTracking, LabelEditActivation) open the
// check-box drop-down of EnumFlagEditor.
static class Program
{
	public class Fruit
	{
		public string Name { get; set; }
		public int Weight { get; set; }
	}

	[STAThread]
	static void Main()
	{
		Application.EnableVisualStyles();
		var form = new Form { Text = "BetterListView example", Size = new Size(1100, 720) };
		var status = new Label { Dock = DockStyle.Bottom, Height = 22 };
		var list = new BetterListView { Dock = DockStyle.Fill };
		var grid = new PropertyGrid { Dock = DockStyle.Right, Width = 320, SelectedObject = list };
		var views = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(BetterListViewView)) };
		views.SelectedIndexChanged += delegate { list.View = (BetterListViewView)views.SelectedItem; };
		var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30 };
		top.Controls.Add(new Label { Text = "View:", AutoSize = true, Margin = new Padding(3, 7, 0, 0) });
		top.Controls.Add(views);

		// Images drawn here: a coloured disc per kind, small for Details/List/SmallIcon, large for the rest.
		string[] kinds = { "Document", "Picture", "Code" };
		Color[] colors = { Color.RoyalBlue, Color.SeaGreen, Color.DarkOrange };
		var small = new ImageList { ImageSize = new Size(16, 16), ColorDepth = ColorDepth.Depth32Bit };
		var large = new ImageList { ImageSize = new Size(32, 32), ColorDepth = ColorDepth.Depth32Bit };
		foreach (var color in colors)
		{
			small.Images.Add(Disc(16, color));
			large.Images.Add(Disc(32, color));
		}
		list.ImageList = small;
		list.SetImageListItems(BetterListViewView.LargeIcon, large);
		list.SetImageListItems(BetterListViewView.Tile, large);

		list.BeginUpdate();
		list.Columns.Add(new BetterListViewColumnHeader("Name") { Width = 180, Style = BetterListViewColumnHeaderStyle.Sortable });
		list.Columns.Add(new BetterListViewColumnHeader("Kind") { Width = 120, Style = BetterListViewColumnHeaderStyle.Sortable });
		list.Columns.Add(new BetterListViewColumnHeader("Size") { Width = 90, Style = BetterListViewColumnHeaderStyle.Sortable });
		list.CheckBoxes = BetterListViewCheckBoxes.TwoState;
		list.ColumnReorderMode = BetterListViewColumnReorderMode.Enabled;
		list.LabelEditModeItems = BetterListViewLabelEditMode.Text;
		list.LabelEditModeSubItems = BetterListViewLabelEditMode.CustomControl;
		list.LabelEditActivation = BetterListViewLabelEditActivation.Keyboard; // F2, besides a click on the selected item
		list.AllowDrag = true;
		list.AllowDrop = true;
		list.ShowToolTips = true;
		list.ToolTipOptions = new BetterListViewToolTipOptions { ShowAlways = true }; // also when the form is not active (as under Xvfb)
		list.ShowGroups = true;
		for (int k = 0; k < kinds.Length; k++)
			list.Groups.Add(new BetterListViewGroup(kinds[k] + "s"));
		string[] names = { "apple", "banana", "cherry", "damson", "elder", "fig", "grape", "hazel", "kiwi", "lemon", "mango", "nectarine" };
		for (int i = 0; i < names.Length; i++)
		{
			int k = i % kinds.Length;
			var item = new BetterListViewItem(new[] { names[i], kinds[k], ((i * 37) % 100 + 1) + " KB" }) { ImageIndex = k, Group = list.Groups[k], Checked = i % 4 == 0 };
			item.ToolTips.Add(new BetterListViewToolTipInfo(BetterListViewToolTipLocation.Client, "Tooltip of " + names[i], false));
			list.Items.Add(item);
		}
		list.EndUpdate();

		// The Kind column is edited with an embedded drop-down list.
		list.RequestEmbeddedControl += delegate(object sender, BetterListViewRequestEmbeddedControlEventArgs e)
		{
			var combo = new BetterListViewComboBoxEmbeddedControl { DropDownStyle = ComboBoxStyle.DropDownList };
			combo.Items.AddRange(kinds);
			return combo;
		};
		list.SelectedItemsChanged += delegate { status.Text = "Selected: " + string.Join(", ", list.SelectedItems.Select(x => x.Text)); };
		list.ItemChecked += delegate(object s, BetterListViewItemCheckedEventArgs e) { status.Text = "Checked: " + e.Item.Text + " = " + e.Item.Checked; };
		list.AfterLabelEdit += delegate(object s, BetterListViewLabelEditEventArgs e) { status.Text = "Edited: " + e.SubItem.Text; };
		// Item reorder: the control drags the selected items and shows the insertion mark; the drop moves them.
		list.DragDropEffectSetting += delegate(object s, BetterListViewDragDropEffectSettingEventArgs e) { e.Effect = DragDropEffects.Move; };
		list.ItemDrop += delegate(object s, BetterListViewItemDropEventArgs e)
		{
			var dragged = ((BetterListViewItemDragData)e.Data.GetData(typeof(BetterListViewItemDragData))).Items.ToList();
			if (dragged.Contains(e.Item)) return;
			list.BeginUpdate();
			foreach (var item in dragged) list.Items.Remove(item);
			int index = list.Items.IndexOf(e.Item) + (e.DropPart == BetterListViewDropPart.After ? 1 : 0);
			foreach (var item in dragged) { item.Group = e.Item.Group; list.Items.Insert(index++, item); }
			list.EndUpdate();
			status.Text = "Moved " + dragged.Count + " item(s) " + e.DropPart + " " + e.Item.Text;
		};
		list.ColumnClicked += delegate(object s, BetterListViewColumnClickedEventArgs e) { status.Text = "Sorted by " + e.ColumnHeader.Text; };

		// Data binding: the bottom list shows a BindingList and follows its changes.
		var fruits = new BindingList<Fruit> { new Fruit { Name = "orange", Weight = 150 }, new Fruit { Name = "pear", Weight = 120 } };
		var bound = new BetterListView { Dock = DockStyle.Fill, DataBindColumns = true, DataSource = fruits, DisplayMember = "Name" };
		var add = new Button { Text = "Add row", Dock = DockStyle.Right };
		add.Click += delegate { fruits.Add(new Fruit { Name = "fruit " + fruits.Count, Weight = 100 + fruits.Count }); };
		var bottom = new Panel { Dock = DockStyle.Bottom, Height = 150 };
		bottom.Controls.Add(bound);
		bottom.Controls.Add(add);

		form.Controls.Add(list);
		form.Controls.Add(top);
		form.Controls.Add(bottom);
		form.Controls.Add(status);
		form.Controls.Add(grid);
		Application.Run(form);
	}

	static Bitmap Disc(int size, Color color)
	{
		var bitmap = new Bitmap(size, size);
		using (var g = Graphics.FromImage(bitmap))
		using (var brush = new SolidBrush(color))
		{
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			g.FillEllipse(brush, 1, 1, size - 2, size - 2);
		}
		return bitmap;
	}
}
