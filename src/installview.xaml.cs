/*
 * Code-behind for the install window, which binds to the shared view model and registers itself as
 * the current view. Back returns to the component page or the license page, and Modify queues an
 * install plan on the dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace Bentley.Installer.AutoPlant.UX
{
    /// <summary>
    /// Interaction logic for InstallView.xaml
    /// </summary>
    public partial class InstallView : Window
    {
        /// <summary>
        /// Stays true unless a navigation button closes the window, so any other way of closing
        /// goes through the view model's cancel confirmation.
        /// </summary>
        private bool closedFromButton = true;

        public InstallView()
        {
            DataContext = AutoPlantBA.ViewModel;
            InitializeComponent();

            AutoPlantBA.View = this;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if(AutoPlantBA.ViewModel.InstallationViewModel.CheckModeler || AutoPlantBA.ViewModel.InstallationViewModel.CheckFramework){
                // The next window copies this one's position, size and window state, so the switch
                // looks like one window changing pages.
                new ComponentView { Left = this.Left, Top = this.Top, Height = this.ActualHeight, Width = this.ActualWidth, WindowState = this.WindowState }.Show(); 
            }
            else{
                new LicenseView { Left = this.Left, Top = this.Top, Height = this.ActualHeight, Width = this.ActualWidth, WindowState = this.WindowState }.Show();
            }
            
            this.closedFromButton = false;
            this.Close();
        }

        private void SetupInstallView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.closedFromButton)
            {
                AutoPlantBA.ViewModel.OnWindowClosing(sender, e);
            }
        }

        /// <summary>
        /// BeginInvoke takes a Delegate, so the method group needs a concrete delegate type before
        /// it can be passed.
        /// </summary>
        delegate void PlanAction();

        private void RunInstallAction()
        {
            AutoPlantBA.Model.Engine.Plan(LaunchAction.Install);
        }

        private void ModifyButton_Click(object sender, RoutedEventArgs e)
        {
            PlanAction modifyCall = this.RunInstallAction;
            // Queues planning on the dispatcher instead of calling it inside the click handler;
            // the plan always requests an Install action.
            this.Dispatcher.BeginInvoke(modifyCall);
        }
    }
}
