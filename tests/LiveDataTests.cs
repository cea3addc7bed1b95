
namespace TorteDex.SensorExplorer.Tests
{
  public class LiveDataTests
  {
    [Fact]
    public void DroppedStreamShowsItsLatestValue()
    {
      using (var p = new TestProgram())
      {
        var view = p.MainWindow.DropDataStream(p.Connect("COM1").DataStreams[0]);
        TestProgram.Pump(200);
        var shown = string.Join(" ", view.Controls[0].Controls.Cast<System.Windows.Forms.Control>().Select(c => c.Text));
        Assert.Matches(@"^Yaw -?\d+\.\d{3} Pitch -?\d+\.\d{3} Roll -?\d+\.\d{3}$", shown);
        TestProgram.Pump(150);
        Assert.NotEqual(shown.Split(' ')[1], TestProgram.Value(view, 0).Text);
      }
    }

    [Fact]
    public void RecordingsBecomeDataSetsOfTheLiveStreams()
    {
      using (var p = new TestProgram())
      {
        var w = p.MainWindow;
        var sensor = p.Connect("COM1");
        p.Tool("Playback Mode");
        w.DataLoggerView.RecordStop.PerformClick();
        Assert.Equal(DataMode.LiveData, p.DataSystem.DataMode);
        TestProgram.Pump(300);
        w.DataLoggerView.RecordStop.PerformClick();
        p.Tool("Start Logging");
        TestProgram.Pump(300);
        w.DataLoggerView.Reset.PerformClick();
        p.Tool("Stop Logging");
        Assert.Equal(2, w.ProjectView.Nodes[1].Nodes.Count);
        Assert.Equal(sensor.DataStreams, p.Sets[0].DataStreams);
        Assert.InRange(p.Sets[0].Samples.Count(s => s.Values.All(v => v != null)), 3, 10);
        Assert.InRange(p.Sets[1].SampleCount, 0, 1);
      }
    }

    [Fact]
    public void DataModeAndPauseDecideWhatReachesTheViews()
    {
      using (var p = new TestProgram())
      {
        var label = TestProgram.Value(p.MainWindow.DropDataStream(p.Connect("COM1").DataStreams[0]), 0);
        foreach (var step in new[] { "Playback Mode", "Live Data", "Pause Live Data", "Resume Live Data" })
        {
          p.Tool(step);
          var before = label.Text;
          TestProgram.Pump(150);
          Assert.Equal(!step.StartsWith("P"), before != label.Text);
        }
        p.Playback.LoadPlaybackData(p.Record(200));
        p.Tool("Play");
        p.Tool("Live Data");
        Assert.Equal(PlaybackState.Paused, p.Playback.State);
      }
    }

    [Fact]
    public void PlaybackFeedsTheRecordedValuesAtTheirPace()
    {
      using (var p = new TestProgram())
      {
        var sensor = p.Connect("COM1");
        var label = TestProgram.Value(p.MainWindow.DropDataStream(sensor.DataStreams[1]), 0);
        var recorded = p.Record(600);
        var xs = recorded.Samples.Select(s => ((Maths.LinearAlgebra.Vector3)s.Values[1]).X.ToString("0.000")).ToList();
        ((Devices.Vn100)sensor.LowLevelAccess).Disconnect();
        p.Tree(recorded, "Playback");
        Assert.Equal(DataMode.Playback, p.DataSystem.DataMode);
        TestProgram.Pump(250);
        Assert.InRange(xs.IndexOf(label.Text), 2, xs.Count - 3);
        foreach (var click in new System.Action[] { p.MainWindow.PlaybackView.MasterPlayStop.PerformClick, () => p.Tool("Play"), () => p.Tool("Stop"), p.MainWindow.PlaybackView.MasterPlayStop.PerformClick })
        {
          var state = p.Playback.State;
          click();
          Assert.NotEqual(state, p.Playback.State);
        }
        var stoppedAt = label.Text;
        p.Tool("Stop");
        TestProgram.Pump(150);
        Assert.Equal(stoppedAt, label.Text);
      }
    }
  }
}
