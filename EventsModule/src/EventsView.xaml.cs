/*
 * Builds a grid of event indicators at runtime from the XML node held by the view's EventsModel.
 * Each child section with Draw="true" becomes a titled two-column subgrid of grey rectangles whose
 * Fill is bound to a SingleEventModel's Color. Multi-bit events become their own titled grids or
 * name/value text rows, and sections that are not drawn still get models. Every model is
 * registered in the EventsModel's dictionaries under a "byte-bit" or "byte-bit-flag" key and
 * collected in singleEventModels, and the bound controls follow those models. The constructor
 * takes the next EventsModel slot from the shared EventsModule1 list, builds once, and rebuilds
 * whenever the parameterless PubSubEvent is published; the log and edit windows are hidden instead
 * of closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Data;
using System.Xml;
using EventsModule;
using Prism.Modularity;
using Prism.Ioc;
using Prism.Regions;
using System.ComponentModel;
using static CommonModule.EventAg;
using System.Windows.Threading;

namespace EventsModule
{
    public partial class EventsView : UserControl
    {
        /// <summary>
        /// Static, so one CreateEventsView and one edit window are created with the type and shared
        /// by every EventsView instance in the process.
        /// </summary>
        public static CreateEventsView CreateEventUC = new CreateEventsView();
        /// <summary>
        /// Hosts the shared CreateEventUC. Window_Closing cancels its Closing so it is only hidden
        /// and can be shown again from any view.
        /// </summary>
        public static Window EditEventsWindow = new Window { Title = "Edit Events", Content = CreateEventUC, Height = 500, Width = 500 };
        private bool UserControlLoaded = false;
        /// <summary>
        /// Next free TextGrid row for bottom-placed text. It is reset to 0 on each rebuild and is
        /// also advanced by CreateTextEvents.
        /// </summary>
        private int row_text_counter;
        /// <summary>
        /// Pixel height given to TextRow, 30 per bottom-placed text row, so two such rows make
        /// TextRow 60 px high.
        /// </summary>
        private int row_height;

        public EventsView()
        {
            InitializeComponent();

            // Appends a model whose Events_id is the current counter, and the lines below read it
            // back at index ModelCounter. That holds only while ModelCounter equals the list's
            // count before this add.
            EventsModule1.EventsModels.Add(new EventsModel { Events_id = EventsModule1.ModelCounter });

            // The view and its event log user control share this one model, and the log window
            // hosts that control.
            DataContext = EventsModule1.EventsModels[EventsModule1.ModelCounter];
            EventsModule1.EventsModels[EventsModule1.ModelCounter].EventLogUC.DataContext = EventsModule1.EventsModels[EventsModule1.ModelCounter];
            EventsModule1.EventsModels[EventsModule1.ModelCounter].EventLogWindow.Content = EventsModule1.EventsModels[EventsModule1.ModelCounter].EventLogUC;

            // SetupEvents is called on the model before the counter moves on and before the first
            // build below.
            EventsModule1.EventsModels[EventsModule1.ModelCounter].SetupEvents();

            // Advanced only after this model is wired, so the next view constructed takes the
            // following slot.
            EventsModule1.ModelCounter += 1;
            CreateEventsView();

            // Every publish of the parameterless PubSubEvent on this aggregator rebuilds this view
            // from its own EventsNode, and each view instance subscribes separately.
            EventsEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(() => CreateEventsView());
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // The first Loaded sets the flag, and any later Loaded leaves it true.
            if (!UserControlLoaded)
            {
                UserControlLoaded = true;
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one EventLogWindow_Closing on the
        /// window however often the button is clicked. Show opens the window non-modally.
        /// </summary>
        private void EventLogButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as EventsModel).EventLogWindow.Closing -= EventLogWindow_Closing;
            (DataContext as EventsModel).EventLogWindow.Closing += EventLogWindow_Closing;
            (DataContext as EventsModel).EventLogWindow.Show();
            (DataContext as EventsModel).EventLogWindow.BringIntoView();


        }

        /// <summary>
        /// A closed WPF Window cannot be shown again, so cancelling keeps the same window object
        /// alive for the next Show from EventLogButton_Click.
        /// </summary>
        private void EventLogWindow_Closing(object sender, CancelEventArgs e) //Closing event to stay open when closing the window
        {
            e.Cancel = true;
            (DataContext as EventsModel).EventLogWindow.Hide();
        }

        /// <summary>
        /// Each child of EventsNode is a section with Name, Index and Draw attributes, and each of
        /// its children is an event with Name and BitIndex plus optional DisplayStyle, Placement,
        /// Flags, AmountOfFlags and IsAutoClear. EventsGrid gets one row per drawn section and one
        /// per multi-bit block event. TextGrid gets the bottom-placed text rows.
        /// </summary>
        public void CreateEventsView()
        {

            // Everything built last time is dropped here, the event models that the tick reads
            // too. Only TextRow's height is rewritten further down, and row_height restarts at 0.
            EventsGrid.Children.Clear();
            EventsGrid.RowDefinitions.Clear();
            EventsGrid.ColumnDefinitions.Clear();
            TextGrid.Children.Clear();
            TextGrid.RowDefinitions.Clear();
            (DataContext as EventsModel).singleEventModels.Clear();

            row_height = 0;
            // Restarted so bottom text rows begin again at TextGrid row 0 after the clear above.
            row_text_counter = 0;

            // Matches "true" case-insensitively. A missing attribute yields null through ?. and
            // compares false, which leaves LogButtonVisibility as it was.
            if((DataContext as EventsModel).EventsNode.Attributes["HideLogButton"]?.Value.ToLower() == "true")
            {
                (DataContext as EventsModel).LogButtonVisibility = Visibility.Collapsed;
            }

            // Index of the next EventsGrid row. It is lowered again when an empty section is
            // removed.
            int eventgrid_rows = 0;
            // Row 0 of each section subgrid holds the header, so blocks start at row 1.
            int eventsubgrid_rows = 1;
            int eventsubgrid_columns = 0;
            // Position in the current two-column row. An even value means the next block opens a
            // new row in column 0; an odd value means it fills column 1.
            int block_counter = 0;
            // Cleared only by a multi-bit block or a bottom-placed text row. If it is still set
            // after the loop, TextRow is removed from MainGrid.
            bool deletemaingrid = true;

            foreach (XmlNode elementnode in (DataContext as EventsModel).EventsNode.ChildNodes)
            {

                // Only the exact, case-sensitive value "true" draws the section. Any other value
                // goes to the else branch, which only registers models.
                if (elementnode.Attributes["Draw"].Value == "true")
                {
                    EventsGrid.RowDefinitions.Add(new RowDefinition());
                    Grid eventsubgrid = new Grid();
                    eventsubgrid.SetValue(Grid.RowProperty, eventgrid_rows);
                    // The 20 px header row holds the section title, with its rectangle and text
                    // spanning both columns.
                    eventsubgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Pixel) });

                    Rectangle itemname_rec = new Rectangle()
                    {
                        Fill = (SolidColorBrush)Application.Current.Resources["Color_3"],
                        HorizontalAlignment = HorizontalAlignment.Stretch
                    };

                    TextBlock itemname = new TextBlock
                    {
                        Text = elementnode.Attributes["Name"].Value.ToUpper(),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        FontWeight = FontWeights.Bold,
                        Foreground = Brushes.White
                    };

                    itemname.SetValue(Grid.RowProperty, 0);
                    itemname.SetValue(Grid.ColumnSpanProperty, 2);
                    itemname_rec.SetValue(Grid.RowProperty, 0);
                    itemname_rec.SetValue(Grid.ColumnSpanProperty, 2);

                    eventsubgrid.Children.Add(itemname_rec);
                    eventsubgrid.Children.Add(itemname);

                    // Placed in the EventsGrid row reserved above. Its two star columns split the
                    // width evenly between blocks.
                    EventsGrid.Children.Add(eventsubgrid);
                    eventsubgrid.ColumnDefinitions.Add(new ColumnDefinition());
                    eventsubgrid.ColumnDefinitions.Add(new ColumnDefinition());

                    // Advanced before the events are read, so any multi-bit block grid of this
                    // section lands in the row below the section.
                    eventgrid_rows += 1;
                    // blocks_exist counts this section's single-bit blocks and drives the
                    // end-of-section widening. text_insubgrid records that an in-section text row
                    // was added.
                    int blocks_exist = 0;
                    bool nothing_exists = true;
                    bool text_insubgrid = false;

                    foreach (XmlNode eventbit_node in elementnode.ChildNodes)
                    {
                        String bitindex;
                        String byteindex;
                        // "byte:bit" names a byte other than the section's: "4:2" gives byteindex
                        // "4" and bitindex "2". A plain "2" takes byteindex from the section's
                        // Index attribute.
                        if (eventbit_node.Attributes["BitIndex"].Value.Contains(":")) //Event read is not in main byte
                        {
                            bitindex = eventbit_node.Attributes["BitIndex"].Value.Split(':')[1];
                            byteindex = eventbit_node.Attributes["BitIndex"].Value.Split(':')[0];
                        }
                        else //In main byte
                        {
                            bitindex = eventbit_node.Attributes["BitIndex"].Value;
                            byteindex = elementnode.Attributes["Index"].Value;
                        }

                        // A range such as "0-2" marks a field of several bits; a single number
                        // marks one bit.
                        if (bitindex.Contains("-")) //Event has mutliple bits
                        {
                            // A missing DisplayStyle counts as "block". Values other than block or
                            // text produce neither controls nor models.
                            if ((eventbit_node.Attributes["DisplayStyle"]?.Value.ToLower() ?? "block") == "block")
                            {
                                EventsGrid.RowDefinitions.Add(new RowDefinition());
                                Grid eventnodegrid = new Grid();
                                // Takes the EventsGrid row after the section's, or after a
                                // previous multi-bit block.
                                eventnodegrid.SetValue(Grid.RowProperty, eventgrid_rows);
                                eventnodegrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Pixel) });

                                Rectangle eventnodename_rec = new Rectangle()
                                {
                                    Fill = (SolidColorBrush)Application.Current.Resources["Color_3"],
                                    HorizontalAlignment = HorizontalAlignment.Stretch
                                };

                                TextBlock eventnodename = new TextBlock
                                {
                                    Text = eventbit_node.Attributes["Name"].Value,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    FontWeight = FontWeights.Bold,
                                    Foreground = Brushes.White,
                                    TextWrapping = TextWrapping.WrapWithOverflow
                                };

                                eventnodename.SetValue(Grid.RowProperty, 0);
                                eventnodename.SetValue(Grid.ColumnSpanProperty, 2);
                                eventnodename_rec.SetValue(Grid.RowProperty, 0);
                                eventnodename_rec.SetValue(Grid.ColumnSpanProperty, 2);

                                eventnodegrid.Children.Add(eventnodename_rec);
                                eventnodegrid.Children.Add(eventnodename);

                                EventsGrid.Children.Add(eventnodegrid);
                                eventnodegrid.ColumnDefinitions.Add(new ColumnDefinition());
                                eventnodegrid.ColumnDefinitions.Add(new ColumnDefinition());

                                int eventnodegrid_rows = 1;
                                int eventnodegrid_columns = 0;
                                int counter = 0;

                                // Example: bitindex "0-2" gives numbits 2 - 0 + 1 = 3, so without
                                // AmountOfFlags the amount is 2^3 = 8 flags.
                                int numbits = Int32.Parse(bitindex.Split('-')[1]) - Int32.Parse(bitindex.Split('-')[0]) + 1;
                                int amount = 0;

                                if (eventbit_node.Attributes["AmountOfFlags"] != null)
                                {
                                    // AmountOfFlags replaces the 2^numbits count outright.
                                    amount = Int32.Parse(eventbit_node.Attributes["AmountOfFlags"].Value);
                                }
                                else
                                {
                                    amount = (int)Math.Pow(2, numbits);
                                }
                                    
                                // Each of the amount flags takes its label from the
                                // comma-separated Flags list, so the attribute is required here.
                                if(eventbit_node.Attributes["Flags"] == null)
                                {
                                    throw new Exception("Events: " + elementnode.Name + "/" + eventbit_node.Name + " does not have a 'Flags' attribute. Events with multiple bits requires this.");
                                }


                                // Uses the same two-column scheme as section blocks: flag i goes
                                // to column i % 2 of row 1 + i / 2, and a new row is added for
                                // each even i. For amount 3, flag 0 sits at row 1 col 0, flag 1 at
                                // row 1 col 1, and flag 2 at row 2 col 0.
                                for (int i = 0; i < amount; i++)
                                {
                                    if ((counter+1)%2 != 0)
                                    {
                                        eventnodegrid.RowDefinitions.Add(new RowDefinition());
                                    }
                                    Rectangle node_bit_rep = new Rectangle()
                                    {
                                        Fill= Brushes.LightGray
                                    };

                                    // Probes index i so that a short Flags list fails with a
                                    // message naming the section and event.
                                    try
                                    {
                                        _ = eventbit_node.Attributes["Flags"].Value.Split(',')[i];
                                    }
                                    catch
                                    {
                                        throw new System.Exception("Events: " + elementnode.Name + "/" + eventbit_node.Name + " does not have enough values defined under the 'Flags' attribute");
                                    }
                                    
                                    // BitIndex keeps the whole range text, such as "0-2", on every
                                    // flag model of this field.
                                    SingleEventModel eventModel = new SingleEventModel { Color = Brushes.LightGray, Header = eventbit_node.Attributes["Name"].Value, Name = eventbit_node.Attributes["Flags"].Value.Split(',')[i], BitIndex = eventbit_node.Attributes["BitIndex"].Value, DisplayStyle="block"};

                                    (DataContext as EventsModel).singleEventModels.Add(eventModel); //Add to collection

                                    // Only the exact string "false" changes IsAutoClear. Any other
                                    // value, or no attribute, leaves the model's default.
                                    if (eventbit_node.Attributes["IsAutoClear"]?.Value == "false")
                                    {
                                        eventModel.IsAutoClear = false;
                                    }

                                    Binding binding = new Binding("Color");
                                    binding.Source = eventModel;
                                    binding.Path = new System.Windows.PropertyPath("Color");
                                    // The rectangle's Fill follows the model's Color, so assigning
                                    // Color on the model recolours this flag.
                                    node_bit_rep.SetBinding(Shape.FillProperty, binding);

                                    (DataContext as EventsModel).eventDict.SetEventDict(byteindex + "-" + bitindex + "-" + i, eventModel);

                                    // The line above registers this flag under "byte-range-flag":
                                    // byte "3", bits "0-2" and flag 5 give "3-0-2-5". Int32.Parse
                                    // throws on a non-numeric byte index.
                                    eventModel.ByteIndex = Int32.Parse(byteindex);

                                    TextBlock node_bit_name = new TextBlock
                                    {
                                        Text = eventbit_node.Attributes["Flags"].Value.Split(',')[i],
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        TextWrapping = TextWrapping.WrapWithOverflow
                                    };

                                    node_bit_rep.SetValue(Grid.RowProperty, eventnodegrid_rows);
                                    node_bit_rep.SetValue(Grid.ColumnProperty, eventnodegrid_columns);
                                    node_bit_name.SetValue(Grid.RowProperty, eventnodegrid_rows);
                                    node_bit_name.SetValue(Grid.ColumnProperty, eventnodegrid_columns);

                                    eventnodegrid.Children.Add(node_bit_rep);
                                    eventnodegrid.Children.Add(node_bit_name);

                                    // After filling column 1, move down a row and back to column
                                    // 0; after column 0, move right.
                                    if (counter % 2 > 0)
                                    {
                                        eventnodegrid_rows++;
                                        eventnodegrid_columns--;
                                    }
                                    else
                                    {
                                        eventnodegrid_columns++;
                                    }
                                    counter++;
                                    
                                }

                                // Reserves the next EventsGrid row for whatever follows this
                                // block.
                                eventgrid_rows++;

                                // With an odd amount the last flag sits alone, so its rectangle
                                // and label (the last two children added) span both columns. For
                                // amount 3, flag 2 fills row 2.
                                if (amount % 2 > 0)
                                {
                                    eventnodegrid.Children[eventnodegrid.Children.Count - 1].SetValue(Grid.ColumnSpanProperty, 2);
                                    eventnodegrid.Children[eventnodegrid.Children.Count - 2].SetValue(Grid.ColumnSpanProperty, 2);
                                }

                                // A multi-bit block is placed in EventsGrid, so this counts as
                                // content: TextRow is kept and the section is not removed.
                                deletemaingrid = false;
                                nothing_exists = false;
                            }
                            
                            else if ((eventbit_node.Attributes["DisplayStyle"]?.Value.ToLower() ?? "block") == "text")
                            {
                                // Uses the same width and count rules as the block style.
                                int numbits = Int32.Parse(bitindex.Split('-')[1]) - Int32.Parse(bitindex.Split('-')[0]) + 1;
                                int amount = 0;

                                if (eventbit_node.Attributes["AmountOfFlags"] != null)
                                {
                                    amount = Int32.Parse(eventbit_node.Attributes["AmountOfFlags"].Value);
                                }
                                else
                                {
                                    amount = (int)Math.Pow(2, numbits);
                                }

                                // One model per field holds the displayed text through Value. Its
                                // BitIndex is left unset.
                                MultipleBitEventModel model = new MultipleBitEventModel();
                                model.ByteIndex = Int32.Parse(byteindex);
                                model.DisplayStyle = "text";
                                
                                TextBlock node_text_name = new TextBlock { Margin = new Thickness(2,0,0,0), Text = eventbit_node.Attributes["Name"].Value+" :", VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, FontWeight=FontWeights.Bold };
                                TextBlock node_text_whole_value = new TextBlock { Margin = new Thickness(2, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, TextWrapping= TextWrapping.Wrap};

                                // Placement "bottom" (case-insensitive) puts the row in TextGrid
                                // under the events. Any other value puts it in the current
                                // section's subgrid.
                                if (eventbit_node.Attributes["Placement"]?.Value.ToLower() == "bottom")
                                {
                                    TextGrid.RowDefinitions.Add(new RowDefinition());
                                    // Each bottom row adds 30 px to TextRow, so three rows give 90
                                    // px.
                                    row_height += 30;
                                    TextRow.Height = new GridLength(row_height, GridUnitType.Pixel);
                                    TextGrid.Children.Add(node_text_name);
                                    TextGrid.Children.Add(node_text_whole_value);
                                    node_text_name.SetValue(Grid.RowProperty, row_text_counter);
                                    node_text_whole_value.SetValue(Grid.RowProperty, row_text_counter);
                                    node_text_whole_value.SetValue(Grid.ColumnProperty, 1);
                                    row_text_counter += 1;
                                    deletemaingrid = false;
                                }
                                else
                                {
                                    // An odd block_counter means the last single-bit block sits
                                    // alone in column 0. Its rectangle and label are widened
                                    // across both columns before the text row is added below.
                                    if ((block_counter + 1) % 2 == 0)
                                    {
                                        eventsubgrid.Children[eventsubgrid.Children.Count - 1].SetValue(Grid.ColumnSpanProperty, 2);
                                        eventsubgrid.Children[eventsubgrid.Children.Count - 2].SetValue(Grid.ColumnSpanProperty, 2);
                                    }
                                    // A 30 px row is appended at the end of the subgrid, with the
                                    // name in column 0 and the value in column 1.
                                    eventsubgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                                    eventsubgrid.Children.Add(node_text_name);
                                    eventsubgrid.Children.Add(node_text_whole_value);
                                    node_text_name.SetValue(Grid.RowProperty, eventsubgrid.RowDefinitions.Count - 1);
                                    node_text_whole_value.SetValue(Grid.RowProperty, eventsubgrid.RowDefinitions.Count - 1);
                                    node_text_whole_value.SetValue(Grid.ColumnProperty, 1);
                                    // The next block opens the row below the text row, at column 0.
                                    eventsubgrid_rows = eventsubgrid.RowDefinitions.Count;
                                    eventsubgrid_columns = 0;
                                    // With block_counter back at 0, the next block adds its own
                                    // row definition, which matches the row index set above.
                                    block_counter = 0;
                                    // Once set, this skips the end-of-section widening of a lone
                                    // last block for this section.
                                    text_insubgrid = true;
                                    nothing_exists = false;
                                }

                                // TextBlock does not derive from Control, so this call resolves to
                                // the private TextBlock overload, and the value text follows
                                // model.Value.
                                BindData(model, node_text_whole_value, "Value", TextBlock.TextProperty);
                                (DataContext as EventsModel).multieventDict.SetEventDict(byteindex + "-" + bitindex, model);

                                // The line above registers the field model in multieventDict under
                                // "byte-range", such as "3-0-2". Each flag below still gets a
                                // SingleEventModel under "3-0-2-i", but no control of its own.
                                for(int i=0;i<amount;i++)
                                {
                                    // Flags is split per i here with no probe, so amount must not
                                    // exceed the number of Flags values.
                                    SingleEventModel eventModel = new SingleEventModel { Color = Brushes.LightGray, Header = eventbit_node.Attributes["Name"].Value, Name= eventbit_node.Attributes["Flags"].Value.Split(',')[i], BitIndex = eventbit_node.Attributes["BitIndex"].Value, DisplayStyle = "text" };
                                    if (eventbit_node.Attributes["IsAutoClear"]?.Value == "false")
                                    {
                                        eventModel.IsAutoClear = false;
                                    }
                                    (DataContext as EventsModel).eventDict.SetEventDict(byteindex + "-" + bitindex + "-" + i, eventModel);
                                    (DataContext as EventsModel).singleEventModels.Add(eventModel);
                                    eventModel.ByteIndex = Int32.Parse(byteindex);
                                }
                            }

                        }

                        else //Event is only 1 bit
                        {
                            if ((eventbit_node.Attributes["DisplayStyle"]?.Value.ToLower() ?? "block") == "block")
                            {
                                // A new row is added only for the even-counted block that opens
                                // it.
                                if ((block_counter + 1) % 2 != 0)
                                {
                                    eventsubgrid.RowDefinitions.Add(new RowDefinition());
                                }
                                Rectangle node_rep = new Rectangle()
                                {
                                    Fill = Brushes.LightGray
                                };
                                // Header is not set on single-bit models. ByteIndex and BitIndex
                                // are filled in below.
                                SingleEventModel eventModel = new SingleEventModel { Color = Brushes.LightGray, Name = eventbit_node.Attributes["Name"].Value, DisplayStyle = "block" };

                                (DataContext as EventsModel).singleEventModels.Add(eventModel); //Add to collection

                                if (eventbit_node.Attributes["IsAutoClear"]?.Value == "false")
                                {
                                    eventModel.IsAutoClear = false;
                                }

                                Binding binding = new Binding("Color");
                                binding.Source = eventModel;
                                binding.Path = new System.Windows.PropertyPath("Color");
                                node_rep.SetBinding(Shape.FillProperty, binding);

                                (DataContext as EventsModel).eventDict.SetEventDict(byteindex + "-" + bitindex, eventModel);

                                // The line above registers the block under "byte-bit": for
                                // BitIndex "4:2" the key is "4-2", otherwise it is the section
                                // Index followed by "-" and the bit.
                                eventModel.ByteIndex = Int32.Parse(byteindex);
                                eventModel.BitIndex = bitindex;

                                TextBlock node_name = new TextBlock
                                {
                                    Text = eventbit_node.Attributes["Name"].Value,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    TextWrapping = TextWrapping.Wrap
                                };

                                node_rep.SetValue(Grid.RowProperty, eventsubgrid_rows);
                                node_rep.SetValue(Grid.ColumnProperty, eventsubgrid_columns);
                                node_name.SetValue(Grid.RowProperty, eventsubgrid_rows);
                                node_name.SetValue(Grid.ColumnProperty, eventsubgrid_columns);

                                eventsubgrid.Children.Add(node_rep);
                                eventsubgrid.Children.Add(node_name);

                                // Counted so an odd number of blocks can have its last block
                                // widened after the loop.
                                blocks_exist++;

                                // Blocks, multi-bit blocks and text rows in the section mark it
                                // as non-empty. A section holding none of them is removed after
                                // the loop.
                                nothing_exists = false;

                                // Same step as the multi-bit flags: column 1 wraps to the next
                                // row, column 0 moves right.
                                if (block_counter % 2 > 0)
                                {
                                    eventsubgrid_rows++;
                                    eventsubgrid_columns--;
                                }
                                else
                                {
                                    eventsubgrid_columns++;
                                }
                                block_counter++;
                            }

                            else if ((eventbit_node.Attributes["DisplayStyle"]?.Value.ToLower() ?? "block") == "text")
                            {
                                // A single-bit text model carries both indices from the start. Its
                                // Value is shown in node_value through the binding below.
                                SingleEventModel model = new SingleEventModel { Color=Brushes.LightGray, Name = eventbit_node.Attributes["Name"].Value, DisplayStyle = "text", ByteIndex = Int32.Parse(byteindex), BitIndex = bitindex };
                                TextBlock node_name = new TextBlock { Margin = new Thickness(2, 0, 0, 0), Text = eventbit_node.Attributes["Name"].Value + " :", VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.Bold };
                                TextBlock node_value = new TextBlock { Margin = new Thickness(2, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };

                                if (eventbit_node.Attributes["Placement"]?.Value.ToLower() == "bottom")
                                {
                                    TextGrid.RowDefinitions.Add(new RowDefinition());
                                    row_height += 30;
                                    TextRow.Height = new GridLength(row_height, GridUnitType.Pixel);
                                    TextGrid.Children.Add(node_name);
                                    TextGrid.Children.Add(node_value);
                                    node_name.SetValue(Grid.RowProperty, row_text_counter);
                                    node_value.SetValue(Grid.RowProperty, row_text_counter);
                                    node_value.SetValue(Grid.ColumnProperty, 1);
                                    row_text_counter += 1;
                                    deletemaingrid = false;
                                }
                                else
                                {
                                    // Same lone-block widening as in the multi-bit text case.
                                    if ((block_counter + 1) % 2 == 0)
                                    {
                                        eventsubgrid.Children[eventsubgrid.Children.Count - 1].SetValue(Grid.ColumnSpanProperty, 2);
                                        eventsubgrid.Children[eventsubgrid.Children.Count - 2].SetValue(Grid.ColumnSpanProperty, 2);
                                    }
                                    eventsubgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                                    eventsubgrid.Children.Add(node_name);
                                    eventsubgrid.Children.Add(node_value);
                                    node_name.SetValue(Grid.RowProperty, eventsubgrid.RowDefinitions.Count - 1);
                                    node_value.SetValue(Grid.RowProperty, eventsubgrid.RowDefinitions.Count - 1);
                                    node_value.SetValue(Grid.ColumnProperty, 1);
                                    // The next block opens the row below the text row, at column 0.
                                    eventsubgrid_rows = eventsubgrid.RowDefinitions.Count;
                                    eventsubgrid_columns = 0;
                                    block_counter = 0;
                                    text_insubgrid = true;
                                    nothing_exists = false;
                                }

                                Binding binding = new Binding("Value");
                                binding.Source = model;
                                binding.Path = new System.Windows.PropertyPath("Value");
                                // The value text follows model.Value. The model is then registered
                                // under "byte-bit" like a block.
                                node_value.SetBinding(TextBlock.TextProperty, binding);

                                (DataContext as EventsModel).eventDict.SetEventDict(byteindex + "-" + bitindex, model);
                                (DataContext as EventsModel).singleEventModels.Add(model);
                            }
                        }
                    }

                    // A section with no block, multi-bit block or in-section text row loses its
                    // subgrid and the EventsGrid row added for it. Bottom-placed text does not
                    // count, so a section whose events all go to the bottom is removed while their
                    // TextGrid rows remain.
                    if (nothing_exists)
                    {
                        EventsGrid.Children.Remove(eventsubgrid);
                        EventsGrid.RowDefinitions.RemoveAt(EventsGrid.RowDefinitions.Count - 1);
                        // Lets the next section reuse the freed row index.
                        eventgrid_rows -= 1;
                    }


                    // With an odd count of single-bit blocks and no in-section text, the last
                    // block's rectangle and label span both columns. Three blocks leave block 2
                    // alone on row 2, widened.
                    if (blocks_exist % 2 > 0 && !text_insubgrid)
                    {
                        eventsubgrid.Children[eventsubgrid.Children.Count - 1].SetValue(Grid.ColumnSpanProperty, 2);
                        eventsubgrid.Children[eventsubgrid.Children.Count - 2].SetValue(Grid.ColumnSpanProperty, 2);
                    }

                    // These counters live outside the section loop, so they are reset before the
                    // next section.
                    text_insubgrid = false;
                    eventsubgrid_rows = 1;
                    eventsubgrid_columns = 0;
                    block_counter = 0;
                    
                }
                else
                {
                    // For non-drawn sections, every event gets a model and an eventDict entry but
                    // no control. BitIndex is used as written, so a range such as "0-2" gives one
                    // entry keyed "Index-0-2" with no per-flag entries.
                    foreach (XmlNode eventbit_node in elementnode.ChildNodes)
                    {


                        SingleEventModel eventModel = new SingleEventModel { Color = Brushes.LightGray, Name = eventbit_node.Attributes["Name"].Value};
                        (DataContext as EventsModel).singleEventModels.Add(eventModel);

                        if (eventbit_node.Attributes["BitIndex"].Value.Contains(":"))
                        {
                            (DataContext as EventsModel).eventDict.SetEventDict(eventbit_node.Attributes["BitIndex"].Value.Split(':')[0] + "-" + eventbit_node.Attributes["BitIndex"].Value.Split(':')[1], eventModel);
                            // "4:2" gives the key "4-2", ByteIndex 4 and BitIndex "2".
                            eventModel.ByteIndex = Int32.Parse(eventbit_node.Attributes["BitIndex"].Value.Split(':')[0]);
                            eventModel.BitIndex = eventbit_node.Attributes["BitIndex"].Value.Split(':')[1];
                        }
                        else
                        {
                            (DataContext as EventsModel).eventDict.SetEventDict(elementnode.Attributes["Index"].Value + "-" + eventbit_node.Attributes["BitIndex"].Value, eventModel);
                            eventModel.ByteIndex = Int32.Parse(elementnode.Attributes["Index"].Value);
                            eventModel.BitIndex = eventbit_node.Attributes["BitIndex"].Value;
                        }

                    }
                }
            }

            // TextRow is removed only when no multi-bit block and no bottom text row was placed
            // anywhere in the view.
            if (deletemaingrid)
            {
                MainGrid.RowDefinitions.Remove(TextRow);
            }

        }

        /// <summary>
        /// Binds the control's property to the named source property. The target's default mode
        /// applies, which for TextBlock.Text is one-way from the model.
        /// </summary>
        private void BindData(MultipleBitEventModel Source, TextBlock control, String propToBind, DependencyProperty propToBindTo)
        {
            Binding binding = new Binding();
            binding.Source = Source;
            binding.Path = new System.Windows.PropertyPath(propToBind);
            control.SetBinding(propToBindTo, binding);
        }

        /// <summary>
        /// Removal matches only this instance's delegate, so each view adds at most one
        /// Window_Closing to the shared static window. ShowDialog opens it modally.
        /// </summary>
        private void EditEventsButton_Click(object sender, RoutedEventArgs e)
        {
            EditEventsWindow.Closing -= Window_Closing;
            EditEventsWindow.Closing += Window_Closing;
            EditEventsWindow.ShowDialog();

        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Hides the shared edit window; setting Visibility to Hidden has the same effect as
            // Hide.
            EditEventsWindow.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Adds a 30 px MainGrid row labelled with the node's Name and a colon. It shares
        /// row_text_counter with bottom-placed TextGrid text, so calls here and rebuilds shift each
        /// other's row indices. CreateEventsView does not clear rows added here.
        /// </summary>
        public void CreateTextEvents(XmlNode eventnode, List<SingleEventModel> model)
        {
            MainGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength (30, GridUnitType.Pixel) });
            TextBlock textblock = new TextBlock { Text = eventnode.Attributes["Name"].Value + ":", VerticalAlignment = VerticalAlignment.Center };

            MainGrid.Children.Add(textblock);
            textblock.SetValue(Grid.RowProperty, row_text_counter);

            row_text_counter += 1;
        }


        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Same hide-instead-of-close pattern as the log window, so the shared edit window
            // survives for the next ShowDialog.
            e.Cancel = true;
            EditEventsWindow.Hide();
        }

        /// <summary>
        /// Overload for Control targets, with any object as the source.
        /// </summary>
        public void BindData(Object Source, Control control, String propToBind, DependencyProperty propToBindTo)
        {
            Binding binding = new Binding();
            binding.Source = Source;
            binding.Path = new System.Windows.PropertyPath(propToBind);
            control.SetBinding(propToBindTo, binding);
        }

    }

    /// <summary>
    /// Holds the text Value shown for a multi-bit text-style event, plus its indices and state
    /// flags. Every setter except DisplayStyle raises PropertyChanged with its own name, even when
    /// the value is unchanged, so bound controls refresh on every assignment.
    /// </summary>
    public class MultipleBitEventModel : INotifyPropertyChanged
    {
        private String _value;
        private int _byteindex;
        private int _bitindex;
        private bool _updating;
        private bool _isset;
        private bool _settoclear;
        private bool _isautoclear;
        /// <summary>
        /// DoLog starts true, and the other flags start false.
        /// </summary>
        private bool _dolog = true;
        private String _name;
        private String _header;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Bound to the value TextBlock in CreateEventsView, so each assignment updates the
        /// displayed text.
        /// </summary>
        public String Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }

        public int ByteIndex
        {
            get { return _byteindex; }
            set { _byteindex = value; OnPropertyChanged("ByteIndex"); }
        }

        public int BitIndex
        {
            get { return _bitindex; }
            set { _bitindex = value; OnPropertyChanged("BitIndex"); }
        }

        public bool Updating
        {
            get { return _updating; }
            set { _updating = value; OnPropertyChanged("Updating"); }
        }

        public bool IsSet
        {
            get { return _isset; }
            set { _isset = value; OnPropertyChanged("IsSet"); }
        }

        public bool SetToClear
        {
            get { return _settoclear; }
            set { _settoclear = value; OnPropertyChanged("SetToClear"); }
        }

        public bool IsAutoClear
        {
            get { return _isautoclear; }
            set { _isautoclear = value; OnPropertyChanged("IsAutoClear"); }
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public String Header
        {
            get { return _header; }
            set { _header = value; OnPropertyChanged("Header"); }
        }

        public Boolean DoLog
        {
            get { return _dolog; }
            set { _dolog = value; OnPropertyChanged("DoLog"); }
        }
        /// <summary>
        /// Auto-property with no notification. CreateEventsView sets it to "text" before any
        /// binding, and later changes are not announced to bindings.
        /// </summary>
        public String DisplayStyle { get; set; }

    }

}
