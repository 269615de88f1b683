/*
 * Component-selection step of the wizard. It binds the tree to the shared view model's TreeView
 * list and treats items 1 and 2 as the Modeler and APiMB choices. Back goes to the license window
 * when those items exist and to the units window otherwise. Next records the choices, then goes to
 * the units window if Modeler is chosen and units aren't configured yet, or to the install window
 * otherwise. Each move copies this window's position, size and state to the next window before
 * closing this one. Closing always writes the checkbox states to engine numeric variables.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Bentley.Installer.AutoPlant.UX
{

    public partial class ComponentView : Window
    {
        /// <summary>
        /// Starts true and is set false just before a navigation button closes the window; only
        /// while it stays true does Closing pass the event on to OnWindowClosing.
        /// </summary>
        private bool closedFromButton;

        #region Ctor
        public ComponentView()
        {
            closedFromButton = true;

            // Set before InitializeComponent so the XAML bindings resolve against the shared view
            // model.
            this.DataContext = AutoPlantBA.ViewModel;

            InitializeComponent();
            AutoPlantBA.View = this;

            // When CheckFramework is false, the Browse button is hidden but keeps its layout
            // space.
            if(!AutoPlantBA.ViewModel.InstallationViewModel.CheckFramework)
            {
                BrowseButton.Visibility = Visibility.Hidden;
            }            
        }
        #endregion

        #region Event Handlers
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Cleared so that a later Next with Modeler chosen passes through the units window
            // again.
            AutoPlantBA.ViewModel.InstallationViewModel.ModelerUnitsConfigured = false;

            // Back chooses its target by the item count, since the units window is reached only
            // when the Modeler item exists.
            if (AutoPlantBA.ViewModel.InstallationViewModel.TreeView.Count > 1)
            {
                LicenseView licenseView = new LicenseView();
                licenseView.Left = this.Left;
                licenseView.Top = this.Top;
                licenseView.Height = this.ActualHeight;
                licenseView.Width = this.ActualWidth;
                licenseView.WindowState = this.WindowState;
                licenseView.Show();
            }
            else
            {
                ModelerUnitsView modelerUnitsView = new ModelerUnitsView();
                modelerUnitsView.Left = this.Left;
                modelerUnitsView.Top = this.Top;
                modelerUnitsView.Height = this.ActualHeight;
                modelerUnitsView.Width = this.ActualWidth;
                modelerUnitsView.WindowState = this.WindowState;
                modelerUnitsView.Show();
            }
            this.closedFromButton = false;
            this.Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // The choices are read at this point because the branch below depends on
            // InstallModeler.
            if(AutoPlantBA.ViewModel.InstallationViewModel.TreeView.Count > 1)
            {
                AutoPlantBA.ViewModel.InstallationViewModel.InstallModeler = AutoPlantBA.ViewModel.InstallationViewModel.TreeView[1].IsChecked.Value;
            }

            if (AutoPlantBA.ViewModel.InstallationViewModel.TreeView.Count > 2)
            {
                AutoPlantBA.ViewModel.InstallationViewModel.InstallAPiMB = AutoPlantBA.ViewModel.InstallationViewModel.TreeView[2].IsChecked.Value;
            }

            // Example: Modeler checked with units not yet set opens the units window, and Install
            // waits until that step is done.
            if (AutoPlantBA.ViewModel.InstallationViewModel.InstallModeler && !AutoPlantBA.ViewModel.InstallationViewModel.ModelerUnitsConfigured)
            {
                ModelerUnitsView modelerUnitsView = new ModelerUnitsView();
                modelerUnitsView.Left = this.Left;
                modelerUnitsView.Top = this.Top;
                modelerUnitsView.Height = this.ActualHeight;
                modelerUnitsView.Width = this.ActualWidth;
                modelerUnitsView.WindowState = this.WindowState;
                modelerUnitsView.Show();
                this.closedFromButton = false;
                this.Close();
                return;
            }

            InstallView installView = new InstallView();

            installView.Left = this.Left;
            installView.Top = this.Top;
            installView.Height = this.ActualHeight;
            installView.Width = this.ActualWidth;
            installView.WindowState = this.WindowState;
            installView.Show();
            this.closedFromButton = false;
            this.Close();
        }

        private void SetupComponentView_Loaded(object sender, RoutedEventArgs e)
        {
            treeView1.ItemsSource = AutoPlantBA.ViewModel.InstallationViewModel.TreeView;
        }

        /// <summary>
        /// Runs on every close, including navigation, so engine variables always match the boxes
        /// shown.
        /// </summary>
        private void SetupComponentView_Closing(object sender, CancelEventArgs e)
        {
            bool bInstallModelerAP = false;
            if (AutoPlantBA.ViewModel.InstallationViewModel.TreeView.Count > 1)
            {
                bInstallModelerAP = AutoPlantBA.ViewModel.InstallationViewModel.TreeView[1].IsChecked.Value;
                AutoPlantBA.Model.Engine.NumericVariables["InstallModeler"] = bInstallModelerAP ? 1 : 0;
                AutoPlantBA.ViewModel.InstallationViewModel.InstallModeler = bInstallModelerAP;
            }

            bool bInstallAPiMB = false;
            if (AutoPlantBA.ViewModel.InstallationViewModel.TreeView.Count > 2)
            {
                bInstallAPiMB = AutoPlantBA.ViewModel.InstallationViewModel.TreeView[2].IsChecked.Value;
                AutoPlantBA.Model.Engine.NumericVariables["InstallAPiMB"] = bInstallAPiMB ? 1 : 0;
                AutoPlantBA.ViewModel.InstallationViewModel.InstallAPiMB = bInstallAPiMB;
            }

            // Each key/value pair that TreeViewModel.GetTree yields for the first tree item
            // becomes the numeric variable named by its key, set to 1 for true and 0 for false.
            foreach (var leaf in TreeViewModel.GetTree(AutoPlantBA.ViewModel.InstallationViewModel.TreeView[0]))
            {
                AutoPlantBA.Model.Engine.NumericVariables[leaf.Key] = leaf.Value ? 1 : 0;
            }

            // A close that isn't a navigation, such as the title-bar button, is handed to the view
            // model.
            if(closedFromButton)
                AutoPlantBA.ViewModel.OnWindowClosing(sender, e);
        }
        #endregion
    }
}
