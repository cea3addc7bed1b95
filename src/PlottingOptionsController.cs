/*
 * Keeps the plotting options view and the graphing system's plotting engine in step. The
 * constructor copies the engine into the view. SyncToPlottingSystem writes the view's selection
 * back only when a caller invokes it, because nothing here listens for changes in the view.
 */
using TorteDex.SensorExplorer.Model.ProgramSystems;
using TorteDex.SensorExplorer.Views.Plotting;

namespace TorteDex.SensorExplorer.Controllers
{
  public class PlottingOptionsController
  {
    private readonly IPlottingOptionsView _plottingOptionsView;
    private readonly IGraphingSystem _graphingSystem;

    public PlottingOptionsController(IPlottingOptionsView plottingOptionsView, IGraphingSystem graphingSystem)
    {
      _plottingOptionsView = plottingOptionsView;
      _graphingSystem = graphingSystem;
      SyncToOptionsView();
    }

    private void SyncToOptionsView()
    {
      _plottingOptionsView.SelectedPlottingEngine = _graphingSystem.PlottingEngine;
    }

    public void SyncToPlottingSystem()
    {
      _graphingSystem.PlottingEngine = _plottingOptionsView.SelectedPlottingEngine;
    }
  }
}
