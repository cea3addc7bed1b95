/*
 * Declares the requests that controllers make of the program, the status bar and a polling helper.
 * Hacks is the only class here with code. It adds one polling stream to both the sensor's and the
 * data system's stream lists, then publishes each timer reading as live data through the data
 * system.
 */
using TorteDex.SensorExplorer.Model.SystemModule;

namespace TorteDex.SensorExplorer.Model.ProgramSystem
{
  public interface IProgram
  {
    IEnumerable<IProgramOptionsProvider> ProgramOptions { get; }
    bool DisplaySensorConnectOnProgramStartup { get; set; }
    void AttemptConnectionToNewSensor();
    void DisconnectSensorFromSystem(Sensor sensor);
    void AlertUser(string message, string caption);
    void AttemptExit();
    void DisplayProgramOptions();
    void AttemptNewProject();
    void AttemptOpeningProject();
    void ShowHelpContents();
    void DisplayAboutBox();
    void CreateNewGraph();
    void DisplayInsDevelopmentGraphs(DataStream[] dataStreams);
    void CreateNewDerivedDataStream();
    void PerformActionViewPathOnEarth(IDataSet dataSet);
    void PerformActionPlaybackPathOnEarth(IDataSet dataSet);
    void PerformActionPlaybackPathForSamsung(IDataSet dataSet);
    void PlaceSensorAsObjectInNewMap(Sensor sensor);
    void PlaceSensorAsCameraInNewPanoramicView(Sensor sensor);
    void PerformHardSoftIronCalibration(Sensor sensor);
    void Perform3DHardSoftIronCalibrationNew(Sensor sensor);
    void Perform2DHardSoftIronCalibration(Sensor sensor);
    void WriteLastComputedHsiParameters(Sensor sensor);
  }

  public interface IStatusBarNotify
  {
    bool DisplayProgressBar { get; set; }
    void UpdateStatusBar(string message);
    void SetProgressBarValue(double value);
  }

  public interface IHacks
  {
    void CreatePollingAgent(Sensor sensor, int rateInHz);
  }

  public class Hacks : IHacks
  {
    private readonly IDataSystem _dataSystem;

    public Hacks(IDataSystem dataSystem) => _dataSystem = dataSystem;

    // Polls the device's yaw, pitch and roll into a new stream of the sensor until the device stops answering.
    public void CreatePollingAgent(Sensor sensor, int rateInHz)
    {
      // The cast throws if the sensor's low-level access is not a Vn100, and it does so before any
      // stream or timer exists.
      var device = (Vn100)sensor.LowLevelAccess;
      var stream = new DataStream(string.Format("Polled Yaw Pitch Roll ({0} Hz)", rateInHz), typeof(YawPitchRoll));
      var streams = new[] { stream };
      // The interval is in whole milliseconds: 50 Hz gives 1000 / 50 = 20 ms. Integer division
      // rounds down, so 300 Hz gives 3 ms.
      var timer = new Timer { Interval = 1000 / rateInHz };
      timer.Tick += (s, e) =>
      {
        try
        {
          _dataSystem.PublishSample(streams, new object[] { device.ReadYawPitchRoll() }, DataMode.LiveData);
        }
        catch (VnDeviceException)
        {
          // One failed read ends polling for good: the timer is disposed, but the stream stays in
          // the sensor's and the data system's lists.
          timer.Dispose();
        }
      };
      sensor.DataStreams.Add(stream);
      _dataSystem.DataStreams.Add(stream);
      timer.Start();
    }
  }
}
