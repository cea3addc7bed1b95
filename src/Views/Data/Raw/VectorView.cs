
/*
 * Shows a vector inside a titled box as a two-column grid of component labels and value labels.
 * InitializeView must run first to build one value label per component. Each later Values
 * assignment rewrites those labels, using DoubleToStringConversion as the numeric format string.
 */
namespace TorteDex.SensorExplorer.Views.Data.Raw
{
  public interface IVectorView
  {
    void InitializeView(int componentCount, params string[] labels);
    string DoubleToStringConversion { get; set; }
    Vector Values { set; }
  }

  public class VectorView : GroupBox, IVectorView
  {
    private readonly TableLayoutPanel _table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
    private Label[] _values = new Label[0];

    public VectorView(string title)
    {
      Text = title;
      Width = 220;
      Height = 110;
      Controls.Add(_table);
    }

    public string DoubleToStringConversion { get; set; }

    public Vector Values
    {
      set
      {
        // The loop runs over the labels, not the vector, so the count set by InitializeView
        // decides how many components are read.
        for (var i = 0; i < _values.Length; i++) _values[i].Text = value.Components[i].ToString(DoubleToStringConversion);
      }
    }

    public void InitializeView(int componentCount, params string[] labels)
    {
      _values = new Label[componentCount];
      for (var i = 0; i < componentCount; i++)
      {
        _table.Controls.Add(new Label { Text = labels[i], AutoSize = true });
        _table.Controls.Add(_values[i] = new Label { Text = "-", AutoSize = true });
      }
    }
  }
}
