/*
 * Keeps a ListView in step with two observable collections. ItemList decides which rows are shown,
 * and SelectedItems mirrors the row selection in both directions. A _syncing flag makes sure an
 * update made in one direction does not echo back through the other side's change event. A
 * right-click on a row builds a menu from that item's CommonDeviceCommands.
 */
using ComponentFactory.Krypton.Toolkit;

namespace TorteDex.SensorExplorer.Views.ItemList
{
  /// <summary>
  /// One entry in the list. Name and DisplayImage are what is shown; Tag is what a drag carries and
  /// what commands receive as sender.
  /// </summary>
  public class ItemListItem
  {
    public string Name { get; set; }
    public object Tag { get; set; }
    public Image DisplayImage { get; set; }
    public Type PreferredDragDropType { get; set; }
    public Dictionary<string, EventHandler> CommonDeviceCommands { get; set; }
  }

  public interface IItemListView
  {
    bool CanDragDrop { get; set; }
    bool IsViewOptionsEnabled { get; set; }
    event EventHandler RequestAddItem;
    event EventHandler RequestRemoveItem;
    ObservableCollection<ItemListItem> ItemList { get; }
    ObservableCollection<ItemListItem> SelectedItems { get; }
  }

  // A list of items with Add and Remove buttons; an item's Tag is what a drag carries.
  public class ItemListView : UserControl, IItemListView
  {
    public readonly ListView List = new ListView { Dock = DockStyle.Fill, View = View.List, HideSelection = false, SmallImageList = new ImageList() };
    public readonly Button AddButton = new Button { Text = "Add", AutoSize = true }, RemoveButton = new Button { Text = "Remove", AutoSize = true };
    /// <summary>
    /// Set while one side of the selection mirroring is being written, so the other side's handler
    /// returns at once.
    /// </summary>
    private bool _syncing;

    public ItemListView(string title)
    {
      ItemList = new ObservableCollection<ItemListItem>();
      SelectedItems = new ObservableCollection<ItemListItem>();
      Controls.Add(List);
      var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
      bar.Controls.AddRange(new Control[] { new Label { Text = title, AutoSize = true }, AddButton, RemoveButton });
      Controls.Add(bar);
      AddButton.Click += (s, e) => RequestAddItem?.Invoke(this, e);
      RemoveButton.Click += (s, e) => RequestRemoveItem?.Invoke(this, e);
      ItemList.CollectionChanged += (s, e) => RefreshItems();
      SelectedItems.CollectionChanged += (s, e) => Sync(() =>
      {
        // Pushes SelectedItems into the rows; this runs under Sync, so the SelectedIndexChanged it
        // triggers does not rewrite SelectedItems.
        foreach (ListViewItem lvi in List.Items) lvi.Selected = SelectedItems.Contains((ItemListItem)lvi.Tag);
      });
      List.SelectedIndexChanged += (s, e) => Sync(() =>
      {
        // Pulls the row selection into SelectedItems; the Clear and each Add raise
        // CollectionChanged, which Sync ignores here.
        SelectedItems.Clear();
        foreach (ListViewItem lvi in List.SelectedItems) SelectedItems.Add((ItemListItem)lvi.Tag);
      });
      List.ItemDrag += (s, e) =>
      {
        if (CanDragDrop) DoDragDrop(((ItemListItem)((ListViewItem)e.Item).Tag).Tag, DragDropEffects.Copy);
      };
      List.MouseUp += (s, e) =>
      {
        var lvi = List.GetItemAt(e.X, e.Y);
        if (e.Button == MouseButtons.Right && lvi != null) CommandMenu((ItemListItem)lvi.Tag).Show(List, e.Location);
      };
    }

    public event EventHandler RequestAddItem;
    public event EventHandler RequestRemoveItem;

    public ObservableCollection<ItemListItem> ItemList { get; }
    public ObservableCollection<ItemListItem> SelectedItems { get; }
    public bool CanDragDrop { get; set; }

    public bool IsViewOptionsEnabled { get; set; }

    public ContextMenuStrip CommandMenu(ItemListItem item)
    {
      var menu = new ContextMenuStrip();
      // An item without commands gets an empty menu.
      foreach (var command in item.CommonDeviceCommands ?? new Dictionary<string, EventHandler>())
      {
        var handler = command.Value;
        menu.Items.Add(command.Key, null, (s, e) =>
        {
          try
          {
            // The command receives the item's Tag as sender. A VnDeviceException is shown in an
            // error message box instead of escaping the click.
            handler(item.Tag, EventArgs.Empty);
          }
          catch (VnDeviceException vde)
          {
            KryptonMessageBox.Show(vde.Message, "Sensor Error Received", MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
        });
      }
      return menu;
    }

    private void Sync(Action action)
    {
      // A call made while an action is running is dropped, not queued.
      if (_syncing) return;
      _syncing = true;
      action();
      _syncing = false;
    }

    private void RefreshItems()
    {
      // Prunes selections whose items have left ItemList before the rebuild, so the new rows copy
      // only selections that still exist.
      foreach (var gone in SelectedItems.Where(i => !ItemList.Contains(i)).ToList()) SelectedItems.Remove(gone);
      Sync(() =>
      {
        List.Items.Clear();
        List.SmallImageList.Images.Clear();
        foreach (var item in ItemList)
        {
          if (item.DisplayImage != null) List.SmallImageList.Images.Add(item.DisplayImage);
          // An image index counts only the items that have images. For example, items A (image), B
          // (none) and C (image) get indexes 0, -1 and 1.
          List.Items.Add(new ListViewItem(item.Name, item.DisplayImage != null ? List.SmallImageList.Images.Count - 1 : -1) { Tag = item, Selected = SelectedItems.Contains(item) });
        }
      });
    }
  }
}
