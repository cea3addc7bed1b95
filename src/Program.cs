/*
 * Startup wiring: the settings, repository and systems are built in dependency order, then the
 * main window and one controller per view. Repository listeners open a window for each new graph
 * or map, close it when the element goes, and hand each new sensor to the terminal. The IProgram
 * members cover work that needs dialogs or several systems: projects, options, data export, KML
 * paths and hard/soft iron calibration. User settings seed the theme and plotting engine, and they
 * reach disk only when the options dialog is confirmed.
 */
using System.Configuration;
using System.Diagnostics;
using System.Security;
using System.Threading;
using ComponentFactory.Krypton.Toolkit;
using SensorExplorer.Controllers.Playback;
using TorteDex.Maths.Navigation;
using TorteDex.SensorExplorer.Controllers;
using TorteDex.SensorExplorer.Controllers.Data;
using TorteDex.SensorExplorer.Controllers.DataLogger;
using TorteDex.SensorExplorer.Controllers.DeviceConnect;
using TorteDex.SensorExplorer.Controllers.Logging;
using TorteDex.SensorExplorer.Controllers.Menu;
using TorteDex.SensorExplorer.Controllers.Project;
using TorteDex.SensorExplorer.Controllers.ProgramSystem;
using TorteDex.SensorExplorer.Controllers.SensorList;
using TorteDex.SensorExplorer.Controllers.Terminal;
using TorteDex.SensorExplorer.Controllers.ToolStrips;
using TorteDex.SensorExplorer.Controllers.Windowing;
using TorteDex.SensorExplorer.Model.Graphics;
using TorteDex.SensorExplorer.Model.Mapping;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Model.ProgramSystems;
using TorteDex.SensorExplorer.Model.Projects;
using TorteDex.SensorExplorer.Model.SystemModule;
using TorteDex.SensorExplorer.Model.Systems;
using TorteDex.SensorExplorer.Model.Windowing;
using TorteDex.SensorExplorer.Views.Data.Export;
using TorteDex.SensorExplorer.Views.Device;
using TorteDex.SensorExplorer.Views.Mapping;
using TorteDex.SensorExplorer.Views.Plotting;
using TorteDex.SensorExplorer.Views.ProgramOptions;
using TorteDex.SensorExplorer.Views.ProgramSystem;
using TorteDex.SensorExplorer.Views.Windowing;

namespace TorteDex.SensorExplorer
{
  /// <summary>
  /// User-scoped settings stored through ApplicationSettingsBase. Each indexer key must match its
  /// property name. The defaults are parsed from text, so ZedGraph and Light must stay enum member
  /// names.
  /// </summary>
  public class Settings : ApplicationSettingsBase
  {
    [UserScopedSetting, DefaultSettingValue("False")]
    public bool DisplaySensorConnectOnStartup
    {
      get { return (bool)this["DisplaySensorConnectOnStartup"]; }
      set { this["DisplaySensorConnectOnStartup"] = value; }
    }

    [UserScopedSetting, DefaultSettingValue("ZedGraph")]
    public PlottingEngine PlottingEngine
    {
      get { return (PlottingEngine)this["PlottingEngine"]; }
      set { this["PlottingEngine"] = value; }
    }

    [UserScopedSetting, DefaultSettingValue("Light")]
    public Theme Theme
    {
      get { return (Theme)this["Theme"]; }
      set { this["Theme"] = value; }
    }
  }

  // Creates the systems, the main window and the controllers, and carries out what the controllers ask of the program.
  public class Program : IProgram
  {
    public readonly Settings Settings = new Settings();
    public readonly IElementRepository ElementRepo = new ElementRepository();
    public readonly ILoggingSystem LoggingSystem = new LoggingSystem();
    public readonly DataSystem DataSystem;
    public readonly SensorSystem SensorSystem;
    public readonly DataLogger DataLogger;
    public readonly SimplePlayback Playback;
    public readonly GraphicsSystem GraphicsSystem = new GraphicsSystem();
    public readonly WindowingSystem WindowingSystem;
    public readonly GraphingSystem GraphingSystem;
    public readonly MapSystem MapSystem;
    public readonly ProjectSystem ProjectSystem;
    public readonly Hacks Hacks;
    public readonly MainWindow MainWindow;
    public readonly TerminalController TerminalController;
    /// <summary>
    /// Holds the open window for each Graph or Map element, so that removing the element from the
    /// repository can close its window.
    /// </summary>
    public readonly Dictionary<object, Form> Windows = new Dictionary<object, Form>();
    /// <summary>
    /// For each sensor, the latest calibration result as [offset, scale]. It is kept in memory only
    /// and overwritten by each new calibration.
    /// </summary>
    public readonly Dictionary<Sensor, Vector3[]> LastHardSoftIronResults = new Dictionary<Sensor, Vector3[]>();
    public const int HsiSampleCount = 160;
    private readonly DeviceConnectTypes _deviceConnectTypes;

    public Program()
    {
      // Built first because most later systems take it; OpenExportWizard becomes its callback for
      // exporting a data set.
      DataSystem = new DataSystem(ElementRepo, LoggingSystem, OpenExportWizard);
      SeServiceProvider.GetInstance().RegisterService<IDataSystem>(DataSystem);
      // The package goes into the repository before DeviceConnectTypes receives the repository,
      // and DisconnectSensor later looks packages up there.
      ElementRepo.AddElement(Common.DevicePackageTypeId, new Vn100SensorPackage(DataSystem));
      _deviceConnectTypes = new DeviceConnectTypes(ElementRepo);
      SensorSystem = new SensorSystem(ElementRepo, DataSystem, LoggingSystem);
      DataLogger = new DataLogger(DataSystem, LoggingSystem);
      Playback = new SimplePlayback(DataSystem);
      WindowingSystem = new WindowingSystem(Settings.Theme);
      GraphingSystem = new GraphingSystem(ElementRepo, Settings.PlottingEngine);
      MapSystem = new MapSystem(ElementRepo);
      ProjectSystem = new ProjectSystem(ElementRepo, DataSystem, () => AskForFile(new SaveFileDialog { Filter = ProjectSystem.FileFilter }));
      Hacks = new Hacks(DataSystem);
      var dataImportSystem = new DataImportSystem(DataSystem, LoggingSystem, () => AskForFile(new OpenFileDialog { Filter = "Data logs (*.txt)|*.txt|All files|*.*" }));

      // The main window must exist before the controllers, which take its views.
      MainWindow = new MainWindow(ElementRepo, GraphicsSystem, WindowingSystem);
      var w = MainWindow;
      new LogController(w.LogView, LoggingSystem);
      new MenuController(w.MenuView, ProjectSystem, ProjectSystem, this, SensorSystem, DataLogger, GraphicsSystem, ElementRepo);
      new ToolStripController(w.ToolStripView, SensorSystem, Playback, DataSystem, DataLogger, Hacks, ElementRepo, w.StatusBar);
      new ProjectController(w.ProjectView, this, GraphingSystem, Playback, DataSystem, SensorSystem, Hacks, MapSystem, dataImportSystem, ElementRepo);
      new SensorListController(w.SensorList, SensorSystem, this, ElementRepo);
      new DataStreamListController(w.DataStreamList, DataSystem, SystemIcons.Information.ToBitmap());
      new DataLoggerController(w.DataLoggerView, DataLogger, this, DataSystem);
      new PlaybackController(w.PlaybackView, Playback);
      new Vn100FilterSimulatorController(w.FilterSimulatorView, new BasicFilterSimulator(), DataSystem, this);
      // Kept in a field because the sensor listener below uses it.
      TerminalController = new TerminalController(w.TerminalView, ElementRepo);
      DataLogger.PropertyChanged += (s, e) => w.DataLoggerView.ShowRecording(DataLogger.IsRecording);
      ElementRepo.RegisterElementListChangedListener(Common.SensorTypeId, (s, e) =>
      {
        // NewItems is null for removals; each added sensor is handed to the terminal.
        if (e.NewItems != null) foreach (Sensor sensor in e.NewItems) TerminalController.AutomaticallyConnectToSensor(sensor);
      });
      foreach (var id in new[] { Common.GraphTypeId, Common.MapTypeId })
        ElementRepo.RegisterElementListChangedListener(id, (s, e) =>
        {
          // Every new graph or map gets a window owned by the main window and recorded in Windows.
          foreach (var added in e.NewItems ?? new object[0])
            (Windows[added] = added is Graph ? new GraphWindow((Graph)added, DataSystem) : (Form)new MapWindow((Map)added)).Show(MainWindow);
          foreach (var removed in e.OldItems ?? new object[0])
          {
            // A window the user already closed is disposed and is not closed again; the entry is
            // removed either way.
            if (!Windows[removed].IsDisposed) Windows[removed].Close();
            Windows.Remove(removed);
          }
        });
      // Read once here, so changing the setting takes effect at the next start.
      if (DisplaySensorConnectOnProgramStartup) w.Shown += (s, e) => AttemptConnectionToNewSensor();
    }

    /// <summary>
    /// Windows Forms needs a single-threaded apartment on its UI thread.
    /// </summary>
    [STAThread]
    public static void Main()
    {
      Application.EnableVisualStyles();
      // Run returns when the main window closes.
      Application.Run(new Program().MainWindow);
    }

    /// <summary>
    /// Each access builds new views; a page's controller is created only when that page is
    /// requested.
    /// </summary>
    public IEnumerable<IProgramOptionsProvider> ProgramOptions => new[]
    {
      OptionsPage("General", new GeneralProgramOptionsView(), v => new GeneralProgramOptionsController(v, this).SyncOptionsToProgramSystem),
      OptionsPage("Plotting", new PlottingOptionsView(), v => new PlottingOptionsController(v, GraphingSystem).SyncToPlottingSystem),
      OptionsPage("Windowing", new WindowingOptionsView(), v => new WindowingOptionsController(v, WindowingSystem).SyncOptionsToWindowingSystem)
    };

    /// <summary>
    /// The controller factory runs inside the page factory. Each GetProgramOptions call therefore
    /// creates a controller for the same view and returns its sync method as the action, for
    /// example SyncToPlottingSystem for the Plotting page.
    /// </summary>
    private static IProgramOptionsProvider OptionsPage<T>(string name, T view, Func<T, Action> controller) where T : Control =>
      new ProgramOptionsProvider(name, () => Tuple.Create((Control)view, controller(view)));

    /// <summary>
    /// Setting this changes only the in-memory settings; it is written to disk only by
    /// Settings.Save in DisplayProgramOptions.
    /// </summary>
    public bool DisplaySensorConnectOnProgramStartup
    {
      get { return Settings.DisplaySensorConnectOnStartup; }
      set { Settings.DisplaySensorConnectOnStartup = value; }
    }

    /// <summary>
    /// Disposes the dialog and returns the chosen file name, or null for any result other than OK.
    /// </summary>
    protected virtual string AskForFile(FileDialog dialog)
    {
      using (dialog)
        return dialog.ShowDialog(MainWindow) == DialogResult.OK ? dialog.FileName : null;
    }

    public void AttemptConnectionToNewSensor()
    {
      using (var view = new DeviceConnectView())
      {
        new DeviceConnectController(view, _deviceConnectTypes, ElementRepo, SensorSystem, s => s.Name);
        view.ShowDialog(MainWindow);
      }
    }

    public void DisconnectSensorFromSystem(Sensor sensor)
    {
      if (sensor != null) SensorSystem.DisconnectSensor(sensor);
    }

    public void AlertUser(string message, string caption) => KryptonMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);

    public void AttemptExit() => MainWindow.Close();

    public void DisplayProgramOptions()
    {
      using (var view = new ProgramOptionsView())
      {
        var controller = new ProgramOptionsController(view, this);
        // Cancel leaves every system and the saved settings as they were.
        if (view.ShowDialog(MainWindow) != DialogResult.OK) return;
        controller.SyncOptionsToSystemModules();
        // The engine and theme are copied back from the systems after the sync, so the saved
        // settings match what the pages set.
        Settings.PlottingEngine = GraphingSystem.PlottingEngine;
        Settings.Theme = WindowingSystem.Theme;
        Settings.Save();
      }
    }

    public void AttemptNewProject() => ProjectSystem.NewProject();

    public void AttemptOpeningProject()
    {
      var path = AskForFile(new OpenFileDialog { Filter = ProjectSystem.FileFilter });
      if (path != null) ProjectSystem.OpenProject(path);
    }

    /// <summary>
    /// The README is looked for next to the program's files.
    /// </summary>
    public void ShowHelpContents() => Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "README.md"));

    // Mono's shell execute does not reach the desktop's opener, so elsewhere than Windows it is run directly.
    internal static void Open(string path)
    {
      if (Environment.OSVersion.Platform == PlatformID.Win32NT) Process.Start(path);
      else Process.Start(new ProcessStartInfo("xdg-open", "\"" + path + "\"") { UseShellExecute = false });
    }

    public void DisplayAboutBox() => AlertUser("TorteDex Sensor Explorer\r\nVersion " + typeof(Program).Assembly.GetName().Version, "About Sensor Explorer");

    /// <summary>
    /// Offers a single option, tab-delimited text, which the controller maps to its exporter. The
    /// dialog is modal and disposed on return.
    /// </summary>
    private void OpenExportWizard(IDataSet dataSet)
    {
      using (var view = new DataExportWizardView(dataSet.Name))
      {
        var option = new DataExportViewOption("Tab-delimited text", new FileNameOptionsView(), new TabularDataExportPreview());
        new DataExportWizardController(view, new[] { option }, new Dictionary<DataExportViewOption, IDataExporter> { { option, new TabDelimitedDataExporter() } },
          dataSet, this, SensorSystem, MainWindow.StatusBar, MainWindow);
        view.ShowDialog(MainWindow);
      }
    }

    public void CreateNewGraph() => GraphingSystem.CreateGraph();
    public void DisplayInsDevelopmentGraphs(DataStream[] dataStreams) => GraphingSystem.CreateGraph(dataStreams);
    /// <summary>
    /// The map, and through the repository listener its window, exists before the sensor is added
    /// as an object.
    /// </summary>
    public void PlaceSensorAsObjectInNewMap(Sensor sensor) => MapSystem.CreateNewMap().Objects.Add(sensor);
    /// <summary>
    /// The camera is set after the view is registered and its window opened, so MainCameraChanged
    /// fires at that point.
    /// </summary>
    public void PlaceSensorAsCameraInNewPanoramicView(Sensor sensor) => MapSystem.CreateNewMap(true).MainCamera = MapSystem.CreateCameraLinkedToSensor(sensor);

    public void CreateNewDerivedDataStream()
    {
      using (var form = new Form { Text = "New Derived Data Stream", ClientSize = new Size(300, 40) })
      {
        var choice = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", Width = 200 };
        // Only Vector3 streams are offered, since the derived value is their magnitude.
        choice.Items.AddRange(DataSystem.DataStreams.Where(d => d.Type == typeof(Vector3)).ToArray());
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 210 };
        form.Controls.AddRange(new Control[] { choice, ok });
        // Closing the form, or pressing OK with nothing chosen, adds nothing.
        if (form.ShowDialog(MainWindow) != DialogResult.OK || choice.SelectedItem == null) return;
        var source = (DataStream)choice.SelectedItem;
        var derived = new DataStream(source.Name + " Magnitude", typeof(double));
        // The listener stays registered after the form is disposed. Each source sample that has a
        // value publishes its magnitude in the data system's current mode, so both live and
        // playback data feed the new stream.
        DataSystem.AddDataStreamListener((id, values) =>
        {
          if (values[0] != null) DataSystem.PublishSample(new[] { derived }, new object[] { ((Vector)values[0]).Magnitude }, DataSystem.DataMode);
        }, null, new[] { source });
        DataSystem.DataStreams.Add(derived);
      }
    }

    public void PerformActionViewPathOnEarth(IDataSet dataSet) => ShowPathOnEarth(dataSet, false);
    public void PerformActionPlaybackPathOnEarth(IDataSet dataSet) => ShowPathOnEarth(dataSet, true);
    public void PerformActionPlaybackPathForSamsung(IDataSet dataSet) => ShowPathOnEarth(dataSet, true);

    // Writes the data set's Location samples as a KML path, or as a point per sample with its time, and opens it.
    private void ShowPathOnEarth(IDataSet dataSet, bool timeStamped)
    {
      // Only the first Location stream is used.
      var index = Array.FindIndex(dataSet.DataStreams, d => d.Type == typeof(Location));
      if (index < 0)
      {
        AlertUser("The data set '" + dataSet.Name + "' has no Location stream.", "No Path");
        return;
      }
      // Times start at today's UTC midnight, so a sample at 90.5 s becomes 00:01:30.500Z.
      var start = DateTime.UtcNow.Date;
      // Lla holds latitude, longitude and altitude, but KML wants longitude,latitude,altitude,
      // hence the {1},{0},{2} order. The components are cast to an object array so that
      // string.Format takes them as separate arguments. The invariant culture keeps '.' as the
      // decimal separator.
      var points = dataSet.Samples.Where(p => p.Values[index] != null).Select(p => Tuple.Create(start.AddSeconds(p.TimeInSeconds),
        string.Format(CultureInfo.InvariantCulture, "{1},{0},{2}", ((Location)p.Values[index]).Lla.Components.Cast<object>().ToArray()))).ToList();
      // With timestamps each point is its own placemark; otherwise all points form one
      // space-separated LineString.
      var body = timeStamped
        ? string.Concat(points.Select(p => "<Placemark><TimeStamp><when>" + p.Item1.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "</when></TimeStamp><Point><coordinates>" + p.Item2 + "</coordinates></Point></Placemark>"))
        : "<Placemark><LineString><coordinates>" + string.Join(" ", points.Select(p => p.Item2)) + "</coordinates></LineString></Placemark>";
      // The file is named after the data set in the temp folder and is replaced on each call.
      var path = Path.Combine(Path.GetTempPath(), dataSet.Name + ".kml");
      // Escape keeps characters such as & and < in the name from breaking the XML.
      File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><name>" + SecurityElement.Escape(dataSet.Name) + "</name>" + body + "</Document></kml>");
      LoggingSystem.AppendLog(LogLevel.Info, "Earth", "Path of '" + dataSet.Name + "' written to " + path);
      Open(path);
    }

    public void PerformHardSoftIronCalibration(Sensor sensor) => CalibrateHardSoftIron(sensor, 3);
    public void Perform3DHardSoftIronCalibrationNew(Sensor sensor) => CalibrateHardSoftIron(sensor, 3);
    /// <summary>
    /// The 2D variant fits only X and Y.
    /// </summary>
    public void Perform2DHardSoftIronCalibration(Sensor sensor) => CalibrateHardSoftIron(sensor, 2);

    // Collects the sensor's magnetic samples; offset = (max + min) / 2 and scale = mean radius / radius, per axis.
    private void CalibrateHardSoftIron(Sensor sensor, int axes)
    {
      var device = (Vn100)sensor.LowLevelAccess;
      var samples = new List<double[]>();
      EventHandler<Vn100DataEventArgs> collect = (s, e) => samples.Add(e.MagneticField.Components);
      device.AsyncDataReceived += collect;
      // Samples arrive through the device's event. The loop keeps the UI responsive, checks every
      // 10 ms, and stops early if the device disconnects.
      while (samples.Count < HsiSampleCount && device.IsConnected)
      {
        MainWindow.StatusBar.UpdateStatusBar(string.Format("Collecting magnetic samples of {0}: {1} of {2}", sensor.Name, samples.Count, HsiSampleCount));
        Application.DoEvents();
        Thread.Sleep(10);
      }
      device.AsyncDataReceived -= collect;
      // Too few samples, as after a disconnect, leave earlier results untouched and show nothing.
      if (samples.Count < HsiSampleCount) return;
      var offset = new double[3];
      var radius = new double[] { 1, 1, 1 };
      // Axes beyond the count keep offset 0 and radius 1, for example Z in 2D.
      for (var i = 0; i < axes; i++)
      {
        double max = samples.Max(m => m[i]), min = samples.Min(m => m[i]);
        offset[i] = (max + min) / 2;
        radius[i] = (max - min) / 2;
      }
      // Example: X running from -0.2 to 0.6 gives offset 0.2 and radius 0.4. With a Y radius of
      // 0.5 the mean radius is 0.45, so the scales are 1.125 and 0.9. Unfitted axes get scale 1.
      var scale = radius.Select((r, i) => i < axes ? radius.Take(axes).Average() / r : 1).ToArray();
      LastHardSoftIronResults[sensor] = new[] { new Vector3(offset[0], offset[1], offset[2]), new Vector3(scale[0], scale[1], scale[2]) };
      MainWindow.StatusBar.UpdateStatusBar("Hard/soft iron calibration of " + sensor.Name + " done");
      // Lists only the fitted axes to three decimals, for example X 0.200, Y 0.100.
      Func<double[], string> axesText = v => string.Join(", ", v.Take(axes).Select((x, i) => "XYZ"[i] + " " + x.ToString("0.000", CultureInfo.InvariantCulture)));
      AlertUser("Offsets: " + axesText(offset) + "\r\nScales: " + axesText(scale), "Hard/Soft Iron Calibration");
    }

    public void WriteLastComputedHsiParameters(Sensor sensor)
    {
      Vector3[] result;
      // Nothing is written until a calibration has finished for this sensor while the program is
      // running.
      if (!LastHardSoftIronResults.TryGetValue(sensor, out result))
      {
        AlertUser("No hard/soft iron calibration has been computed for " + sensor.Name + ".", "Write HSI Coefficients");
        return;
      }
      ((Vn100)sensor.LowLevelAccess).WriteHardSoftIronCompensation(result[0], result[1]);
      MainWindow.StatusBar.UpdateStatusBar("HSI coefficients written to " + sensor.Name);
    }
  }
}
