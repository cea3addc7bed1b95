/*
 * Runs a filter simulation on the data streams selected in a view and shows its progress. A start
 * request from the view resets the finished flag. It then passes the selected data set and the
 * acceleration, magnetic and angular-rate streams to the simulator, and starts a timer. Each tick
 * copies the simulator's progress into the view until the simulator's finished event sets the
 * flag. The next tick then shows 100 and stops the timer, and the finished handler also loads the
 * resulting data set into the data system.
 */
using System;
using System.Windows.Forms;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.Data;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Views.Filtering;

namespace TorteDex.SensorExplorer.Controllers
{
    public class Vn100FilterSimulatorController
    {
        private readonly IVn100FilterSimulatorView _vn100FilterSimulatorView;
        private readonly IBasicFilterSimulator _basicFilterSimulator;
        private readonly IDataSystem _dataSystem;
        private readonly IProgram _program;
        /// <summary>
        /// This is the Windows Forms timer, so Tick is raised on the UI thread's message loop,
        /// where the view can be updated.
        /// </summary>
        private readonly Timer _progressBarUpdateTimer = new Timer();
        /// <summary>
        /// The finished event writes this flag and the timer tick reads it. Once it is set, the
        /// next tick writes exactly 100 and stops polling.
        /// </summary>
        private bool _isSimFinished;

        public Vn100FilterSimulatorController(IVn100FilterSimulatorView vn100FilterSimulatorView,
                                              IBasicFilterSimulator basicFilterSimulator,
                                              IDataSystem dataSystem,
                                              IProgram program)
        {
            _vn100FilterSimulatorView = vn100FilterSimulatorView;
            _basicFilterSimulator = basicFilterSimulator;
            _dataSystem = dataSystem;
            _program = program;


            _vn100FilterSimulatorView.RequestStartSimulation +=
                Vn100FilterSimulatorViewRequestStartSimulation;
            _basicFilterSimulator.SimulationFinished += BasicFilterSimulatorSimulationFinished;

            // The interval is in milliseconds, so 100 gives about ten progress updates per second.
            _progressBarUpdateTimer.Interval = 100;
            _progressBarUpdateTimer.Tick += ProgressBarUpdateTimerTick;
        }

        private void BasicFilterSimulatorSimulationFinished(object sender, EventArgs e)
        {
            _isSimFinished = true;

            //this will log the filtered data as well
            _dataSystem.LoadDataSet(_basicFilterSimulator.CurrentSimulationDataSet);
        }

        private void ProgressBarUpdateTimerTick(object sender, EventArgs e)
        {
            if (_isSimFinished)
            {
                _vn100FilterSimulatorView.CurrentSimulationProgress = 100d;
                _progressBarUpdateTimer.Stop();
                return;
            }

            _vn100FilterSimulatorView.CurrentSimulationProgress =
                _basicFilterSimulator.CurrentSimulationProgress;
        }

        private void Vn100FilterSimulatorViewRequestStartSimulation(object sender, EventArgs e)
        {
            // The flag is cleared before the simulation starts, so a flag left over from an
            // earlier run cannot stop the new run's progress updates at the first tick.
            _isSimFinished = false;

            _basicFilterSimulator.StartSimulation(_vn100FilterSimulatorView.SelectedInputDataSet,
                                                  _vn100FilterSimulatorView.SelectedAccelerationDataStream,
                                                  _vn100FilterSimulatorView.SelectedMagneticDataStream,
                                                  _vn100FilterSimulatorView.
                                                      SelectedAngularRateDataStream);

            // The timer starts only after StartSimulation returns. If the simulation already
            // finished inside that call, the first tick shows 100 and stops the timer.
            _progressBarUpdateTimer.Start();
        }
    }
}
