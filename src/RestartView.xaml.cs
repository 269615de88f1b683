/*
 * Restart window that takes the previous window's position, size and state and becomes the shared
 * View. Closing it shuts the dispatcher down, so Run can finish and quit the engine.
 */
using System.Windows;

namespace Bentley.Installer.AutoPlant.UX
{
    /// <summary>
    /// Interaction logic for RestartView.xaml
    /// </summary>
    public partial class RestartView : Window
    {
        #region Ctor
        public RestartView(double dLeft, double dTop, double dHeight, double dWidth, WindowState windowState )
        {
            this.DataContext = AutoPlantBA.ViewModel;
            AutoPlantBA.View = this;
            this.Closed += (sender, e) => Dispatcher.InvokeShutdown();
            InitializeComponent();
            this.Left = dLeft;
            this.Top = dTop;
            this.Height = dHeight;
            this.Width = dWidth;
            this.WindowState = windowState;
        }
        #endregion
    }
}
