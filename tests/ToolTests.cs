/*
 * Drives the explorer's tools end to end through the TestProgram helpers. Each test connects a
 * sensor on COM1 or imports or builds a data set, then invokes project tree items by caption. It
 * pumps the UI so streams and background work can deliver data, then asserts on the windows,
 * repository elements, log entries or results produced.
 */
using TorteDex.Maths.Kinematics;
using TorteDex.Maths.LinearAlgebra;
using TorteDex.SensorExplorer.Model.Graphing;
using TorteDex.SensorExplorer.Model.Mapping;
using TorteDex.SensorExplorer.Views.Plotting;

namespace TorteDex.SensorExplorer.Tests
{
  public class ToolTests : TestProgram
  {
    [Fact]
    public void GraphsPlotTheirStreamsAndCloseWhenRemoved()
    {
      var sensor = Connect("COM1");
      Tree(Common.GraphTypeId, "Add Graph");
      var graph = (Graph)ElementRepo.RetrieveElementList(Common.GraphTypeId).Single();
      var window = (GraphWindow)Windows[graph];
      graph.DataStreams.Add(sensor.DataStreams[0]);
      Pump(200);
      // Passes only if a third curve exists and it holds more than one point after pumping, so
      // data was actually plotted.
      Assert.True(window.Plot.GraphPane.CurveList.Count == 3 && window.Plot.GraphPane.CurveList[2].Points.Count > 1);
      Tree(graph, "Remove Graph");
      Assert.True(window.IsDisposed && !Windows.Any());
    }

    [Fact]
    public void InsDevelopmentGraphsPlotAPlayback()
    {
      Connect("COM1");
      var recorded = Record(300);
      // Disconnecting first means any plotted points can only come from the recorded set's
      // playback.
      DisconnectSensorFromSystem(Sensors.Single());
      Tree(recorded, "INS Development Graphs");
      Tree(recorded, "Playback");
      Pump(300);
      var curves = ((GraphWindow)Windows.Values.Single()).Plot.GraphPane.CurveList;
      Assert.True(curves.Count == 12 && curves.All(c => c.Points.Count > 1));
    }

    [Fact]
    public void MapsFollowTheirSensor()
    {
      var sensor = Connect("COM1");
      foreach (var item in new[] { "Place As Camera In New Map", "Place Sensor As Object In New Map", "Place Sensor As Camera In New Panoramic View" })
        Tree(sensor, item);
      Tree(Common.MapTypeId, "New Map");
      var maps = ElementRepo.RetrieveElementList(Common.MapTypeId).Cast<Map>().ToArray();
      // Four map nodes are expected: three from the sensor's placement items plus the plain New
      // Map.
      Assert.Equal(4, MainWindow.ProjectView.Nodes[3].Nodes.Count);
      // Maps come back in creation order, so the plain New Map is last and has no camera.
      Assert.True(maps[0].MainCamera.LinkedSensor == sensor && maps[1].Objects.Single() == sensor && maps[2].IsPanoramic && maps[3].MainCamera == null);
      Assert.Equal("Map\r\nCamera: follows VN-100 on COM1\r\nObjects: ", ((Views.Mapping.MapWindow)Windows[maps[0]]).Description.Text);
    }

    [Fact]
    public void HardSoftIronCalibrationCorrectsTheDevice()
    {
      var sensor = Connect("COM1");
      // Each run answers the confirmation box before invoking the item, then reads the stored
      // result vectors for this sensor.
      Func<string, Vector3[]> run = item =>
      {
        AnswerMessageBox(DialogResult.OK);
        Tree(sensor, item);
        return LastHardSoftIronResults[sensor];
      };
      Assert.Equal(0.12, run("Perform 2D HSI")[0].X, 1);
      Assert.True(LastHardSoftIronResults[sensor][1].Z == 1 && Captions.Single() == "Hard/Soft Iron Calibration");
      // Compares the reciprocal of the second vector's X with 1.1 / 1.0167, to one decimal place.
      Assert.Equal(1.1 / 1.0167, 1 / run("Perform HSI")[1].X, 1);
      Tree(sensor, "Write HSI Coefficients");
      var second = run("Perform 3D HSI (New)");
      // After the coefficients are written, a fresh calibration should find every component of the
      // first vector within 0.1 of zero and of the second within 0.1 of one.
      Assert.All(second[0].Components.Concat(second[1].Components.Select(s => s - 1)), x => Assert.InRange(x, -0.1, 0.1));
    }

    [Fact]
    public void PollingAgentAndDerivedStreamsCanBeWatched()
    {
      var sensor = Connect("COM1");
      Tree(sensor, "New Polling Agent (10 Hz)");
      // Handles the form shown next by picking the first combo entry and clicking its button.
      WhenShown<Form>(f =>
      {
        ((ComboBox)f.Controls[0]).SelectedIndex = 0;
        ((Button)f.Controls[1]).PerformClick();
      });
      Tree(Common.SensorTypeId, "New Derived Data Stream");
      // Skips the first four streams, so only the two newly created streams are dropped onto the
      // main window.
      var views = DataSystem.DataStreams.Skip(4).Select(MainWindow.DropDataStream).ToArray();
      Assert.Equal("Polled Yaw Pitch Roll (10 Hz),Magnetic Magnitude", string.Join(",", views.Select(v => v.Text)));
      Pump(300);
      Assert.InRange(double.Parse(Value(views[0], 2).Text), -180, 180);
      Assert.InRange(double.Parse(Value(views[1], 0).Text), 0.3, 0.7);
    }

    [Fact]
    public void EarthPathsAreWrittenAsKml()
    {
      var dataSet = Import(DataSetTests.Log);
      foreach (var item in new[] { "View Path On Earth", "Playback Path On Earth", "Playback Path For Samsung" })
      {
        Tree(dataSet, item);
        // Takes the file path from the last log row's fourth column, after " written to ".
        var kml = File.ReadAllText(MainWindow.LogView.Items.Cast<ListViewItem>().Last().SubItems[3].Text.Split(new[] { " written to " }, 0)[1]);
        // The view item must contain both points as one coordinate list, while the playback items
        // must end with a timestamped point at the second position.
        Assert.Contains(item.StartsWith("View") ? "<coordinates>-122.5,45,10 -122.501,45.001,11</coordinates>" : "</when></TimeStamp><Point><coordinates>-122.501,45.001,11</coordinates>", kml);
      }
    }

    [Fact]
    public void FilterSimulatorPanelFiltersARecording()
    {
      Connect("COM1");
      var input = Record(400);
      var view = MainWindow.FilterSimulatorView;
      view.DataSets.SelectedItem = input;
      view.Start.PerformClick();
      // Waits up to 100 pumps of 20 for the filtered set to appear, then pumps more so progress
      // reaches 100.
      for (var i = 0; i < 100 && Sets.Length < 2; i++) Pump(20);
      Pump(150);
      Assert.Equal(100, view.Progress.Value);
      Assert.Equal(input.SampleCount, Sets[1].SampleCount);
    }

    [Fact]
    public void FilterFollowsAKnownMotion()
    {
      var streams = "AMW".Select(n => new DataStream(n.ToString(), typeof(Vector3))).ToArray();
      var turn = new DataSet("Turn", streams);
      for (var i = 0; i < 300; i++)
      {
        // Yaw grows 0.4 degrees per sample over 0.02 s steps, which is 20 deg/s and matches the
        // 0.349 rad/s rate in the third stream. Sample 299 ends at 119.6 degrees.
        var yaw = 0.4 * i * Math.PI / 180;
        turn.AddSample(0.02 * i, new object[] { new Vector3(0, 0, -9.8), new Vector3(0.2 * Math.Cos(yaw), -0.2 * Math.Sin(yaw), 0.4), new Vector3(0, 0, 0.349) });
      }
      var filter = new BasicFilterSimulator();
      var finished = false;
      filter.SimulationFinished += (s, e) => finished = true;
      filter.StartSimulation(turn, streams[0], streams[1], streams[2]);
      for (var i = 0; i < 200 && !finished; i++) Pump(10);
      // The filter's final yaw must round to 119.6 with no decimal places.
      Assert.Equal(119.6, ((YawPitchRoll)filter.CurrentSimulationDataSet.Samples.Last().Values[0]).YawInDegs, 0);
    }
  }
}
