/*
 * Each stream gets one curve per component, plus a data system listener that appends every new
 * sample against the seconds since the window opened. Streams are picked up both from the graph's
 * initial list and from later additions to it, which includes streams dropped on the plot.
 */
using ZedGraph;

namespace TorteDex.SensorExplorer.Views.Plotting
{
  // Plots a graph's streams as their values arrive, a curve per component; a data stream dropped on it joins the graph.
  public class GraphWindow : Form
  {
    public readonly ZedGraphControl Plot = new ZedGraphControl { Dock = DockStyle.Fill };
    /// <summary>
    /// The zero point of the time axis.
    /// </summary>
    private readonly DateTime _opened = DateTime.Now;

    public GraphWindow(Graph graph, IDataSystem dataSystem)
    {
      Text = Plot.GraphPane.Title.Text = graph.Name;
      Plot.GraphPane.XAxis.Title.Text = "Time (s)";
      Controls.Add(Plot);
      AllowDrop = Plot.AllowDrop = true;
      // Offers a copy only for drags that carry a DataStream; any other drag is refused.
      Plot.DragEnter += (s, e) => e.Effect = e.Data.GetDataPresent(typeof(DataStream)) ? DragDropEffects.Copy : DragDropEffects.None;
      Plot.DragDrop += (s, e) => graph.DataStreams.Add((DataStream)e.Data.GetData(typeof(DataStream)));
      // Streams added later get their curves through this handler, so the drop handler only has to
      // add to the graph.
      graph.DataStreams.CollectionChanged += (s, e) => { foreach (DataStream ds in e.NewItems) AddCurves(ds, dataSystem); };
      foreach (var ds in graph.DataStreams) AddCurves(ds, dataSystem);
    }

    private void AddCurves(DataStream dataStream, IDataSystem dataSystem)
    {
      var names = TabDelimitedDataExporter.ComponentNames(dataStream.Type);
      // A stream type with no component names gets one curve named after the stream. Otherwise,
      // for example, components X, Y and Z give curves Name.X, Name.Y and Name.Z.
      var curves = (names.Length == 0 ? new[] { dataStream.Name } : names.Select(n => dataStream.Name + "." + n)).Select(n =>
        Plot.GraphPane.AddCurve(n, new RollingPointPairList(2000), ColorSymbolRotator.StaticInstance.NextColor, SymbolType.None)).ToArray();
      dataSystem.AddDataStreamListener((id, values) =>
      {
        // Skips empty samples, and samples that arrive after the window is disposed.
        if (values[0] == null || IsDisposed) return;
        var components = TabDelimitedDataExporter.Components(values[0]);
        for (var i = 0; i < curves.Length; i++) curves[i].AddPoint((DateTime.Now - _opened).TotalSeconds, components[i]);
        Plot.AxisChange();
        Plot.Invalidate();
      }, null, new[] { dataStream });
    }
  }
}
