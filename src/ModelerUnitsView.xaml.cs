/*
 * Lets the user pick measurement unit sets and an AutoCAD release for the modeler, and copies
 * those choices into engine variables and the shared view model. The constructor restores the unit
 * check boxes from static fields, so the choices survive when the window is recreated after Back
 * or Next. It then probes the registry to decide which release boxes are checked and enabled. Back
 * and Next open a ComponentView at the same position and size, clear closedFromButton and close.
 * The Closing handler then stores the AutoCAD choice and unit flags, and it forwards to the view
 * model's closing logic only when the window was closed some other way.
 */
namespace Bentley.Installer.AutoPlant.UX
{
    using System.IO;
    using System.Windows;
    using Microsoft.Win32;

    public partial class ModelerUnitsView : Window
    {
        private static bool cbautocad2019;
        private static bool cbautocad2020;
        /// <summary>
        /// The unit flags are static so they outlive each window instance; all three start checked.
        /// </summary>
        private static bool imperial = true;
        private static bool metric = true;
        private static bool mmetric = true;
        /// <summary>
        /// Stays true until Back or Next closes the window, so the Closing handler can tell a
        /// button-driven close from any other close.
        /// </summary>
        private bool closedFromButton;
        private bool AC2020;
        private bool AC2019;

        public ModelerUnitsView()
        {
            this.closedFromButton = true;
            this.DataContext = AutoPlantBA.ViewModel;
            this.InitializeComponent();

            AutoPlantBA.View = this;

            this.ImperialUnits.IsChecked = imperial;
            this.MetricUnits.IsChecked = metric;
            this.MMetricUnits.IsChecked = mmetric;
            CheckAutoCADVersion();
        }

        void CheckAutoCADVersion()
        {
            // Reads the 64-bit registry view. Each release key's default value holds a folder, and
            // the release counts as present only if Acad.exe exists there.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (var autocadkey = hklm.OpenSubKey("SOFTWARE\\Autodesk\\AutoCAD\\R23.1\\InstalledProducts"))
                {
                    if (autocadkey != null)
                    {
                        AC2020 = File.Exists(System.IO.Path.Combine(autocadkey.GetValue(null).ToString(), "Acad.exe"));
                    }
                }

                using (var autocadkey = hklm.OpenSubKey("SOFTWARE\\Autodesk\\AutoCAD\\R23.0\\InstalledProducts"))
                {
                    if (autocadkey != null)
                    {
                        AC2019 = File.Exists(System.IO.Path.Combine(autocadkey.GetValue(null).ToString(), "Acad.exe"));
                    }
                }
            }

            // With no earlier choice and both releases present, 2020 is checked and the enabled
            // state is left untouched. With one or neither present, each box mirrors detection and
            // both are locked.
            if(AutoPlantBA.ViewModel.InstallationViewModel.AutoCADVersion == "")
            {
                if (AC2020 && AC2019)
                {
                    AutoCAD2020.IsChecked = true;
                }
                else
                {
                    this.AutoCAD2019.IsChecked = AC2019;
                    this.AutoCAD2020.IsChecked = AC2020;
                    this.AutoCAD2020.IsEnabled = false;
                    this.AutoCAD2019.IsEnabled = false;
                }
            }
            else
            {
                // Any stored value other than "2020", including "2019", checks 2019; both boxes
                // stay editable only when both releases were detected.
                if (AutoPlantBA.ViewModel.InstallationViewModel.AutoCADVersion == "2020")
                {
                    AutoCAD2020.IsChecked = true;
                }
                else
                {
                    AutoCAD2019.IsChecked = true;
                }

                if (AC2020 && AC2019)
                {
                    AutoCAD2019.IsEnabled = true;
                    AutoCAD2020.IsEnabled = true;
                }
                else
                {
                    AutoCAD2020.IsEnabled = false;
                    AutoCAD2019.IsEnabled = false;
                }
            }
        }

        private void Checked_Change(object sender, RoutedEventArgs e)
        {
            // Each unit box maps to 1 or 0 in its own engine variable, and all three are rewritten
            // whenever this handler runs.
            AutoPlantBA.Model.Engine.NumericVariables["UseImperial"] = this.ImperialUnits.IsChecked.Value ? 1 : 0;
            AutoPlantBA.Model.Engine.NumericVariables["UseMetric"] = this.MetricUnits.IsChecked.Value ? 1 : 0;
            AutoPlantBA.Model.Engine.NumericVariables["UseMMetric"] = this.MMetricUnits.IsChecked.Value ? 1 : 0;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            AutoPlantBA.ViewModel.InstallationViewModel.TreeView = TreeViewModel.SetTree(AutoPlantBA.GetLocalizedString("STR_SAMPLES_FRAMEWORK_PACKAGEID"));

            new ComponentView()
            {
                Left = this.Left,
                Top = this.Top,
                Height = this.ActualHeight,
                Width = this.ActualWidth,
                WindowState = this.WindowState
            }.Show();

            // Cleared before Close so the Closing handler skips the view model's window-closing
            // logic.
            this.closedFromButton = false;

            this.Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // With neither release detected, the install is marked Failed and the finish dialog
            // opens at this window's last position instead of moving on.
            if (!AC2019 && !AC2020)
            {
                MessageBox.Show("AutoCAD 2019/2020 not found.", "AutoCAD not found.", MessageBoxButton.OK, MessageBoxImage.Hand);
                AutoPlantBA.ViewModel.State = InstallationState.Failed;
                this.closedFromButton = false;
                this.Close();
                AutoPlantBA.ViewModel.ShowFinishDialog(this.Left, this.Top, this.ActualHeight, this.ActualWidth, this.WindowState);
            }
            else
            {
                // Marks unit setup as done and rebuilds the component tree for the modeler package
                // before ComponentView is shown.
                AutoPlantBA.ViewModel.InstallationViewModel.ModelerUnitsConfigured = true;
                AutoPlantBA.ViewModel.InstallationViewModel.TreeView = TreeViewModel.SetTree(AutoPlantBA.GetLocalizedString("STR_MODELER_PACKAGEID"));

                new ComponentView()
                {
                    Left = this.Left,
                    Top = this.Top,
                    Height = this.ActualHeight,
                    Width = this.ActualWidth,
                    WindowState = this.WindowState
                }.Show();

                this.closedFromButton = false;

                this.Close();
            }
        }

        private void SetupModelerUnitsView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // 2019 wins if both boxes are checked; if neither is checked, AutocadSelect and
            // AutoCADVersion keep their earlier values.
            if (this.AutoCAD2019.IsChecked == true)
            {
                AutoPlantBA.Model.Engine.StringVariables["AutocadSelect"] = "2019";
                AutoPlantBA.ViewModel.InstallationViewModel.AutoCADVersion = "2019";
            }
            else if (this.AutoCAD2020.IsChecked == true)
            {
                AutoPlantBA.Model.Engine.StringVariables["AutocadSelect"] = "2020";
                AutoPlantBA.ViewModel.InstallationViewModel.AutoCADVersion = "2020";
            }

            // Saved to the static fields so the next instance of this window restores them.
            imperial = this.ImperialUnits.IsChecked.Value;
            metric = this.MetricUnits.IsChecked.Value;
            mmetric = this.MMetricUnits.IsChecked.Value;

            if (this.closedFromButton)
            {
                AutoPlantBA.ViewModel.OnWindowClosing(sender, e);
            }
        }
    }
}
