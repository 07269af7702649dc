/*
 * Two-step window that shows instructions, then on Next runs the registry update once, shows its
 * result text and turns Cancel into Close.
 */
using System;
using System.Windows;

namespace AddPrintableCal
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            InfoText.Text = "This utility will add PrintableCal to Microsoft Excel, Word, and PowerPoint under the current user account. " +
                                    "This may be necessary if PrintableCal was installed under a different user account on the current computer." + 
                                    $"{Environment.NewLine}{Environment.NewLine}Please exit all instances of Excel, Word, and PowerPoint. Click Next to continue.";
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // The result message replaces the instructions, and hiding Next means the update
            // cannot be run a second time from this window.
            InfoText.Text = RegistryUpdater.AddPrintableCal();
            NextButton.Visibility = Visibility.Collapsed;
            CancelButton.Content = "Close";
        }

        /// <summary>
        /// The same handler serves as Cancel before the update and as Close after it.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
