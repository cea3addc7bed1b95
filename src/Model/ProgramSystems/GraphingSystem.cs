
/*
 * Creates numbered graphs over data streams and adds them to, or removes them from, the element
 * repository under the graph type. The chosen plotting engine is only kept here as a settable
 * value.
 */
namespace TorteDex.SensorExplorer.Model.Graphing
{
  public class Graph
  {
    public Graph(string name, DataStream[] dataStreams)
    {
      Name = name;
      // The streams are copied into a new collection, so later changes to the caller's array do
      // not reach the graph. Passing no streams gives an empty graph.
      DataStreams = new ObservableCollection<DataStream>(dataStreams);
    }

    public string Name { get; }
    public ObservableCollection<DataStream> DataStreams { get; }
  }
}

namespace TorteDex.SensorExplorer.Model.ProgramSystems
{
  public enum PlottingEngine { ZedGraph }

  public interface IGraphingSystem
  {
    PlottingEngine PlottingEngine { get; set; }
    Graph CreateGraph(params DataStream[] dataStreams);
    void RemoveGraph(Graph graph);
  }

  public class GraphingSystem : IGraphingSystem
  {
    private readonly IElementRepository _elementRepo;
    private int _graphCount;

    public GraphingSystem(IElementRepository elementRepo, PlottingEngine plottingEngine)
    {
      _elementRepo = elementRepo;
      PlottingEngine = plottingEngine;
    }

    public PlottingEngine PlottingEngine { get; set; }

    public Graph CreateGraph(params DataStream[] dataStreams)
    {
      var graph = new Graph("Graph " + ++_graphCount, dataStreams);
      _elementRepo.AddElement(Common.GraphTypeId, graph);
      return graph;
    }

    public void RemoveGraph(Graph graph) => _elementRepo.RemoveElement(Common.GraphTypeId, graph);
  }
}
