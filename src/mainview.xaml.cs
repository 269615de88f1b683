/*
 * Code-behind for the window that closes the bootstrapper splash screen once it has loaded. Its
 * Next and Modify buttons lead to the license page, and Uninstall goes straight to the install
 * page.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;



namespace Bentley.Installer.AutoPlant.UX
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            this.Loaded += (sender, e) =>
            {
                AutoPlantBA.Model.Engine.CloseSplashScreen();
            };

            DataContext = AutoPlantBA.ViewModel;
            // Registered as the current view before InitializeComponent runs, while the other
            // windows register after it.
            AutoPlantBA.View = this;
            InitializeComponent();
        }

        /// <summary>
        /// Stays true unless a button navigates away, so closing the window any other way asks for
        /// cancel confirmation.
        /// </summary>
        private bool closedFromButton = true;

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            new LicenseView { Left = this.Left, Top = this.Top, Height = this.ActualHeight, Width = this.ActualWidth, WindowState = this.WindowState }.Show();
            this.closedFromButton = false;
            this.Close();
        }

        private void ModifyButton_Click(object sender, RoutedEventArgs e)
        {
            // Modify reloads the install folder from the registry network root, the same key the
            // model falls back to. If the key or the value is missing, the folder is left
            // unchanged.
            using (RegistryKey networkLocation = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Bentley\\Plant V8i"))
            {
                if(networkLocation != null){
                    Object networkLocationObject = networkLocation.GetValue("NetworkRoot");
                    if (networkLocationObject != null)
                    {
                        AutoPlantBA.ViewModel.InstallDirectory = networkLocationObject.ToString();
                    }
                }
            }
            // Clearing ManualUninstall marks the run as a modify, and LicenseView's Back button
            // sets it again.
            AutoPlantBA.ViewModel.InstallationViewModel.ManualUninstall = false;
            new LicenseView { Left = this.Left, Top = this.Top, Height = this.ActualHeight, Width = this.ActualWidth, WindowState = this.WindowState }.Show();
            this.closedFromButton = false;
            this.Close();
        }

        private void SetupMainView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.closedFromButton)
            {
                AutoPlantBA.ViewModel.OnWindowClosing(sender, e);
            }
        }

        private void UninstallButton_Click(object sender, RoutedEventArgs e)
        {
            // Uninstall skips the license page and opens the install window directly.
            new InstallView { Left = this.Left, Top = this.Top, Height = this.ActualHeight, Width = this.ActualWidth, WindowState = this.WindowState }.Show();
            this.closedFromButton = false;
            this.Close();
        }
    }
}
