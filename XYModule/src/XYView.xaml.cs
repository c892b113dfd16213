/*
 * View for one XY chart. Its constructor appends a new XYModel with the next counter value as its
 * id, sets that model up and uses it as the DataContext. The button, double-click and size
 * handlers pass clear, axis-reset and resize requests on to that model.
 */
using OxyPlot;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace XYModule
{
    /// <summary>
    /// Interaction logic for XYView.xaml
    /// </summary>
    public partial class XYView : UserControl
    {
        public XYView()
        {
            InitializeComponent();

            // The new model's index in XYModels is ModelCounter, so list positions and the counter
            // must stay in step. The counter is only incremented after setup, which lets the id
            // select node XY_<n>.
            XYModule.XYModels.Add(new XYModel
            {
                XY_id = XYModule.ModelCounter,                
            });

            XYModule.XYModels[XYModule.ModelCounter].SetupXYModel();
            this.DataContext = XYModule.XYModels[XYModule.ModelCounter];
            XYModule.ModelCounter++;
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as XYModel).ClearXY();
        }

        private void XyPlotView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as XYModel).ResetXYAxes();
        }

        /// <summary>
        /// Sizing uses the grid row height and the column width rather than the event's sizes. The
        /// Loaded handler below makes the same call to size the plot the first time.
        /// </summary>
        private void XyPlotView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double actualH = PlotRow.ActualHeight;
            double actualW = PlotColumn.ActualWidth;

            (this.DataContext as XYModel).ResetAxisScale(actualH, actualW);
        }

        private void xyPlotView_Loaded(object sender, RoutedEventArgs e)
        {
            double actualH = PlotRow.ActualHeight;
            double actualW = PlotColumn.ActualWidth;

            (this.DataContext as XYModel).ResetAxisScale(actualH, actualW);
        }
    }
}
