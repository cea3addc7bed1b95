using System.Linq;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.Data;
using Xunit;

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
        var first = view.Controls[0].Controls.Cast<System.Windows.Forms.Control>().Select(c => c.Text).ToArray();
        Assert.Equal(new[] { "Yaw", "Pitch", "Roll" }, new[] { first[0], first[2], first[4] });
        Assert.Matches(@"^-?\d+\.\d{3}$", first[1]);
        TestProgram.Pump(200);
        Assert.NotEqual(first[1], view.Controls[0].Controls[1].Text);
      }
    }

    [Fact]
    public void RecordingsBecomeDataSetsOfTheLiveStreams()
    {
      using (var p = new TestProgram())
      {
        var w = p.MainWindow;
        var sensor = p.Connect("COM1");
        TestProgram.Click(w.ToolStripView, "Playback Mode");
        w.DataLoggerView.RecordStop.PerformClick();
        Assert.Equal(DataMode.LiveData, p.DataSystem.DataMode);
        TestProgram.Pump(300);
        w.DataLoggerView.RecordStop.PerformClick();
        TestProgram.Click(w.ToolStripView, "Start Logging");
        TestProgram.Pump(300);
        w.DataLoggerView.Reset.PerformClick();
        TestProgram.Click(w.ToolStripView, "Stop Logging");
        var sets = p.ElementRepo.RetrieveElementList(Common.DataSetTypeId).Cast<IDataSet>().ToArray();
        Assert.Equal(2, w.ProjectView.Nodes[1].Nodes.Count);
        Assert.Equal(sensor.DataStreams, sets[0].DataStreams);
        Assert.InRange(sets[0].Samples.Count(), 3, 10);
        Assert.All(sets[0].Samples, s => Assert.All(s.Values, Assert.NotNull));
        Assert.InRange(sets[1].Samples.Count(), 0, 1);
      }
    }

    [Fact]
    public void DataModeAndPauseDecideWhatReachesTheViews()
    {
      using (var p = new TestProgram())
      {
        var w = p.MainWindow;
        var label = p.MainWindow.DropDataStream(p.Connect("COM1").DataStreams[0]).Controls[0].Controls[1];
        System.Func<bool> updates = () => { var before = label.Text; TestProgram.Pump(150); return before != label.Text; };
        foreach (var step in new[] { "Playback Mode", "Live Data", "Pause Live Data", "Resume Live Data" })
        {
          TestProgram.Click(w.ToolStripView, step);
          Assert.Equal(!step.StartsWith("P"), updates());
        }
        var playing = p.Playback;
        TestProgram.Click(w.ToolStripView, "Start Logging");
        TestProgram.Pump(200);
        TestProgram.Click(w.ToolStripView, "Stop Logging");
        playing.LoadPlaybackData(p.ElementRepo.RetrieveElementList(Common.DataSetTypeId).Cast<IDataSet>().Single());
        TestProgram.Click(w.ToolStripView, "Play");
        TestProgram.Click(w.ToolStripView, "Live Data");
        Assert.Equal(PlaybackState.Paused, playing.State);
      }
    }

    [Fact]
    public void PlaybackFeedsTheRecordedValuesAtTheirPace()
    {
      using (var p = new TestProgram())
      {
        var w = p.MainWindow;
        var sensor = p.Connect("COM1");
        var label = w.DropDataStream(sensor.DataStreams[1]).Controls[0].Controls[1];
        TestProgram.Click(w.ToolStripView, "Start Logging");
        TestProgram.Pump(600);
        TestProgram.Click(w.ToolStripView, "Stop Logging");
        var recorded = p.ElementRepo.RetrieveElementList(Common.DataSetTypeId).Cast<IDataSet>().Single();
        var xs = recorded.Samples.Select(s => ((Maths.LinearAlgebra.Vector3)s.Values[1]).X.ToString("0.000")).ToList();
        ((Devices.Vn100)sensor.LowLevelAccess).Disconnect();
        TestProgram.Click(w.ProjectView.MenuFor(recorded), "Playback");
        Assert.Equal(DataMode.Playback, p.DataSystem.DataMode);
        TestProgram.Pump(250);
        Assert.InRange(xs.IndexOf(label.Text), 2, xs.Count - 3);
        w.PlaybackView.MasterPlayStop.PerformClick();
        var stoppedAt = label.Text;
        TestProgram.Pump(150);
        Assert.Equal(stoppedAt, label.Text);
        TestProgram.Click(w.ToolStripView, "Play");
        TestProgram.Pump(150);
        Assert.NotEqual(stoppedAt, label.Text);
        TestProgram.Click(w.ToolStripView, "Stop");
        Assert.Equal(PlaybackState.Paused, p.Playback.State);
        w.PlaybackView.MasterPlayStop.PerformClick();
        Assert.Equal(PlaybackState.Playing, p.Playback.State);
      }
    }
  }
}
