using System.IO;
using TorteDex.Maths.Kinematics;
using TorteDex.Maths.LinearAlgebra;
using TorteDex.SensorExplorer.Model.Graphing;
using TorteDex.SensorExplorer.Model.Mapping;
using TorteDex.SensorExplorer.Views.Plotting;

namespace TorteDex.SensorExplorer.Tests
{
  public class ToolTests
  {
    [Fact]
    public void GraphsPlotTheirStreamsAndCloseWhenRemoved()
    {
      using (var p = new TestProgram())
      {
        var sensor = p.Connect("COM1");
        p.Tree(Common.GraphTypeId, "Add Graph");
        var graph = (Graph)p.ElementRepo.RetrieveElementList(Common.GraphTypeId).Single();
        var window = (GraphWindow)p.Windows[graph];
        graph.DataStreams.Add(sensor.DataStreams[0]);
        TestProgram.Pump(200);
        Assert.True(window.Plot.GraphPane.CurveList.Count == 3 && window.Plot.GraphPane.CurveList[2].Points.Count > 1);
        p.Tree(graph, "Remove Graph");
        Assert.True(window.IsDisposed && !p.Windows.Any());
      }
    }

    [Fact]
    public void InsDevelopmentGraphsPlotAPlayback()
    {
      using (var p = new TestProgram())
      {
        p.Connect("COM1");
        var recorded = p.Record(300);
        p.DisconnectSensorFromSystem(p.Sensors.Single());
        p.Tree(recorded, "INS Development Graphs");
        p.Tree(recorded, "Playback");
        TestProgram.Pump(300);
        var curves = ((GraphWindow)p.Windows.Values.Single()).Plot.GraphPane.CurveList;
        Assert.True(curves.Count == 12 && curves.All(c => c.Points.Count > 1));
      }
    }

    [Fact]
    public void MapsFollowTheirSensor()
    {
      using (var p = new TestProgram())
      {
        var sensor = p.Connect("COM1");
        foreach (var item in new[] { "Place As Camera In New Map", "Place Sensor As Object In New Map", "Place Sensor As Camera In New Panoramic View" })
          p.Tree(sensor, item);
        p.Tree(Common.MapTypeId, "New Map");
        var maps = p.ElementRepo.RetrieveElementList(Common.MapTypeId).Cast<Map>().ToArray();
        Assert.Equal(4, p.MainWindow.ProjectView.Nodes[3].Nodes.Count);
        Assert.True(maps[0].MainCamera.LinkedSensor == sensor && maps[1].Objects.Single() == sensor && maps[2].IsPanoramic && maps[3].MainCamera == null);
        Assert.Equal("Map\r\nCamera: follows VN-100 on COM1\r\nObjects: ", ((Views.Mapping.MapWindow)p.Windows[maps[0]]).Description.Text);
      }
    }

    [Fact]
    public void HardSoftIronCalibrationCorrectsTheDevice()
    {
      using (var p = new TestProgram())
      {
        var sensor = p.Connect("COM1");
        Func<string, Vector3[]> run = item =>
        {
          p.AnswerMessageBox(DialogResult.OK);
          p.Tree(sensor, item);
          return p.LastHardSoftIronResults[sensor];
        };
        Assert.Equal(0.12, run("Perform 2D HSI")[0].X, 1);
        Assert.True(p.LastHardSoftIronResults[sensor][1].Z == 1 && p.Captions.Single() == "Hard/Soft Iron Calibration");
        Assert.Equal(1.1 / 1.0167, 1 / run("Perform HSI")[1].X, 1);
        p.Tree(sensor, "Write HSI Coefficients");
        var second = run("Perform 3D HSI (New)");
        Assert.All(second[0].Components.Concat(second[1].Components.Select(s => s - 1)), x => Assert.InRange(x, -0.1, 0.1));
      }
    }

    [Fact]
    public void PollingAgentAndDerivedStreamsCanBeWatched()
    {
      using (var p = new TestProgram())
      {
        var sensor = p.Connect("COM1");
        p.Tree(sensor, "New Polling Agent (10 Hz)");
        TestProgram.WhenShown<Form>(f =>
        {
          ((ComboBox)f.Controls[0]).SelectedIndex = 0;
          ((Button)f.Controls[1]).PerformClick();
        });
        p.Tree(Common.SensorTypeId, "New Derived Data Stream");
        var views = p.DataSystem.DataStreams.Skip(4).Select(p.MainWindow.DropDataStream).ToArray();
        Assert.Equal("Polled Yaw Pitch Roll (10 Hz),Magnetic Magnitude", string.Join(",", views.Select(v => v.Text)));
        TestProgram.Pump(300);
        Assert.InRange(double.Parse(TestProgram.Value(views[0], 2).Text), -180, 180);
        Assert.InRange(double.Parse(TestProgram.Value(views[1], 0).Text), 0.3, 0.7);
      }
    }

    [Fact]
    public void EarthPathsAreWrittenAsKml()
    {
      using (var p = new TestProgram())
      {
        var dataSet = DataSetTests.Import(p, DataSetTests.Log);
        foreach (var item in new[] { "View Path On Earth", "Playback Path On Earth", "Playback Path For Samsung" })
        {
          p.Tree(dataSet, item);
          var kml = File.ReadAllText(p.MainWindow.LogView.Items.Cast<ListViewItem>().Last().SubItems[3].Text.Split(new[] { " written to " }, 0)[1]);
          Assert.Contains(item.StartsWith("View") ? "<coordinates>-122.5,45,10 -122.501,45.001,11</coordinates>" : "</when></TimeStamp><Point><coordinates>-122.501,45.001,11</coordinates>", kml);
        }
      }
    }

    [Fact]
    public void FilterSimulatorPanelFiltersARecording()
    {
      using (var p = new TestProgram())
      {
        p.Connect("COM1");
        var input = p.Record(400);
        var view = p.MainWindow.FilterSimulatorView;
        view.DataSets.SelectedItem = input;
        view.Start.PerformClick();
        for (var i = 0; i < 100 && p.Sets.Length < 2; i++) TestProgram.Pump(20);
        TestProgram.Pump(150);
        Assert.Equal(100, view.Progress.Value);
        Assert.Equal(input.SampleCount, p.Sets[1].SampleCount);
      }
    }

    [Fact]
    public void FilterFollowsAKnownMotion()
    {
      var streams = "AMW".Select(n => new DataStream(n.ToString(), typeof(Vector3))).ToArray();
      var turn = new DataSet("Turn", streams);
      for (var i = 0; i < 300; i++)
      {
        var yaw = 0.4 * i * Math.PI / 180;
        turn.AddSample(0.02 * i, new object[] { new Vector3(0, 0, -9.8), new Vector3(0.2 * Math.Cos(yaw), -0.2 * Math.Sin(yaw), 0.4), new Vector3(0, 0, 0.349) });
      }
      var filter = new BasicFilterSimulator();
      filter.StartSimulation(turn, streams[0], streams[1], streams[2]);
      while (filter.CurrentSimulationProgress < 100) System.Threading.Thread.Sleep(10);
      Assert.Equal(119.6, ((YawPitchRoll)filter.CurrentSimulationDataSet.Samples.Last().Values[0]).YawInDegs, 0);
    }
  }
}
