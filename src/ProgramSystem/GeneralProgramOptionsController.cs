/*
 * Copies the program's show-sensor-connect-at-startup flag into the view when constructed, and
 * copies the view's value back into the program only when SyncOptionsToProgramSystem is called, so
 * edits in the view have no effect until then.
 */
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Views.ProgramSystem;

namespace TorteDex.SensorExplorer.Controllers.ProgramSystem
{
    public class GeneralProgramOptionsController
    {
        #region Member Variables

        private readonly IGeneralProgramOptionsView _optionsView;
        private readonly IProgram _program;
        
        #endregion

        #region Constructors

        public GeneralProgramOptionsController(IGeneralProgramOptionsView optionsView, IProgram program)
        {
            _optionsView = optionsView;
            _program = program;

            _optionsView.DisplaySensorConnectOnStartup = _program.DisplaySensorConnectOnProgramStartup;
        }

        #endregion

        #region Public Methods

        public void SyncOptionsToProgramSystem()
        {
            // The program value is overwritten even when the user left the view's value unchanged.
            _program.DisplaySensorConnectOnProgramStartup = _optionsView.DisplaySensorConnectOnStartup;
        }

        #endregion
    }
}
