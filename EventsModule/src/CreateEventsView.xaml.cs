/*
 * Edits the Events part of the current IC's XML document. Event bytes are child elements of
 * /IC/Modules/Events, each holding its events as child elements, and both are found by element
 * name. Selecting a byte in the byte list fills the byte form and rebuilds the event list;
 * selecting an event fills the event form. The add and save handlers copy form values into
 * attributes and save the whole document to lib/<DeviceName>_GUI.xml, and an ID can only be set
 * when the item is added. The streaming settings under /IC/Streaming/Events are edited and saved
 * the same way before event generation runs.
 */
using CommonModule;
using CommonModule.DevicePanel;
using Prism.Regions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Xceed.Wpf.Toolkit;

namespace EventsModule
{
    /// <summary>
    /// Interaction logic for CreateEventsView.xaml
    /// </summary>
    public partial class CreateEventsView : UserControl
    {
        public CreateEventsView()
        {
            InitializeComponent();
        }
        private void AddEventByteButton_Click(object sender, RoutedEventArgs e)
        {
            XmlNode EventsNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events");
            // An invalid or taken ID stops the add before anything is created, so the document is
            // left unchanged.
            if (!IsNewID(EventsNode, ByteIDText.Text)) return;
            // The ID text itself becomes the element name, e.g. ID "Status" gives <Status
            // Index="..." Name="..." Draw="true"/>.
            XmlElement eventByte = ICModel.CurrentIC.ICDocument.CreateElement(ByteIDText.Text);
            XmlAttribute indexAtr = ICModel.CurrentIC.ICDocument.CreateAttribute("Index");
            XmlAttribute nameAtr = ICModel.CurrentIC.ICDocument.CreateAttribute("Name");
            nameAtr.Value = ByteNameText.Text;
            indexAtr.Value = ByteIndexText.Text;

            eventByte.Attributes.Append(indexAtr);
            eventByte.Attributes.Append(nameAtr);
            // EventsView reads Draw on every byte, so a new byte is drawn.
            eventByte.SetAttribute("Draw", "true");
            EventsNode.AppendChild(eventByte);
            // The whole in-memory document is written, including any earlier deletions that were
            // not saved yet.
            ICModel.CurrentIC.ICDocument.Save("lib/" + ICModel.CurrentIC.DeviceName + "_GUI.xml");

            // Rebuilding clears ByteList, so the new byte is listed but not selected.
            UpdateByteListBox();
        }

        /// <summary>
        /// The ID becomes the XML element name and a step of the XPath lookups, so it must be a
        /// name without ':' (not empty, not starting with a digit) that its parent does not use
        /// yet; any other ID is refused with a message.
        /// </summary>
        private bool IsNewID(XmlNode parentNode, string id)
        {
            try
            {
                XmlConvert.VerifyNCName(id);
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            // The string indexer returns the first child element with that name, so only direct
            // children are checked; the same ID may still appear under another parent.
            if (parentNode[id] != null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("ID " + id + " is already used", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        private void ByteList_Loaded(object sender, RoutedEventArgs e)
        {
            // UpdateByteListBox clears before filling, so repeated Loaded events do not duplicate
            // items.
            UpdateByteListBox();
            UpdateMainInfo();
        }

        public void UpdateMainInfo()
        {
            // The /IC/Streaming/Events node must exist with AmountOfBytes and Index attributes, or
            // a NullReferenceException is thrown here.
            XmlNode eventsGeneratorNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Streaming/Events");
            AmountOfBytesText.Text = eventsGeneratorNode.Attributes["AmountOfBytes"].Value;
            StreamingIndexText.Text = eventsGeneratorNode.Attributes["Index"].Value;
            
        }

        public void UpdateByteListBox()
        {
            ByteList.Items.Clear();
            XmlNode EventsNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events");
            // Each child node is listed by its Name in document order; items carry only the name,
            // so later handlers find the node again by that name.
            foreach (XmlNode node in EventsNode.ChildNodes)
            {
                ByteList.Items.Add(new ListBoxItem { Content = node.Name });
            }
        }

        private void ByteList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ByteList.SelectedValue != null)
            {
                // SelectedValue is the ListBoxItem itself, whose ToString gives type name, ": "
                // and content, e.g. "System.Windows.Controls.ListBoxItem: Status"; element [1]
                // after splitting on ':' is " Status", trimmed to "Status".
                string eventByte = ByteList.SelectedValue.ToString().Split(':')[1].Trim();

                // The form is filled before the event list is rebuilt; both look the byte up
                // by element name.
                UpdateByteSetupForm(eventByte);

                UpdateEventList(eventByte);
            }
            else
            {
                // A null selection happens after Items.Clear(), for example on a refresh or a
                // delete, so both forms and the event list are emptied.
                ClearByteSetupForm();
                ClearEventInfo();
                EventList.Items.Clear();
            }
        }

        private void UpdateEventList(string selectedByte)
        {
            EventList.Items.Clear();
            // The name is appended as an XPath step, and the first child element with that name is
            // returned.
            XmlNode EventByteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events/" + selectedByte);
            foreach (XmlNode node in EventByteNode.ChildNodes)
            {
                EventList.Items.Add(new ListBoxItem { Content = node.Name });
            }
        }

        private void ClearEventInfo()
        {
            EventIDText.Text = "";
            EventNameText.Text = "";
            EventIndexText.Text = "";
        }

        private void ClearByteSetupForm()
        {
            ByteIDText.Text = "";
            ByteNameText.Text = "";
            ByteIndexText.Text = "";
        }

        private void UpdateByteSetupForm(string ByteName)
        {
            XmlNode EventByteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events/" + ByteName);

            // Name and Index are read as stored; a byte element lacking either attribute throws
            // here.
            ByteIDText.Text = EventByteNode.Name;
            ByteNameText.Text = EventByteNode.Attributes["Name"].Value;
            ByteIndexText.Text = EventByteNode.Attributes["Index"].Value;
        }

        private void ClearEventByteFormButton_Click(object sender, RoutedEventArgs e)
        {
            ClearByteSetupForm();
        }

        //Events
        private void AddEventButton_Click(object sender, RoutedEventArgs e)
        {
            // The new event is always added under the selected byte, so nothing is added without
            // one.
            if (ByteList.SelectedValue == null) return;
            // Same parse of the ListBoxItem text as in ByteList_SelectionChanged.
            string selectedByte = ByteList.SelectedValue.ToString().Split(':')[1].Trim();

            XmlNode EventsByteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events/" + selectedByte);
            if (!IsNewID(EventsByteNode, EventIDText.Text)) return;
            // The event element is named by its ID; its BitIndex may be one bit such as "3", a
            // range such as "2-4", or "byte:bits" such as "5:2-4", as EventLog reads it.
            XmlElement newEvent = ICModel.CurrentIC.ICDocument.CreateElement(EventIDText.Text);
            XmlAttribute bitIndexAtr = ICModel.CurrentIC.ICDocument.CreateAttribute("BitIndex");
            XmlAttribute nameAtr = ICModel.CurrentIC.ICDocument.CreateAttribute("Name");
            XmlAttribute flagsAtr = ICModel.CurrentIC.ICDocument.CreateAttribute("Flags");
            nameAtr.Value = EventNameText.Text;
            bitIndexAtr.Value = EventIndexText.Text;
            flagsAtr.Value = FlagsNamesText.Text;

            newEvent.Attributes.Append(bitIndexAtr);
            newEvent.Attributes.Append(nameAtr);
            newEvent.Attributes.Append(flagsAtr);
            EventsByteNode.AppendChild(newEvent);
            ICModel.CurrentIC.ICDocument.Save("lib/" + ICModel.CurrentIC.DeviceName + "_GUI.xml");

            // Rebuilding the event list drops its selection, and ClearEventForm then empties every
            // event field, FlagsNamesText included.
            UpdateEventList(selectedByte);
            ClearEventForm();
        }

        private void SaveEventButton_Click(object sender, RoutedEventArgs e)
        {
            if (ByteList.SelectedValue == null || EventList.SelectedValue == null) return;
            string selectedByte = ByteList.SelectedValue.ToString().Split(':')[1].Trim();
            string selectedEvent = EventList.SelectedValue.ToString().Split(':')[1].Trim();
            // The ID is the element name and the lookup key, so a changed ID is refused and the
            // text box is set back to the selected name.
            if (EventIDText.Text == selectedEvent)
            {
                XmlNode EventNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events/" + selectedByte + "/" + selectedEvent);
                EventNode.Attributes["Name"].Value = EventNameText.Text;
                EventNode.Attributes["BitIndex"].Value = EventIndexText.Text;
                // Flags is written only when the element already has it; an event without one gets
                // none.
                if (EventNode.Attributes["Flags"] != null)
                {
                    EventNode.Attributes["Flags"].Value = FlagsNamesText.Text;
                }
                ICModel.CurrentIC.ICDocument.Save("lib/" + ICModel.CurrentIC.DeviceName + "_GUI.xml");

            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Not allowed to change ID of Event", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                EventIDText.Text = selectedEvent;
            }
        }

        private void ClearEventFormButton_Click(object sender, RoutedEventArgs e)
        {
            ClearEventForm();
        }

        /// <summary>
        /// Unlike ClearEventInfo, this also empties FlagsNamesText.
        /// </summary>
        public void ClearEventForm()
        {
            EventIDText.Text = "";
            EventNameText.Text = "";
            EventIndexText.Text = "";
            FlagsNamesText.Text = "";
        }

        private void EventList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EventList.SelectedValue != null)
            {
                // The event list is emptied whenever the byte list loses its selection, so a byte
                // is selected here.
                string eventByte = ByteList.SelectedValue.ToString().Split(':')[1].Trim();
                string selectedEvent = EventList.SelectedValue.ToString().Split(':')[1].Trim();

                UpdateEventsInfo(eventByte, selectedEvent);
            }
            else
            {
                ClearEventInfo();
            }
        }

        private void UpdateEventsInfo(string ByteName, string EventName)
        {
            XmlNode eventNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events/" + ByteName + "/" + EventName);

            EventIDText.Text = eventNode.Name;
            EventNameText.Text = eventNode.Attributes["Name"].Value;
            EventIndexText.Text = eventNode.Attributes["BitIndex"].Value;
            // Events without a Flags attribute show an empty field, so the previous event's flags
            // are not left behind.
            if(eventNode.Attributes["Flags"] != null)
            {
                FlagsNamesText.Text = eventNode.Attributes["Flags"].Value ;
            }
            else
            {
                FlagsNamesText.Text = "";
            }
        }

        private void SaveEventByteButton_Click(object sender, RoutedEventArgs e)
        {
            if (ByteList.SelectedValue == null) return;
            string selectedByte = ByteList.SelectedValue.ToString().Split(':')[1].Trim();
            // As for events, the element name is the key, so only Name and Index may change.
            if (ByteIDText.Text == selectedByte)
            {
                XmlNode EventByteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events/" + selectedByte);

                EventByteNode.Attributes["Name"].Value = ByteNameText.Text;
                EventByteNode.Attributes["Index"].Value = ByteIndexText.Text;

                ICModel.CurrentIC.ICDocument.Save("lib/" + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Not allowed to change ID of Event Byte", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                ByteIDText.Text = selectedByte;
            }
        }

        private async void GenerateNewEventsButton_Click(object sender, RoutedEventArgs e)
        {
            XmlNode eventsGeneratorNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Streaming/Events");

            // Form values are stored as typed, and the document is saved before GenerateEvents is
            // called.
            eventsGeneratorNode.Attributes["AmountOfBytes"].Value = AmountOfBytesText.Text;
            eventsGeneratorNode.Attributes["Index"].Value = StreamingIndexText.Text;

            ICModel.CurrentIC.ICDocument.Save("lib/" + ICModel.CurrentIC.DeviceName + "_GUI.xml");

            // The await hands control back to the UI thread for 100 ms between the save and the
            // call.
            await System.Threading.Tasks.Task.Delay(100);
            CreateEventsClass.GenerateEvents();
        }

        private void DeleteByteButton_Click(object sender, RoutedEventArgs e)
        {
            XmlNode EventsNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events");
            if (ByteList.SelectedValue == null) return;
            string selectedByte = ByteList.SelectedValue.ToString().Split(':')[1].Trim();
            // The byte is found by name and removed with all of its event elements.
            XmlNode ByteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events/" + selectedByte);

            // Nothing is saved here; the removal reaches the file with the next handler that saves
            // the document.
            EventsNode.RemoveChild(ByteNode);

            ClearByteSetupForm();
            ClearEventForm();
            // Rebuilding ByteList drops the selection, which empties the event list through
            // ByteList_SelectionChanged.
            UpdateByteListBox();
        }

        private void DeleteEventButton_Click(object sender, RoutedEventArgs e)
        {
            if (ByteList.SelectedValue == null || EventList.SelectedValue == null) return;
            string selectedByte = ByteList.SelectedValue.ToString().Split(':')[1].Trim();
            string selectedEvent = EventList.SelectedValue.ToString().Split(':')[1].Trim();

            XmlNode ByteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events/" + selectedByte);
            XmlNode eventNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Events/" + selectedByte + "/" + selectedEvent);

            // As with byte deletion, the document is not saved here.
            ByteNode.RemoveChild(eventNode);

            ClearEventForm();
            UpdateEventList(selectedByte);
        }
    }
}
