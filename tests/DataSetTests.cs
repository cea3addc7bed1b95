using System.IO;
using TorteDex.Maths.Kinematics;
using TorteDex.Maths.Navigation;
using TorteDex.SensorExplorer.Views.Data.Export;

namespace TorteDex.SensorExplorer.Tests
{
  public class DataSetTests
  {
    public static IDataSet Import(TestProgram p, string text)
    {
      p.NextFile = Path.GetTempFileName();
      File.WriteAllText(p.NextFile, text);
      p.Tree(Common.DataSetTypeId, "Import Data Log");
      return p.Sets.Last();
    }

    public const string Log = "Time\tAttitude.Yaw\tAttitude.Pitch\tAttitude.Roll\tGps.Latitude\tGps.Longitude\tGps.Altitude\tSpeed\n0\t1.5\t-2\t3\t45\t-122.5\t10\t0.25\n0.05\t\t\t\t45.001\t-122.501\t11\t0.5\n";

    void Export(TestProgram p, IDataSet dataSet, params string[] fileNames)
    {
      TestProgram.WhenShown<DataExportWizardView>(v =>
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
          p.AnswerMessageBox(DialogResult.OK);
          v.Export.PerformClick();
        }
      });
      p.Tree(dataSet, "Export");
    }

    [Fact]
    public void ExportWritesTheWizardsPreviewToTheFile()
    {
      using (var p = new TestProgram())
      {
        var dataSet = Import(p, Log);
        var file = Path.GetTempFileName();
        TestProgram.WhenShown<DataExportWizardView>(v =>
        {
          var preview = (TabularDataExportPreview)v.SelectedExportOption.PreviewView;
          Assert.Equal(8, preview.Columns.Count);
          Assert.Equal(new[] { "0.05", "", "", "", "45.001", "-122.501", "11", "0.5" }, preview.Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text));
        });
        Export(p, dataSet, "", file);
        Assert.Equal(new[] { "Options Error" }, p.Captions);
        Assert.Equal(Log, File.ReadAllText(file).Replace("\r", ""));
        Assert.Equal("DataSet '" + dataSet.Name + "' sucessfully exported.", p.MainWindow.StatusBar.Message.Text);
        Export(p, dataSet, "/no/such/folder/log.txt");
        Assert.Equal("Error Exporting", p.Captions.Last());
        Export(p, dataSet, (string)null);
        Assert.Empty(Application.OpenForms.OfType<DataExportWizardView>());
      }
    }

    [Fact]
    public void ImportReadsStreamsAndValuesUpToAnUnreadableLine()
    {
      using (var p = new TestProgram())
      {
        var dataSet = Import(p, Log);
        Assert.Equal(new[] { typeof(YawPitchRoll), typeof(Location), typeof(double) }, dataSet.DataStreams.Select(d => d.Type));
        Assert.Equal(new[] { "Attitude", "Gps", "Speed" }, dataSet.DataStreams.Select(d => d.Name));
        var second = dataSet.Samples.Last().Values;
        Assert.Equal(new object[] { null, -122.501, 0.5 }, new[] { second[0], ((Location)second[1])?.Lla.Y, second[2] });
        var corrupt = Import(p, Log + "0.1\t1\tx\n0.15\t1\t2\t3\t4\t5\t6\t7\n");
        Assert.Equal(2, corrupt.Samples.Count());
        Export(p, corrupt, Path.GetTempFileName());
        TestProgram.Pump(100);
        Assert.Equal(new[] { "DataSet Corrupt" }, p.Captions.Where(c => c == "DataSet Corrupt"));
      }
    }

    [Fact]
    public void DeleteAsksFirst()
    {
      using (var p = new TestProgram())
      {
        var dataSet = Import(p, Log);
        foreach (var answer in new[] { DialogResult.No, DialogResult.Yes })
        {
          p.AnswerMessageBox(answer);
          p.Tree(dataSet, "Delete");
          Assert.Equal(answer == DialogResult.No, p.Sets.Contains(dataSet));
        }
        Assert.Equal("Delete DataSet Confirmation", p.Captions[1]);
      }
    }
  }
}
