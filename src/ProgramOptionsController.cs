/*
 * Gathers an option item from every provider the program exposes and shows each non-null item in
 * the options view. It also keeps a map from each item back to the provider that produced it. A
 * later SyncOptionsToSystemModules call then hands each edited item back to its own provider.
 */
using System.Collections.Generic;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Model.SystemModule;
using TorteDex.SensorExplorer.Views.ProgramOptions;

namespace TorteDex.SensorExplorer.Controllers
{
    public class ProgramOptionsController
    {
        #region Member Variables

        private readonly IProgramOptionsView _poView;
        private readonly IProgram _program;
        /// <summary>
        /// Keyed by the same item object that is placed in the view, so the provider receives
        /// whatever the user changed through the view. If two providers return the same item, Add
        /// throws.
        /// </summary>
        private readonly Dictionary<ProgramOptionsItem, IProgramOptionsProvider> _optionMapper = new Dictionary<ProgramOptionsItem, IProgramOptionsProvider>();
        
        #endregion

        #region Constructors

        public ProgramOptionsController(IProgramOptionsView programOptionsView, IProgram program)
        {
            _poView = programOptionsView;
            _program = program;

            foreach (var pop in _program.ProgramOptions)
            {
                var item = pop.GetProgramOptions();
                // A null item means the provider offers no options, so it is left out of both the
                // view and the map.
                if (item == null) continue;
                _poView.Items.Add(item);
                _optionMapper.Add(item, pop);
            }
        }

        #endregion

        #region Public Methods

        public void SyncOptionsToSystemModules()
        {
            foreach (var de in _optionMapper)
            {
                de.Value.UpdateProgramOptions(de.Key);
            }
        }

        #endregion

    }
}
