using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.Data;
using TorteDex.SensorExplorer.Model.Data.Export;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Model.Systems;
using TorteDex.SensorExplorer.Views.Data.Export;
using ComponentFactory.Krypton.Toolkit;

namespace TorteDex.SensorExplorer.Controllers.DataLogger
{
  /// <summary>
  /// Wires an export wizard view to a set of exporters, refreshing the preview when the selection
  /// or options change and running the chosen exporter with status bar progress.
  /// </summary>
  public class DataExportWizardController
  {
    private readonly IDataExportWizardView _dataExportWizardView;
    private readonly Dictionary<DataExportViewOption, IDataExporter> _exportOptionsMapper;
    private readonly IDataSet _data;
    private readonly IProgram _program;
    private readonly ISensorSystem _sensorSystem;
    private readonly IStatusBarNotify _statusBarNotify;
    private readonly Control _mainWindow;

    public DataExportWizardController(IDataExportWizardView dataExportWizardView,
      IEnumerable<DataExportViewOption> exportOptions,
      Dictionary<DataExportViewOption, IDataExporter> exportOptionsMapper,
      IDataSet data, IProgram program, ISensorSystem sensorSystem, IStatusBarNotify statusBarNotify,
      Control mainWindow)
    {
      _dataExportWizardView = dataExportWizardView;
      _exportOptionsMapper = exportOptionsMapper;
      _data = data;
      _program = program;
      _sensorSystem = sensorSystem;
      _statusBarNotify = statusBarNotify;
      _mainWindow = mainWindow;

      _dataExportWizardView.RequestCancel += DataExportWizardViewRequestCancel;
      _dataExportWizardView.RequestExport += DataExportWizardViewRequestExport;
      _dataExportWizardView.PropertyChanged += DataExportWizardViewPropertyChanged;

      // Every option passed in must also be a key in the exporter map, or the preview and export
      // lookups throw KeyNotFoundException.
      foreach (var option in exportOptions)
      {
        _dataExportWizardView.ExportOptions.Add(option);
        option.OptionsView.OptionsChanged += OptionsViewOptionsChanged;
      }
    }

    private void DataExportWizardViewPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      this.RefreshDataPreview();
    }

    private void RefreshDataPreview()
    {
      var selectedExportView = _dataExportWizardView.SelectedExportOption;
      // The selected option must have an exporter in the map; there is no fallback for a missing
      // one.
      var selectedExporter = _exportOptionsMapper[selectedExportView];

      if (!selectedExporter.SupportsDataPreview)
      {
        return;
      }

      // The corrupt handler is attached only for the preview call and removed right after, so it
      // does not stay subscribed between refreshes.
      selectedExporter.DataSetIsCorreupt += ExportOnDataSetIsCorreupt;
      // The options view must return a Dictionary<string, object>; any other type makes this cast
      // throw InvalidCastException.
      var dataPreviewText = selectedExporter.RetrieveExportedDataLogPreview(_data, (Dictionary<string, object>)selectedExportView.OptionsView.GetExportOptions(), _program, _sensorSystem);
      selectedExporter.DataSetIsCorreupt -= ExportOnDataSetIsCorreupt;

      // Copy data to list for tabular data
      var exportPreviewData = new List<List<String>>();
      // The preview is split into rows on line breaks and into cells on tabs, so "a\tb\nc" gives
      // the rows [a, b] and [c].
      var stringReader = new StringReader(dataPreviewText);
      string line;
      while ((line = stringReader.ReadLine()) != null)
        exportPreviewData.Add(new List<String>(line.Split('\t')));

      // If this is a tabular data preview control, set the preview information
      var tabularPreview = selectedExportView.PreviewView as TabularDataExportPreview;
      // Preview views other than the tabular one get nothing; the parsed rows are dropped.
      if (tabularPreview != null)
        tabularPreview.ExportPreview = exportPreviewData;
    }

    private void ExportOnDataSetIsCorreupt(object sender, EventArgs eventArgs)
    {
      // Displaying a message box while the DataSet is being iterated over is problematic because the
      // message box will enter a modal pump, which means that iteration over the DataSet will continue.
      // Any calls to the DataSet will cause a yield break because the DataSet has been found to be corrupt
      // and iteration should stop.  In the continued iteration over the DataSet, this message box will be
      // displayed again.  This causes multiple messages to build up in the modal pump, leaving the user to 
      // click on many message boxes to clear them.  BeginInvoke posts the message to the Windows message
      // queue which will be processed after the data export and modal pump exits, so the message box will
      // only be displayed once.
      _mainWindow.BeginInvoke(new Action(() => KryptonMessageBox.Show("It appears this DataSet file is corrupt. Sensor Explorer will attempt to recover data from the DataSet.", "DataSet Corrupt", MessageBoxButtons.OK, MessageBoxIcon.Warning)));
    }

    private void OptionsViewOptionsChanged(object sender, EventArgs e)
    {
      this.RefreshDataPreview();
    }

    private void DataExportWizardViewRequestExport(object sender, EventArgs e)
    {
      var exportOptions = _dataExportWizardView.SelectedExportOption;

      // Invalid options stop the export before the status bar or the view is touched.
      if (!exportOptions.OptionsView.AreAllOptionsValid())
      {
        _program.AlertUser("Not all options are valid.", "Options Error");
        return;
      }

      try
      {
        _statusBarNotify.DisplayProgressBar = true;
        _statusBarNotify.UpdateStatusBar(String.Format("Exporting DataSet '{0}'... ", _data.Name));
        _statusBarNotify.SetProgressBarValue(0);
        _dataExportWizardView.Disable();
        // Lets the status bar and the disabled view repaint before the long export call blocks the
        // UI thread.
        Application.DoEvents();
        
        // The subscription is on the data set here, unlike the preview; the finally block removes
        // it whatever the outcome.
        _data.DataSetIsCorreupt += ExportOnDataSetIsCorreupt;
        _exportOptionsMapper[exportOptions].ExportDataLog(_data,
          (Dictionary<string, object>)exportOptions.OptionsView.GetExportOptions(),
          _program, _sensorSystem, UpdateProgressBar);
        _statusBarNotify.DisplayProgressBar = false;
        _statusBarNotify.UpdateStatusBar(String.Format("DataSet '{0}' sucessfully exported.", _data.Name));
      }
      catch (ArgumentException ex)
      {
        // Only ArgumentException is caught; any other exception escapes after the finally, and the
        // view is neither closed nor enabled again.
        KryptonMessageBox.Show(ex.Message, "Error Exporting", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      finally
      {
        _data.DataSetIsCorreupt -= ExportOnDataSetIsCorreupt;
      }

      // Reached after success or a caught ArgumentException, so the wizard closes either way.
      _statusBarNotify.DisplayProgressBar = false;
      _dataExportWizardView.Close();
    }

    /// <summary>
    /// Progress callback for the exporter; DoEvents pumps messages so the bar repaints while the
    /// export runs on the UI thread.
    /// </summary>
    private void UpdateProgressBar(double currentValue)
    {
      _statusBarNotify.SetProgressBarValue(currentValue);
      Application.DoEvents();
    }

    private void DataExportWizardViewRequestCancel(object sender, EventArgs e)
    {
      _dataExportWizardView.Close();
    }
  }
}
