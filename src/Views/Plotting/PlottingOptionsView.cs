/*
 * The plotting options page: an enum picker that lists every PlottingEngine value.
 * SelectedPlottingEngine reads and writes the picker's current choice.
 */
using TorteDex.SensorExplorer.Model.ProgramSystems;
using TorteDex.SensorExplorer.Views.ProgramOptions;

namespace TorteDex.SensorExplorer.Views.Plotting
{
  public interface IPlottingOptionsView
  {
    PlottingEngine SelectedPlottingEngine { get; set; }
  }

  public class PlottingOptionsView : EnumOptionsPage<PlottingEngine>, IPlottingOptionsView
  {
    public PlottingOptionsView() : base("Plotting engine") { }

    public PlottingEngine SelectedPlottingEngine
    {
      get { return Selected; }
      set { Selected = value; }
    }
  }
}
