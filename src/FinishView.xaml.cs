using System.Windows;

namespace Bentley.Installer.AutoPlant.UX
{
    // Interaction logic for FinishView.xaml
    //
    public partial class FinishView : Window
    {
        #region Ctor
        public FinishView(double dLeft, double dTop, double dHeight, double dWidth, WindowState windowState)
        {
            this.DataContext = AutoPlantBA.ViewModel;
            AutoPlantBA.View = this;
            // Closing the final page stops the message loop and so ends setup.
            this.Closed += (sender, e) => Dispatcher.InvokeShutdown();

            // Closing runs before Closed, so FinishViewClosing runs while the loop is still
            // active.
            this.Closing += (sender, e) => AutoPlantBA.ViewModel.FinishViewClosing();

            InitializeComponent();
            this.Left = dLeft;
            this.Top = dTop;
            this.Height = dHeight;
            this.Width = dWidth;
            this.WindowState = windowState;
        }
        #endregion

        /// <summary>
        /// Closing launches what is checked, and Closed ends the message loop and so setup.
        /// </summary>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
