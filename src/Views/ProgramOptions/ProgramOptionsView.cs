/*
 * The options dialog shows one tab for each ProgramOptionsItem added to Items, and each tab wraps
 * that item's Page control under its Name. OK and Cancel close the dialog with the matching
 * DialogResult. EnumOptionsPage is a reusable page that lists every value of an enum in a
 * fixed-choice box.
 */
using TorteDex.SensorExplorer.Model.SystemModule;

namespace TorteDex.SensorExplorer.Views.ProgramOptions
{
  public interface IProgramOptionsView
  {
    ObservableCollection<ProgramOptionsItem> Items { get; }
  }

  public class ProgramOptionsView : Form, IProgramOptionsView
  {
    public readonly TabControl Pages = new TabControl { Dock = DockStyle.Fill };
    public readonly Button Ok = new Button { Text = "OK", DialogResult = DialogResult.OK }, Cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

    public ProgramOptionsView()
    {
      Text = "Options";
      ClientSize = new Size(420, 260);
      Items = new ObservableCollection<ProgramOptionsItem>();
      var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
      buttons.Controls.AddRange(new Control[] { Ok, Cancel });
      Controls.AddRange(new Control[] { Pages, buttons });
      AcceptButton = Ok;
      CancelButton = Cancel;
      Items.CollectionChanged += (s, e) =>
      {
        // Tabs are appended in the order the items are added.
        foreach (ProgramOptionsItem item in e.NewItems)
        {
          var page = new TabPage(item.Name);
          page.Controls.Add(item.Page);
          Pages.TabPages.Add(page);
        }
      };
    }

    public ObservableCollection<ProgramOptionsItem> Items { get; }
  }

  // An options page that picks one value of an enum.
  public class EnumOptionsPage<T> : FlowLayoutPanel
  {
    public readonly ComboBox Choice = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };

    public EnumOptionsPage(string label)
    {
      Dock = DockStyle.Fill;
      // The items are the boxed enum values in declaration order; nothing is selected until
      // Selected is set.
      foreach (var value in Enum.GetValues(typeof(T))) Choice.Items.Add(value);
      Controls.AddRange(new Control[] { new Label { Text = label, AutoSize = true }, Choice });
    }

    protected T Selected
    {
      get { return (T)Choice.SelectedItem; }
      // The selection matches the boxed value by Equals, so assigning a value of T selects its
      // entry.
      set { Choice.SelectedItem = value; }
    }
  }
}
