
/*
 * Tests how sensor values reach a view dropped from a data stream, how logging turns them into
 * data sets, and how data mode, pause and playback decide what the views show. The sensor sends
 * new values from a timer. Each test therefore pumps the message loop for a set time and compares
 * the shown text before and after.
 */
namespace TorteDex.SensorExplorer.Tests
{
  public class LiveDataTests : TestProgram
  {
    [Fact]
    public void DroppedStreamShowsItsLatestValue()
    {
      // Stream 0 is the attitude, shown as Yaw, Pitch and Roll labels with three decimals each.
      var view = MainWindow.DropDataStream(Connect("COM1").DataStreams[0]);
      Pump(200);
      var shown = string.Join(" ", view.Controls[0].Controls.Cast<Control>().Select(c => c.Text));
      Assert.Matches(@"^Yaw -?\d+\.\d{3} Pitch -?\d+\.\d{3} Roll -?\d+\.\d{3}$", shown);
      Pump(150);
      // Value(view, 0) is the yaw label, which must have moved on during the second wait.
      Assert.NotEqual(shown.Split(' ')[1], Value(view, 0).Text);
    }

    [Fact]
    public void RecordingsBecomeDataSetsOfTheLiveStreams()
    {
      var w = MainWindow;
      var sensor = Connect("COM1");
      Tool("Playback Mode");
      // The record button pressed in playback mode switches the system back to live data.
      w.DataLoggerView.RecordStop.PerformClick();
      Assert.Equal(DataMode.LiveData, DataSystem.DataMode);
      Pump(300);
      w.DataLoggerView.RecordStop.PerformClick();
      Tool("Start Logging");
      Pump(300);
      w.DataLoggerView.Reset.PerformClick();
      Tool("Stop Logging");
      Assert.Equal(2, w.ProjectView.Nodes[1].Nodes.Count);
      Assert.Equal(sensor.DataStreams, Sets[0].DataStreams);
      // The device sends a sample every 50 ms, so 300 ms gives about six full samples. The range
      // allows for timer slack.
      Assert.InRange(Sets[0].Samples.Count(s => s.Values.All(v => v != null)), 3, 10);
      // Reset just before stopping leaves the second recording with at most one sample.
      Assert.InRange(Sets[1].SampleCount, 0, 1);
    }

    [Fact]
    public void DataModeAndPauseDecideWhatReachesTheViews()
    {
      var label = Value(MainWindow.DropDataStream(Connect("COM1").DataStreams[0]), 0);
      foreach (var step in new[] { "Playback Mode", "Live Data", "Pause Live Data", "Resume Live Data" })
      {
        Tool(step);
        var before = label.Text;
        Pump(150);
        // Steps starting with P (Playback Mode, Pause Live Data) must freeze the label, and the
        // other two must let it change.
        Assert.Equal(!step.StartsWith("P"), before != label.Text);
      }
      Playback.LoadPlaybackData(Record(200));
      Tool("Play");
      Tool("Live Data");
      // Switching to live data while playing pauses playback instead of stopping it.
      Assert.Equal(PlaybackState.Paused, Playback.State);
    }

    [Fact]
    public void PlaybackFeedsTheRecordedValuesAtTheirPace()
    {
      var sensor = Connect("COM1");
      var label = Value(MainWindow.DropDataStream(sensor.DataStreams[1]), 0);
      var recorded = Record(600);
      // These are the magnetic X values of the recording, formatted the way the label shows them.
      var xs = recorded.Samples.Select(s => ((Maths.LinearAlgebra.Vector3)s.Values[1]).X.ToString("0.000")).ToList();
      ((Devices.Vn100)sensor.LowLevelAccess).Disconnect();
      Tree(recorded, "Playback");
      Assert.Equal(DataMode.Playback, DataSystem.DataMode);
      Pump(250);
      // After 250 ms the label must show a recorded value that is neither among the first two nor
      // among the last two.
      Assert.InRange(xs.IndexOf(label.Text), 2, xs.Count - 3);
      // Each of the four clicks (the master play/stop button, toolbar Play, toolbar Stop, then the
      // button again) must change the playback state.
      foreach (var click in new Action[] { MainWindow.PlaybackView.MasterPlayStop.PerformClick, () => Tool("Play"), () => Tool("Stop"), MainWindow.PlaybackView.MasterPlayStop.PerformClick })
      {
        var state = Playback.State;
        click();
        Assert.NotEqual(state, Playback.State);
      }
      var stoppedAt = label.Text;
      Tool("Stop");
      Pump(150);
      // After Stop, the label keeps the last value it showed.
      Assert.Equal(stoppedAt, label.Text);
    }
  }
}
