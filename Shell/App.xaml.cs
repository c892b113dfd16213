using CommonModule;
using Device;
using EventsModule;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using XYModule;

namespace Shell
{
    /// <summary>
    /// Starts the program: "Shell &lt;device name&gt; &lt;frames file&gt;" loads lib/&lt;device
    /// name&gt;_GUI.xml, shows the modules' views and streams the device's frames into them.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ICModel.CurrentIC = new ICModel(e.Args[0]);
            EventsModule1.AddEventsRegions();
            XYModule.XYModule.AddXYRegions();

            MainWindow = new MainWindow();
            MainWindow.Show();

            foreach (EventsModel eventsModel in EventsModule1.EventsModels)
            {
                eventsModel.EditButtonVisibility = Visibility.Visible;
                eventsModel.StartEvents();
            }
            foreach (XYModel xyModel in XYModule.XYModule.XYModels)
            {
                xyModel.StartXY();
            }

            FrameReplayDevice device = new FrameReplayDevice(e.Args[1]);
            device.FrameReceived += OnFrameReceived;
            device.StreamEnded += () => Dispatcher.Invoke(() =>
            {
                foreach (EventsModel eventsModel in EventsModule1.EventsModels)
                {
                    eventsModel.StopEvents();
                }
            });
            device.Start();
        }

        /// <summary>
        /// Runs on the device's thread. The events bytes are read from /IC/Streaming/Events as each
        /// frame arrives, so a change made in the events editor counts from the next frame.
        /// </summary>
        private void OnFrameReceived(List<byte> frame)
        {
            XmlNode streamingNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Streaming/Events");
            int index = int.Parse(streamingNode.Attributes["Index"].Value);
            int amountOfBytes = int.Parse(streamingNode.Attributes["AmountOfBytes"].Value);

            foreach (EventsModel eventsModel in EventsModule1.EventsModels)
            {
                eventsModel.EventsCollection.Enqueue(frame.GetRange(index, amountOfBytes));
            }
            foreach (XYModel xyModel in XYModule.XYModule.XYModels)
            {
                xyModel.XYValues.Enqueue(frame);
            }
        }
    }
}
