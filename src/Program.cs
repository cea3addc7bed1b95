using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using SensorExplorer.Controllers.Playback;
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
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.Data;
using TorteDex.SensorExplorer.Model.Data.Export;
using TorteDex.SensorExplorer.Model.DeviceConnect;
using TorteDex.SensorExplorer.Model.Extensions;
using TorteDex.SensorExplorer.Model.Graphics;
using TorteDex.SensorExplorer.Model.Logging;
using TorteDex.SensorExplorer.Model.Mapping;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Model.ProgramSystems;
using TorteDex.SensorExplorer.Model.Projects;
using TorteDex.SensorExplorer.Model.SystemModule;
using TorteDex.SensorExplorer.Model.Systems;
using TorteDex.SensorExplorer.Model.Windowing;
using TorteDex.SensorExplorer.Views.Data.Export;
using TorteDex.SensorExplorer.Views.Device;
using TorteDex.SensorExplorer.Views.Plotting;
using TorteDex.SensorExplorer.Views.ProgramOptions;
using TorteDex.SensorExplorer.Views.ProgramSystem;
using TorteDex.SensorExplorer.Views.Windowing;

namespace TorteDex.SensorExplorer
{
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
    private readonly DeviceConnectTypes _deviceConnectTypes;

    public Program()
    {
      DataSystem = new DataSystem(ElementRepo, LoggingSystem, OpenExportWizard);
      SeServiceProvider.GetInstance().RegisterService<IDataSystem>(DataSystem);
      ElementRepo.AddElement(Common.DevicePackageTypeId, new Vn100SensorPackage(DataSystem));
      _deviceConnectTypes = new DeviceConnectTypes(ElementRepo);
      SensorSystem = new SensorSystem(ElementRepo, DataSystem, LoggingSystem);
      DataLogger = new DataLogger(DataSystem, LoggingSystem);
      Playback = new SimplePlayback(DataSystem);
      WindowingSystem = new WindowingSystem(Settings.Theme);
      GraphingSystem = new GraphingSystem(ElementRepo, Settings.PlottingEngine);
      MapSystem = new MapSystem(ElementRepo);
      ProjectSystem = new ProjectSystem(ElementRepo, DataSystem, LoggingSystem, () => AskForFile(new SaveFileDialog { Filter = ProjectSystem.FileFilter }));
      Hacks = new Hacks(DataSystem);
      var dataImportSystem = new DataImportSystem(DataSystem, LoggingSystem, () => AskForFile(new OpenFileDialog { Filter = "Data logs (*.txt)|*.txt|All files|*.*" }));

      MainWindow = new MainWindow(ElementRepo, GraphicsSystem, WindowingSystem);
      var w = MainWindow;
      new LogController(w.LogView, LoggingSystem);
      new MenuController(w.MenuView, ProjectSystem, ProjectSystem, this, SensorSystem, DataLogger, GraphicsSystem, ElementRepo);
      new ToolStripController(w.ToolStripView, SensorSystem, Playback, DataSystem, DataLogger, Hacks, ElementRepo, w.StatusBar);
      new ProjectController(w.ProjectView, this, GraphingSystem, Playback, DataSystem, SensorSystem, Hacks, MapSystem, dataImportSystem, ElementRepo);
      new SensorListController(w.SensorList, SensorSystem, this, ElementRepo);
      new DataStreamListController(w.DataStreamList, DataSystem, System.Drawing.SystemIcons.Information.ToBitmap());
      new DataLoggerController(w.DataLoggerView, DataLogger, this, DataSystem);
      new PlaybackController(w.PlaybackView, Playback);
      new Vn100FilterSimulatorController(w.FilterSimulatorView, new BasicFilterSimulator(), DataSystem, this);
      TerminalController = new TerminalController(w.TerminalView, ElementRepo);
      DataLogger.PropertyChanged += (s, e) => w.DataLoggerView.ShowRecording(DataLogger.IsRecording);
      ElementRepo.RegisterElementListChangedListener(Common.SensorTypeId, (s, e) =>
      {
        if (e.NewItems != null) foreach (Sensor sensor in e.NewItems) TerminalController.AutomaticallyConnectToSensor(sensor);
      });
      if (DisplaySensorConnectOnProgramStartup) w.Shown += (s, e) => AttemptConnectionToNewSensor();
    }

    [STAThread]
    public static void Main()
    {
      Application.EnableVisualStyles();
      Application.Run(new Program().MainWindow);
    }

    public IEnumerable<IProgramOptionsProvider> ProgramOptions
    {
      get
      {
        return new IProgramOptionsProvider[]
        {
          new ProgramOptionsProvider("General", () =>
          {
            var view = new GeneralProgramOptionsView();
            return Tuple.Create((Control)view, (Action)new GeneralProgramOptionsController(view, this).SyncOptionsToProgramSystem);
          }),
          new ProgramOptionsProvider("Plotting", () =>
          {
            var view = new PlottingOptionsView();
            var controller = new PlottingOptionsController(view, GraphingSystem);
            return Tuple.Create((Control)view, (Action)(() =>
            {
              controller.SyncToPlottingSystem();
              Settings.PlottingEngine = GraphingSystem.PlottingEngine;
              Settings.Save();
            }));
          }),
          new ProgramOptionsProvider("Windowing", () =>
          {
            var view = new WindowingOptionsView();
            var controller = new WindowingOptionsController(view, WindowingSystem);
            return Tuple.Create((Control)view, (Action)(() =>
            {
              controller.SyncOptionsToWindowingSystem();
              Settings.Theme = WindowingSystem.Theme;
              Settings.Save();
            }));
          })
        };
      }
    }

    public bool DisplaySensorConnectOnProgramStartup
    {
      get { return Settings.DisplaySensorConnectOnStartup; }
      set
      {
        Settings.DisplaySensorConnectOnStartup = value;
        Settings.Save();
      }
    }

    // Shows a file dialog and gives the chosen path, or null when it is cancelled.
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

    public void AlertUser(string message, string caption)
    {
      KryptonMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public void AttemptExit()
    {
      MainWindow.Close();
    }

    public void DisplayProgramOptions()
    {
      using (var view = new ProgramOptionsView())
      {
        var controller = new ProgramOptionsController(view, this);
        if (view.ShowDialog(MainWindow) == DialogResult.OK) controller.SyncOptionsToSystemModules();
      }
    }

    public void AttemptNewProject()
    {
      ProjectSystem.NewProject();
    }

    public void AttemptOpeningProject()
    {
      var path = AskForFile(new OpenFileDialog { Filter = ProjectSystem.FileFilter });
      if (path != null) ProjectSystem.OpenProject(path);
    }

    public void ShowHelpContents()
    {
      Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "README.md"));
    }

    public void DisplayAboutBox()
    {
      AlertUser("TorteDex Sensor Explorer\r\nVersion " + typeof(Program).Assembly.GetName().Version, "About Sensor Explorer");
    }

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

    public void CreateNewGraph() { throw new NotImplementedException(); }
    public void DisplayInsDevelopmentGraphs(DataStream[] dataStreams) { throw new NotImplementedException(); }
    public void CreateNewDerivedDataStream() { throw new NotImplementedException(); }
    public void PerformActionViewPathOnEarth(IDataSet dataSet) { throw new NotImplementedException(); }
    public void PerformActionPlaybackPathOnEarth(IDataSet dataSet) { throw new NotImplementedException(); }
    public void PerformActionPlaybackPathForSamsung(IDataSet dataSet) { throw new NotImplementedException(); }
    public void PlaceSensorAsObjectInNewMap(Sensor sensor) { throw new NotImplementedException(); }
    public void PlaceSensorAsCameraInNewPanoramicView(Sensor sensor) { throw new NotImplementedException(); }
    public void PerformHardSoftIronCalibration(Sensor sensor) { throw new NotImplementedException(); }
    public void Perform3DHardSoftIronCalibrationNew(Sensor sensor) { throw new NotImplementedException(); }
    public void Perform2DHardSoftIronCalibration(Sensor sensor) { throw new NotImplementedException(); }
    public void WriteLastComputedHsiParameters(Sensor sensor) { throw new NotImplementedException(); }
  }
}
