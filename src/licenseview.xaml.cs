/*
 * Code-behind for the license window. It loads the license text from an embedded RTF resource,
 * opens the text's hyperlinks externally, prints it, and moves forward or back through the wizard.
 * The next page it opens depends on the framework and modeler check flags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Reflection;
using System.Windows.Navigation;
using System.Diagnostics;


namespace Bentley.Installer.AutoPlant.UX
{
    /// <summary>
    /// Interaction logic for LicenseView.xaml
    /// </summary>
    public partial class LicenseView : Window
    {
        private bool closedFromButton = true;

        public LicenseView()
        {
            DataContext = AutoPlantBA.ViewModel;
            InitializeComponent();

            // Registered as the current view after InitializeComponent, so from then on the view
            // model's dialogs and Close calls target this window.
            AutoPlantBA.View = this;

            var assembly = Assembly.GetExecutingAssembly();
            string[] resourceNames = assembly.GetManifestResourceNames();
            // Only the first resource whose name contains "eula", in any letter case, is loaded,
            // and it replaces the whole document as RTF. If no name matches, the box keeps its
            // XAML content.
            foreach (string resourceName in resourceNames)
            {
                if (!String.IsNullOrEmpty(resourceName) && resourceName.ToLower().Contains("eula"))
                {
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        TextRange range = new TextRange(this.LicenseTextBox.Document.ContentStart,
                        this.LicenseTextBox.Document.ContentEnd);
                        range.Load(stream, DataFormats.Rtf);
                        stream.Close();
                    }
                    break;
                }
            }

            // The routed handler is added on the box so that links inside the loaded RTF, which
            // carry no handlers of their own, open through the system's default handler for their
            // URI.
            this.LicenseTextBox.AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(RequestNavigateHandler));
        }

        private void RequestNavigateHandler(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString()); 
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // In modify mode, going back sets ManualUninstall again; MainView's Modify button
            // cleared it before opening this window.
            if(AutoPlantBA.ViewModel.InstallationViewModel.ManualModify)
            {
                AutoPlantBA.ViewModel.InstallationViewModel.ManualUninstall = true;
            }
            new MainView { Left = this.Left, Top = this.Top, Height = this.ActualHeight, Width = this.ActualWidth, WindowState = this.WindowState }.Show();
            this.closedFromButton = false;
            this.Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Framework is checked first, so when both framework and modeler are selected the
            // component page comes next. The component tree is built for the samples framework
            // package id read from the localized strings.
            if (AutoPlantBA.ViewModel.InstallationViewModel.CheckFramework)
            {
               AutoPlantBA.ViewModel.InstallationViewModel.TreeView = TreeViewModel.SetTree(AutoPlantBA.GetLocalizedString("STR_SAMPLES_FRAMEWORK_PACKAGEID"));
               new ComponentView { Left = this.Left, Top = this.Top, Height = this.ActualHeight, Width = this.ActualWidth, WindowState = this.WindowState }.Show();
            }
            else if (AutoPlantBA.ViewModel.InstallationViewModel.CheckModeler)
            {
               new ModelerUnitsView { Left = this.Left, Top = this.Top, Height = this.ActualHeight, Width = this.ActualWidth, WindowState = this.WindowState }.Show();
            }
            else{
               new InstallView { Left = this.Left, Top = this.Top, Height = this.ActualHeight, Width = this.ActualWidth, WindowState = this.WindowState }.Show();
            }
            
            this.closedFromButton = false;
            this.Close();
        }

        private void SetupLicenseView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.closedFromButton)
            {
                AutoPlantBA.ViewModel.OnWindowClosing(sender, e);
            }
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();
            // PrintVisual prints the control as it is rendered on screen.
            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintVisual(this.LicenseTextBox, "AutoPlant Eula");
            }
        }
    }
}
