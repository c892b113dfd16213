/*
 * Shows the event log. Each entry published on the aggregator scrolls the view to the bottom, and
 * the entries held by the EventsModel DataContext can be written to a text file or cleared. The
 * settings tab lists one checkbox per event found under EventsModel.EventsNode, each bound to the
 * DoLog property of a model from eventDict, keyed by byte index and bit index. A select-all box
 * sets every checkbox in that panel.
 */
using CommonModule;
using static CommonModule.EventAg;
using Microsoft.Win32;
using Prism.Events;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;

namespace EventsModule
{
    /// <summary>
    /// Interaction logic for EventLog.xaml
    /// </summary>
    public partial class EventLog : UserControl
    {
        public EventLog()
        {
            InitializeComponent();
           
            // Prism's default thread option calls the handler on the publisher's thread, which is
            // why the handler goes through the dispatcher.
            EventLogEntriesAggregator.GetEvent<PubSubEvent<EventLogEntry>>()
                .Subscribe(AddEventLogEntry);

        }

        public void AddEventLogEntry(EventLogEntry eventLogEntry)
        {
            // Invoke runs the scroll on the UI thread and blocks the caller until it has finished.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ScrollViewer.ScrollToBottom();
            }));
        }

        private void ItemsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void SaveLogButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".txt";
            saveFileDialog.Filter = "Text files (.txt)|*.txt";
            var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Personal is the user's Documents folder; the subfolder only sets where the dialog
            // starts.
            saveFileDialog.InitialDirectory = path + @"\Azoteq\Resources";
            var result = saveFileDialog.ShowDialog();
            string filename = null;
            if (result == true)
            {
                filename = saveFileDialog.FileName;
                // The dialog asks before an existing file is replaced, so the file is emptied
                // first; then each line is appended, the file being opened again for each line.
                File.WriteAllText(filename, string.Empty);
                // DataContext must be an EventsModel; each entry's text goes on its own line, in
                // list order.
                foreach (EventsModel.EventLogEntry entry in (DataContext as EventsModel).EventLogEntries)
                {
                    File.AppendAllText(filename, entry.EventLogEntryText);
                    File.AppendAllText(filename, System.Environment.NewLine);
                }
            }
        }

        private void ClearLogButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as EventsModel).EventLogEntries.Clear();
        }

        private void SettingsTab_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can come more than once, so the list is built anew each time.
            SettingsPanel.Children.Clear();
            foreach (XmlNode eventByte in (DataContext as EventsModel).EventsNode.ChildNodes)
            {
                foreach (XmlNode childNode in eventByte.ChildNodes)
                {
                    CheckBox checkbox = new CheckBox();
                    // Each checkbox is labelled with the event's Name attribute.
                    checkbox.Content = childNode.Attributes["Name"].Value;
                    SettingsPanel.Children.Add(checkbox);
                    // A "byte:bits" form such as "5:2-4" names its own byte, as in EventsView.
                    string byteIndex = eventByte.Attributes["Index"].Value;
                    string bitIndex = childNode.Attributes["BitIndex"].Value;
                    if (bitIndex.Contains(':'))
                    {
                        byteIndex = bitIndex.Split(':')[0];
                        bitIndex = bitIndex.Split(':')[1];
                    }
                    //multiple bits
                    if (bitIndex.Contains('-'))
                    {
                        // For "2-4" the width is 4 - 2 + 1 = 3 bits, so the loop runs 2^3 = 8
                        // times, for i = 0 to 7.
                        int bitLength = int.Parse(bitIndex.Split('-')[1]) - int.Parse(bitIndex.Split('-')[0]) + 1;

                        for(int i =0; i < Math.Pow(2, bitLength); i++)
                        {
                            (DataContext as EventsModel).eventDict.GetEventDict(byteIndex + "-" + bitIndex + "-" + i.ToString());

                            // Each pass binds the same checkbox to the value-0 key, e.g.
                            // "5-2-4-0", so the checkbox ends up bound to that one model.
                            BindData((DataContext as EventsModel).eventDict.GetEventDict(byteIndex + "-" + bitIndex + "-" + "0"), checkbox, "DoLog", CheckBox.IsCheckedProperty);
                        }
                    }
                    //Single Bit events
                    else
                        BindData((DataContext as EventsModel).eventDict.GetEventDict(byteIndex + "-" + bitIndex), checkbox, "DoLog", CheckBox.IsCheckedProperty);
                }
            }
        }
        /// <summary>
        /// Binds the control's dependency property to the named property of Source; IsChecked binds
        /// two-way by default, so clicks write DoLog back to the model.
        /// </summary>
        public void BindData(object Source, Control control, string propToBind, DependencyProperty propToBindTo)
        {

            Binding bindData = new Binding(propToBind);
            bindData.Source = Source;
            bindData.Path = new PropertyPath(propToBind);
            control.SetBinding(propToBindTo, bindData);
        }

        private void SelectAllCheck_Click(object sender, RoutedEventArgs e)
        {
            // Every CheckBox found under SettingsPanel takes the select-all state, and through the
            // bindings this sets DoLog on the bound models.
            if(SelectAllCheck.IsChecked.Value == true)
            {
                foreach (var child in CommonFunctions.FindVisualChildren<CheckBox>(SettingsPanel))
                {
                    child.IsChecked = true;
                }
            }
            else
            {
                foreach (var child in CommonFunctions.FindVisualChildren<CheckBox>(SettingsPanel))
                {
                    child.IsChecked = false;
                }
            }
        }
    }
}
