
/*
 * Builds the export dialog: a drop-down of export options, the selected option's settings control
 * above its preview, and Export and Cancel buttons. The buttons only raise events for a controller
 * to handle. The file-name options view supplies the file name under the tab-delimited exporter's
 * key, and the tabular preview fills a details list from rows of strings.
 */
namespace TorteDex.SensorExplorer.Views.Data.Export
{
  public interface IDataExportOptionsView
  {
    event EventHandler OptionsChanged;
    object GetExportOptions();
    bool AreAllOptionsValid();
  }

  public class DataExportViewOption
  {
    public DataExportViewOption(string name, IDataExportOptionsView optionsView, Control previewView)
    {
      Name = name;
      OptionsView = optionsView;
      PreviewView = previewView;
    }

    public string Name { get; }
    public IDataExportOptionsView OptionsView { get; }
    public Control PreviewView { get; }
  }

  public interface IDataExportWizardView : INotifyPropertyChanged
  {
    event EventHandler RequestCancel, RequestExport;
    ObservableCollection<DataExportViewOption> ExportOptions { get; }
    DataExportViewOption SelectedExportOption { get; }
    void Disable();
    void Close();
  }

  public class FileNameOptionsView : FlowLayoutPanel, IDataExportOptionsView
  {
    public readonly TextBox FileName = new TextBox { Width = 300 };

    public FileNameOptionsView()
    {
      Controls.AddRange(new Control[] { new Label { Text = "File", AutoSize = true }, FileName });
      // Every keystroke counts as an options change.
      FileName.TextChanged += (s, e) => OptionsChanged?.Invoke(this, e);
      Height = 35;
    }

    public event EventHandler OptionsChanged;

    public object GetExportOptions()
    {
      return new Dictionary<string, object> { { TabDelimitedDataExporter.FileNameOption, FileName.Text } };
    }

    /// <summary>
    /// Blank or whitespace-only names are invalid.
    /// </summary>
    public bool AreAllOptionsValid() => FileName.Text.Trim().Length > 0;
  }

  public class TabularDataExportPreview : ListView
  {
    public TabularDataExportPreview()
    {
      View = View.Details;
      Dock = DockStyle.Fill;
    }

    public List<List<string>> ExportPreview
    {
      set
      {
        Columns.Clear();
        Items.Clear();
        // The first row gives the column headers, each 90 pixels wide, and the remaining rows
        // become items. An empty list just clears the view.
        foreach (var name in value.FirstOrDefault() ?? new List<string>()) Columns.Add(name, 90);
        foreach (var row in value.Skip(1)) Items.Add(new ListViewItem(row.ToArray()));
      }
    }
  }

  public class DataExportWizardView : Form, IDataExportWizardView
  {
    /// <summary>
    /// DisplayMember makes the list show each option's Name.
    /// </summary>
    public readonly ComboBox Options = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", Dock = DockStyle.Top };
    public readonly Button Export = new Button { Text = "Export" }, Cancel = new Button { Text = "Cancel" };
    private readonly Panel _optionsPanel = new Panel { Dock = DockStyle.Top, Height = 35 }, _previewPanel = new Panel { Dock = DockStyle.Fill };

    public DataExportWizardView(string dataSetName)
    {
      Text = "Export DataSet '" + dataSetName + "'";
      ClientSize = new Size(640, 400);
      ExportOptions = new ObservableCollection<DataExportViewOption>();
      var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
      buttons.Controls.AddRange(new Control[] { Export, Cancel });
      // The fill panel is added first because Windows Forms docks the last-added controls first,
      // so this panel takes the space left by the top and bottom controls.
      Controls.AddRange(new Control[] { _previewPanel, _optionsPanel, Options, buttons });
      ExportOptions.CollectionChanged += (s, e) =>
      {
        foreach (DataExportViewOption option in e.NewItems) Options.Items.Add(option);
        // Selecting the first option raises SelectedIndexChanged, which shows that option's
        // controls.
        if (Options.SelectedIndex < 0) Options.SelectedIndex = 0;
      };
      Options.SelectedIndexChanged += (s, e) =>
      {
        // Both panels are emptied first, so only the selected option's controls remain.
        _optionsPanel.Controls.Clear();
        _previewPanel.Controls.Clear();
        var option = SelectedExportOption;
        // An options view that is not a Control is simply not placed on the panel.
        var optionsControl = option.OptionsView as Control;
        if (optionsControl != null) _optionsPanel.Controls.Add(optionsControl);
        if (option.PreviewView != null) _previewPanel.Controls.Add(option.PreviewView);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedExportOption"));
      };
      Export.Click += (s, e) => RequestExport?.Invoke(this, e);
      Cancel.Click += (s, e) => RequestCancel?.Invoke(this, e);
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler RequestCancel, RequestExport;

    public ObservableCollection<DataExportViewOption> ExportOptions { get; }
    /// <summary>
    /// Null while nothing is selected.
    /// </summary>
    public DataExportViewOption SelectedExportOption => (DataExportViewOption)Options.SelectedItem;

    // Disables the controls rather than the form, which Mono would then not close.
    public void Disable()
    {
      foreach (Control control in Controls) control.Enabled = false;
    }
  }
}
