/*
 * Tests importing a tab-delimited log, exporting data sets through the export wizard, and deleting
 * a set after confirmation. Export queues the wizard's answers before opening it from the set's
 * tree menu, so the polling timer is already running when the wizard appears. A single showing of
 * the wizard can take several file names in turn.
 */
using TorteDex.Maths.Kinematics;
using TorteDex.Maths.Navigation;
using TorteDex.SensorExplorer.Views.Data.Export;

namespace TorteDex.SensorExplorer.Tests
{
  public class DataSetTests : TestProgram
  {
    /// <summary>
    /// Each name is typed and exported in the same wizard, and an OK answer is queued first for any
    /// message box that export raises. A null name clicks Cancel and ends the loop.
    /// </summary>
    void Export(IDataSet dataSet, params string[] fileNames)
    {
      WhenShown<DataExportWizardView>(v =>
      {
        Assert.Equal("Tab-delimited text", v.Options.Text);
        foreach (var name in fileNames)
        {
          if (name == null)
          {
            v.Cancel.PerformClick();
            return;
          }
          ((FileNameOptionsView)v.SelectedExportOption.OptionsView).FileName.Text = name;
          AnswerMessageBox(DialogResult.OK);
          v.Export.PerformClick();
        }
      });
      Tree(dataSet, "Export");
    }

    [Fact]
    public void ExportWritesTheWizardsPreviewToTheFile()
    {
      var dataSet = Import(Log);
      var file = Path.GetTempFileName();
      WhenShown<DataExportWizardView>(v =>
      {
        var preview = (TabularDataExportPreview)v.SelectedExportOption.PreviewView;
        Assert.Equal(8, preview.Columns.Count);
        // Row 1 comes from the log's second line, which leaves the three attitude cells blank.
        Assert.Equal(new[] { "0.05", "", "", "", "45.001", "-122.501", "11", "0.5" }, preview.Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text));
      });
      // The empty name fails with an "Options Error" box, and the temp file name then succeeds.
      // The file must match the log once carriage returns are removed.
      Export(dataSet, "", file);
      Assert.Equal(new[] { "Options Error" }, Captions);
      Assert.Equal(Log, File.ReadAllText(file).Replace("\r", ""));
      Assert.Equal("DataSet '" + dataSet.Name + "' sucessfully exported.", MainWindow.StatusBar.Message.Text);
      // A folder that does not exist makes the export fail with an "Error Exporting" box.
      Export(dataSet, "/no/such/folder/log.txt");
      Assert.Equal("Error Exporting", Captions.Last());
      // A null name cancels, which must leave no export wizard open.
      Export(dataSet, (string)null);
      Assert.Empty(Application.OpenForms.OfType<DataExportWizardView>());
    }

    [Fact]
    public void ImportReadsStreamsAndValuesUpToAnUnreadableLine()
    {
      var dataSet = Import(Log);
      // Dotted column names are grouped by prefix: Yaw/Pitch/Roll give a YawPitchRoll,
      // latitude/longitude/altitude give a Location, and the undotted Speed gives a double.
      Assert.Equal(new[] { typeof(YawPitchRoll), typeof(Location), typeof(double) }, dataSet.DataStreams.Select(d => d.Type));
      Assert.Equal(new[] { "Attitude", "Gps", "Speed" }, dataSet.DataStreams.Select(d => d.Name));
      var second = dataSet.Samples.Last().Values;
      // Blank attitude cells give a null value instead of a YawPitchRoll.
      Assert.Equal(new object[] { null, -122.501, 0.5 }, new[] { second[0], ((Location)second[1])?.Lla.Y, second[2] });
      // The line holding "x" cannot be read, so import stops there and also drops the complete
      // line after it, leaving the log's two samples.
      var corrupt = Import(Log + "0.1\t1\tx\n0.15\t1\t2\t3\t4\t5\t6\t7\n");
      Assert.Equal(2, corrupt.Samples.Count());
      Export(corrupt, Path.GetTempFileName());
      // Pumping gives the "DataSet Corrupt" box raised on export time to appear and be answered.
      Pump(100);
      Assert.Equal(new[] { "DataSet Corrupt" }, Captions.Where(c => c == "DataSet Corrupt"));
    }

    [Fact]
    public void DeleteAsksFirst()
    {
      var dataSet = Import(Log);
      foreach (var answer in new[] { DialogResult.No, DialogResult.Yes })
      {
        AnswerMessageBox(answer);
        Tree(dataSet, "Delete");
        // No keeps the set and Yes removes it.
        Assert.Equal(answer == DialogResult.No, Sets.Contains(dataSet));
      }
      // Reading index 1 also proves that a confirmation box was shown for each of the two answers.
      Assert.Equal("Delete DataSet Confirmation", Captions[1]);
    }
  }
}
