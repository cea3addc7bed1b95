
/*
 * A panel for running the filter simulator on a recorded data set. It has one list of data sets
 * and three lists of that set's streams, for acceleration, magnetic and angular rate input. The
 * data set list is refilled from the element repository whenever the repository's data set list
 * changes. Choosing a data set refills the three stream lists and preselects in each the stream
 * with the matching name. Start only raises RequestStartSimulation; the selections are exposed as
 * properties, and progress comes back through CurrentSimulationProgress.
 */
namespace TorteDex.SensorExplorer.Views.Filtering
{
  public interface IVn100FilterSimulatorView
  {
    event EventHandler RequestStartSimulation;
    IDataSet SelectedInputDataSet { get; }
    DataStream SelectedAccelerationDataStream { get; }
    DataStream SelectedMagneticDataStream { get; }
    DataStream SelectedAngularRateDataStream { get; }
    double CurrentSimulationProgress { set; }
  }

  public class Vn100FilterSimulatorView : FlowLayoutPanel, IVn100FilterSimulatorView
  {
    public readonly ComboBox DataSets = Combo(), Acceleration = Combo(), Magnetic = Combo(), AngularRate = Combo();
    public readonly Button Start = new Button { Text = "Start", AutoSize = true };
    public readonly ProgressBar Progress = new ProgressBar { Width = 120 };

    public Vn100FilterSimulatorView(IElementRepository elementRepo)
    {
      Controls.Add(new Label { Text = "Filter Simulator", AutoSize = true });
      Controls.AddRange(new Control[] { DataSets, Acceleration, Magnetic, AngularRate, Start, Progress });
      elementRepo.RegisterElementListChangedListener(Common.DataSetTypeId, (s, e) =>
      {
        DataSets.Items.Clear();
        DataSets.Items.AddRange(elementRepo.RetrieveElementList(Common.DataSetTypeId).ToArray());
      });
      DataSets.SelectedIndexChanged += (s, e) =>
      {
        // With no data set selected, all three stream lists are emptied.
        var streams = SelectedInputDataSet == null ? new DataStream[0] : SelectedInputDataSet.DataStreams;
        foreach (var pick in new[] { Tuple.Create(Acceleration, "Acceleration"), Tuple.Create(Magnetic, "Magnetic"), Tuple.Create(AngularRate, "Angular Rate") })
        {
          pick.Item1.Items.Clear();
          pick.Item1.Items.AddRange(streams.Cast<object>().ToArray());
          // Matching is by exact name; for example, a stream named "Angular Rate" is preselected
          // in the third list. With no match, that list has no selection.
          pick.Item1.SelectedItem = streams.FirstOrDefault(ds => ds.Name == pick.Item2);
        }
      };
      Start.Click += (s, e) => RequestStartSimulation?.Invoke(this, e);
    }

    public event EventHandler RequestStartSimulation;

    public IDataSet SelectedInputDataSet => DataSets.SelectedItem as IDataSet;
    public DataStream SelectedAccelerationDataStream => Acceleration.SelectedItem as DataStream;
    public DataStream SelectedMagneticDataStream => Magnetic.SelectedItem as DataStream;
    public DataStream SelectedAngularRateDataStream => AngularRate.SelectedItem as DataStream;
    /// <summary>
    /// The value is truncated to an int; for example, 42.9 shows as 42 on the bar's default 0 to
    /// 100 range.
    /// </summary>
    public double CurrentSimulationProgress { set { Progress.Value = (int)value; } }

    private static ComboBox Combo()
    {
      // Shared setup for the four lists: fixed-choice lists that show each item's Name property.
      return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", Width = 110 };
    }
  }
}
