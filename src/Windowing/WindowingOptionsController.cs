using TorteDex.SensorExplorer.Views.Windowing;

namespace TorteDex.SensorExplorer.Controllers.Windowing
{
    /// <summary>
    /// The main purpose of this class is to provide connectivity between the WindowingOptionsView and the model that
    /// is generic in scope, a class named WindowingSystem.  Another purpose is to provide connectivity from the Model
    /// to the View so the options can be saved to the application's settings and restored the next time the program runs.
    /// </summary>
    public class WindowingOptionsController
    {
        private readonly IWindowingOptionsView _woView;
        private readonly Model.Windowing.IWindowingSystem _windowing;

        public WindowingOptionsController(IWindowingOptionsView windowingOptionsView, Model.Windowing.IWindowingSystem windowing)
        {
            _woView = windowingOptionsView;
            _windowing = windowing;

            // The view is loaded from the model when the controller is built, so it shows the
            // current theme before the user changes anything.
            SyncOptionsToOptionsView();
        }

        /// <summary>
        /// Pushes the theme from the view into the windowing system; the constructor only syncs in
        /// the other direction.
        /// </summary>
        public void SyncOptionsToWindowingSystem()
        {
            _windowing.Theme = _woView.SelectedTheme;
        }

        private void SyncOptionsToOptionsView()
        {
            _woView.SelectedTheme = _windowing.Theme;
        }
    }
}
