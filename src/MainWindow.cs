/*
 * Builds the application's main form from its views: a left column of project, sensor and
 * data-stream lists, a bottom tab control for log and terminal, a row of logger, playback and
 * filter-simulator panels, and a workspace where dropped data streams become vector views.
 * StatusBar implements IStatusBarNotify with a message label and a progress bar that stays hidden
 * until asked for. The constructor subscribes to the graphics and windowing systems and also
 * applies their current state once, so the 3D label and the colours are right before the first
 * change event arrives.
 */
using TorteDex.SensorExplorer.Model.Graphics;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Model.Windowing;
using TorteDex.SensorExplorer.Views.Data.Logging;
using TorteDex.SensorExplorer.Views.Data.Raw;
using TorteDex.SensorExplorer.Views.Filtering;
using TorteDex.SensorExplorer.Views.ItemList;
using TorteDex.SensorExplorer.Views.Logging;
using TorteDex.SensorExplorer.Views.Menu;
using TorteDex.SensorExplorer.Views.Playback;
using TorteDex.SensorExplorer.Views.Projects;
using TorteDex.SensorExplorer.Views.Terminal;
using TorteDex.SensorExplorer.Views.ToolStrips;

namespace TorteDex.SensorExplorer
{
  public class StatusBar : StatusStrip, IStatusBarNotify
  {
    public readonly ToolStripStatusLabel Message = new ToolStripStatusLabel("Ready");
    public readonly ToolStripProgressBar Progress = new ToolStripProgressBar { Visible = false };
    private bool _displayProgressBar;

    public StatusBar()
    {
      Items.AddRange(new ToolStripItem[] { Message, Progress });
    }

    public bool DisplayProgressBar
    {
      get { return _displayProgressBar; }
      // Assigns the field and the bar's visibility in one step so the two cannot disagree.
      set { Progress.Visible = _displayProgressBar = value; }
    }

    public void UpdateStatusBar(string message) => Message.Text = message;

    /// <summary>
    /// The cast truncates toward zero, so 99.9 shows as 99; a value outside the bar's Minimum to
    /// Maximum range (0 to 100 by default) throws ArgumentOutOfRangeException.
    /// </summary>
    public void SetProgressBarValue(double value) => Progress.Value = (int)value;
  }

  public class MainWindow : Form
  {
    public readonly MenuView MenuView = new MenuView();
    public readonly ToolStripView ToolStripView = new ToolStripView();
    public readonly StatusBar StatusBar = new StatusBar();
    public readonly ProjectView ProjectView;
    public readonly ItemListView SensorList = new ItemListView("Sensors") { Dock = DockStyle.Fill }, DataStreamList = new ItemListView("Data Streams") { Dock = DockStyle.Fill };
    public readonly TerminalView TerminalView = new TerminalView { Dock = DockStyle.Fill };
    public readonly LogView LogView = new LogView { Dock = DockStyle.Fill };
    public readonly DataLoggerView DataLoggerView = new DataLoggerView { AutoSize = true };
    public readonly PlaybackView PlaybackView = new PlaybackView { AutoSize = true };
    public readonly Vn100FilterSimulatorView FilterSimulatorView;
    public readonly FlowLayoutPanel Workspace = new FlowLayoutPanel { Dock = DockStyle.Fill, AllowDrop = true };
    public readonly Label ThreeDView = new Label { Dock = DockStyle.Top, Height = 30, TextAlign = ContentAlignment.MiddleCenter, BorderStyle = BorderStyle.FixedSingle };

    public MainWindow(IElementRepository elementRepo, IGraphicsSystem graphicsSystem, IWindowingSystem windowingSystem)
    {
      Text = "TorteDex Sensor Explorer";
      ClientSize = new Size(1100, 720);
      // Built here rather than in field initializers because they need the element repository
      // passed to the constructor.
      ProjectView = new ProjectView(elementRepo) { Dock = DockStyle.Fill };
      FilterSimulatorView = new Vn100FilterSimulatorView(elementRepo) { AutoSize = true };

      var left = new TableLayoutPanel { Dock = DockStyle.Left, Width = 260, RowCount = 3 };
      foreach (var part in new Control[] { ProjectView, SensorList, DataStreamList })
      {
        // Each of the three rows gets 33 percent, so the project, sensor and stream lists share
        // the 260-pixel column about equally.
        left.RowStyles.Add(new RowStyle(SizeType.Percent, 33));
        left.Controls.Add(part);
      }
      var bottom = new TabControl { Dock = DockStyle.Bottom, Height = 200 };
      foreach (var page in new[] { Tuple.Create("Log", (Control)LogView), Tuple.Create("Terminal", (Control)TerminalView) })
      {
        // The title is both the tab's key and its text, and the key is then used to look the page
        // up and place its view in it.
        bottom.TabPages.Add(page.Item1, page.Item1);
        bottom.TabPages[page.Item1].Controls.Add(page.Item2);
      }
      var panels = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
      panels.Controls.AddRange(new Control[] { DataLoggerView, PlaybackView, FilterSimulatorView });
      // Docked controls are laid out from the last in the collection to the first, so the status
      // bar, menu, tool strip, left column and bottom panels claim their edges before Workspace,
      // at index 0, fills what remains.
      Controls.AddRange(new Control[] { Workspace, ThreeDView, panels, bottom, left, ToolStripView, MenuView, StatusBar });
      MainMenuStrip = MenuView;

      // Only a drag that carries a DataStream is accepted, as a copy; anything else shows the
      // no-drop cursor.
      Workspace.DragEnter += (s, e) => e.Effect = e.Data.GetDataPresent(typeof(DataStream)) ? DragDropEffects.Copy : DragDropEffects.None;
      // Each drop adds a new view, so dropping the same stream twice gives two views.
      Workspace.DragDrop += (s, e) => DropDataStream((DataStream)e.Data.GetData(typeof(DataStream)));
      // Any graphics property change rewrites the label, whichever property changed.
      graphicsSystem.PropertyChanged += (s, e) => ShowThreeDView(graphicsSystem);
      ShowThreeDView(graphicsSystem);
      windowingSystem.ThemeChanged += (s, e) => ApplyTheme(windowingSystem.Theme);
      ApplyTheme(windowingSystem.Theme);
    }

    public VectorView DropDataStream(DataStream dataStream)
    {
      var view = new VectorView(dataStream.Name);
      // The controller is not stored here; it is created for its link between the stream and the
      // new view.
      new Controllers.Data.DataStreamVectorViewController(dataStream, view);
      Workspace.Controls.Add(view);
      return view;
    }

    // The 3D renderer is not rebuilt: this stand-in names what it would show.
    private void ShowThreeDView(IGraphicsSystem graphicsSystem)
    {
      ThreeDView.Text = string.Format("3D view (stand-in): {0}, {1} projection", graphicsSystem.ThreeDViewDisplayedObject, graphicsSystem.ThreeDViewProjection);
    }

    private void ApplyTheme(Theme theme)
    {
      // Dark and Blue each get a fixed background; any other theme falls back to the system
      // control colour.
      var back = theme == Theme.Dark ? Color.FromArgb(45, 45, 48) : theme == Theme.Blue ? Color.FromArgb(214, 227, 242) : SystemColors.Control;
      BackColor = Workspace.BackColor = ThreeDView.BackColor = back;
      // Only Dark changes the text colour; Blue keeps the system text colour.
      ForeColor = ThreeDView.ForeColor = theme == Theme.Dark ? Color.WhiteSmoke : SystemColors.ControlText;
    }
  }
}
