/*
 * Builds the main window from its XAML markup in the constructor.
 */
using System.Windows;

namespace Shell
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
