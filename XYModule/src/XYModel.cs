/*
 * Builds one XY chart from an XY node of the current IC document and plots values taken from
 * queued byte packets. SetupXYModel reads the node's attributes and creates XYPlotModel with its
 * two axes and one series, so it must run before StartXY, ClearXY, ResetXYAxes or ResetAxisScale.
 * After StartXY, a dispatcher timer drains XYValues on each tick: it pulls X and Y out of each
 * packet at the configured byte indices, can rescale them to the axis maximum, and appends points
 * to whichever series was created. The properties raise PropertyChanged so that a bound view shows
 * the latest readouts and the computed plot size.
 */
using CommonModule;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Xml;

namespace XYModule
{
    public class XYModel:INotifyPropertyChanged
    {
        /// <summary>
        /// Picks the node XY_&lt;id&gt; in SetupXYModel. If no node has that name, the plain XY
        /// node is used instead.
        /// </summary>
        public int XY_id;
        public XmlNode XYNode;
        /// <summary>
        /// Each entry is one raw packet. X and Y are read from it by byte index, so a packet must
        /// be long enough to hold both index ranges, and the DrawFlagIndex byte when that is used.
        /// </summary>
        public ConcurrentQueue<List<byte>> XYValues = new ConcurrentQueue<List<byte>>();

        public Axis yaxis = new LinearAxis();
        public Axis xaxis = new LinearAxis { Position = AxisPosition.Bottom };

        /// <summary>
        /// Set by int.TryParse in SetupXYModel. When the attribute is not a number, TryParse leaves
        /// the field at 0 and the axis limit is not taken from it.
        /// </summary>
        public int XMin;
        public int XMax;
        public int YMin;
        public int YMax;

        /// <summary>
        /// These keep the limits read from the XML, or the full range of the bytes where XMax or
        /// YMax is not a number, so ResetXYAxes can restore them after the user pans or zooms.
        /// </summary>
        public double CurrentXMin;
        public double CurrentXMax;
        public double CurrentYMin;
        public double CurrentYMax;

        private int _linescatterpointsize;
        public int LineScatterPointSize
        {
            get { return _linescatterpointsize; }
            set
            {
                _linescatterpointsize = value;
                OnPropertyChanged(nameof(LineScatterPointSize));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }        

        public bool IsLineSeries
        {
            get;
            set;
        }


        public bool IsScatterSeries
        {
            get;
            set;
        }


        public PlotModel XYPlotModel { get; private set; }    
        public ScatterSeries scatterSeries{ get; set; }
        public LineSeries lineSeries{ get; set; }

        public string IsSignedValue { get; set; }
        public string XStreamingIndex { get; set; }
        public string YStreamingIndex { get; set; }   
        public int UpdateRate
        {
            get;
            set;
        }

        private string _yvalue;
        public string YValue
        {
            get { return _yvalue; }
            set
            {
                _yvalue = value;
                OnPropertyChanged(nameof(YValue));                
            }
        }

        private string _xvalue;
        public string XValue
        {
            get { return _xvalue; }
            set
            {
                _xvalue = value;
                OnPropertyChanged(nameof(XValue));
            }
        }

        private int _plotviewwidth;
        public int PlotViewWidth
        {
            get { return _plotviewwidth; }
            set
            {
                _plotviewwidth = value;
                OnPropertyChanged(nameof(PlotViewWidth));
            }
        }
        private int _plotviewheight;
        public int PlotViewHeight
        {
            get { return _plotviewheight; }
            set
            {
                _plotviewheight = value;
                OnPropertyChanged(nameof(PlotViewHeight));
            }
        }

        private Visibility _linethicknessvisibility;
        public Visibility LineThicknessVisibility
        {
            get { return _linethicknessvisibility; }
            set
            {
                _linethicknessvisibility = value;
                OnPropertyChanged(nameof(LineThicknessVisibility));
            }
        }

        public double PlotViewActualHeight
        {
            get;set;
        }

        /// <summary>
        /// Series colour parsed from ColorRGB as "r,g,b". A missing attribute gives 0,255,0.
        /// </summary>
        byte R;
        byte G;
        byte B;

        public string DrawFlagIndex
        {
            get;
            set;
        }

        public bool DoLookAtFlag
        {
            get;
            set;
        }


        public bool DoLookAtLineBreakValue
        {
            get;
            set;
        }

        public int LineBreakValue
        {
            get;
            set;
        }

        public bool DoScale
        {
            get;
            set;
        }

        public int MaxPoints
        {
            get;
            set;
        }

        /// <summary>
        /// Attributes XIndex, YIndex, XMax and YMax are read without a null check, so the node must
        /// have them. If neither XY_&lt;id&gt; nor XY exists, XYNode stays null and the first
        /// attribute read throws.
        /// </summary>
        public void SetupXYModel()
        {
            XYNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/XY_" + XY_id.ToString());

            if (XYNode == null)
            {
                XYNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/XY");
            }

            XYPlotModel = new PlotModel
            {
                Title = XYNode.Attributes["ChartTitle"]?.Value ?? XYNode.Attributes["Title"]?.Value ?? "XY",
                Subtitle = XYNode.Attributes["Subtitle"]?.Value
            };

            XYPlotModel.Axes.Add(yaxis);            
            XYPlotModel.Axes.Add(xaxis);

            // XIndex holds either a single byte index or an inclusive "first-last" range.
            // CalculateValueFromBytes receives the same string in Dt_Tick.
            XStreamingIndex= XYNode.Attributes["XIndex"].Value;

            // A range "a-b" counts both ends, so "4-5" gives 2. A single index gives 1.
            if(XStreamingIndex.Contains("-"))
            {
                XAmountOfBytes = int.Parse(XStreamingIndex.Split('-')[1]) - int.Parse(XStreamingIndex.Split('-')[0]) + 1;
            }
            else
            {
                XAmountOfBytes = 1;
            }

            YStreamingIndex = XYNode.Attributes["YIndex"].Value;

            if (YStreamingIndex.Contains("-"))
            {
                YAmountOfBytes = int.Parse(YStreamingIndex.Split('-')[1]) - int.Parse(YStreamingIndex.Split('-')[0]) + 1;
            }
            else
            {
                YAmountOfBytes = 1;
            }
            
            // A missing XMin counts as "0". AbsoluteMinimum also stops the user from panning below
            // this value.
            if (int.TryParse(XYNode.Attributes["XMin"]?.Value ?? "0", out XMin)) 
            {   
                xaxis.Minimum = XMin;
                xaxis.AbsoluteMinimum = XMin;

                CurrentXMin = XMin;
            }

            // When XMax is not a number, the axis spans the full unsigned range of the X bytes.
            // For example, XIndex "4-6" gives 3 bytes and 256^3 - 1 = 16777215. AbsoluteMaximum is
            // left unset in that case.
            if (int.TryParse( XYNode.Attributes["XMax"].Value, out XMax))
            {
                xaxis.Maximum = XMax;
                xaxis.AbsoluteMaximum = XMax;

                CurrentXMax = XMax;
            }
            else if (XAmountOfBytes == 1)
            {
                xaxis.Maximum = 255;
                CurrentXMax = xaxis.Maximum;
            }
            else
            {
                xaxis.Maximum = Math.Pow(256, XAmountOfBytes) - 1;
                CurrentXMax = xaxis.Maximum;
            }

            if (int.TryParse(XYNode.Attributes["YMin"]?.Value ?? "0",out YMin))
            {                
                yaxis.Minimum = YMin;
                yaxis.AbsoluteMinimum = YMin;

                CurrentYMin = YMin;
            }

            // Same rule as for X. Whether the maximum comes from YMax or from the byte range also
            // decides how ScaleXY maps Y.
            if (int.TryParse(XYNode.Attributes["YMax"].Value, out YMax))
            {
               
                yaxis.Maximum = YMax;
                yaxis.AbsoluteMaximum = YMax;

                CurrentYMax = YMax;
            }
            else if (YAmountOfBytes == 1) 
            {
                yaxis.Maximum = 255;
                CurrentYMax = yaxis.Maximum;
            }
            else
            {
                yaxis.Maximum = Math.Pow(256, YAmountOfBytes) - 1;
                CurrentYMax = yaxis.Maximum;
            }

            R = (byte)int.Parse(XYNode.Attributes["ColorRGB"]?.Value.Split(',')[0] ?? "0");
            G = (byte)int.Parse(XYNode.Attributes["ColorRGB"]?.Value.Split(',')[1] ?? "255");
            B = (byte)int.Parse(XYNode.Attributes["ColorRGB"]?.Value.Split(',')[2] ?? "0");

            // The Style comparison ignores case, and a missing Style counts as lineseries. Any
            // other value creates neither series, so both flags stay false and Dt_Tick only
            // updates the XValue and YValue readouts.
            if ((XYNode.Attributes["Style"]?.Value ?? "lineseries").ToLower() == "scatterseries")
            {
                scatterSeries = new ScatterSeries
                {
                    MarkerFill = OxyColor.FromRgb(R, G, B)
                };

                XYPlotModel.Series.Add(scatterSeries);
                IsScatterSeries = true;
            }
            else if((XYNode.Attributes["Style"]?.Value ?? "lineseries").ToLower() == "lineseries")
            {
                lineSeries = new LineSeries
                {
                    Color = OxyColor.FromRgb(R, G, B)
                };
                XYPlotModel.Series.Add(lineSeries);
                IsLineSeries = true;
            }

            // Kept as a string because it is passed straight to CalculateValueFromBytes.
            IsSignedValue = XYNode.Attributes["SignedValue"]?.Value ?? "false";

            // Only "true" in any letter case turns scaling on. A missing attribute turns it off.
            if( XYNode.Attributes["Scale"]?.Value.ToLower() == "true")
            {
                DoScale = true;
            }
            else
            {
                DoScale = false;
            }

            // DrawFlagIndex has the form "byte-bit". Dt_Tick uses it for line series only, to
            // decide whether a packet is drawn.
            if (XYNode.Attributes["DrawFlagIndex"]?.Value != null)
            {
                DrawFlagIndex = XYNode.Attributes["DrawFlagIndex"].Value;
                DoLookAtFlag = true;
            }
            else
            {
                DoLookAtFlag = false;
            }

            // A value of 0, the default, turns off the trimming in Dt_Tick.
            MaxPoints = int.Parse(XYNode.Attributes["MaxPoints"]?.Value ?? "0");

            if (XYNode.Attributes["LineThicknessVisible"]?.Value.ToLower() == "true")
            {
                LineThicknessVisibility = Visibility.Visible;
            }
            else
            {
                LineThicknessVisibility = Visibility.Collapsed;
            }

            // Default size of 2. In Dt_Tick this becomes the marker size of each new scatter
            // point.
            if(XYNode.Attributes["LineThickness"]?.Value != null)
            {
                LineScatterPointSize = int.Parse(XYNode.Attributes["LineThickness"].Value);
            }
            else
            {
                LineScatterPointSize = 2;
            }

            if(XYNode.Attributes["VisiblePoints"] != null)
            {
                VisiblePoints = int.Parse(XYNode.Attributes["VisiblePoints"].Value);
            }
        }

        /// <summary>
        /// The Tick handler runs on the dispatcher thread, so series points and bound properties
        /// are only changed on that thread.
        /// </summary>
        public DispatcherTimer dt = new DispatcherTimer();
        bool LineBreak;
        int X;
        int Y;
        public void StartXY()
        {
            dt.Tick += new EventHandler(Dt_Tick);
            // The interval is XYRefreshRate milliseconds.
            dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.XYRefreshRate);
            dt.Start();
        }

        private void Dt_Tick(object sender, EventArgs e)
        {
            // Only the number of packets queued at the start of the tick is drained. Packets added
            // meanwhile wait for the next tick, so one tick cannot loop forever.
            int count = XYValues.Count;

            if (count != 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (XYValues.TryDequeue(out List<byte> values))
                    {
                        // Both values are decoded as little-endian, with sign handling chosen by
                        // IsSignedValue.
                        X = CommonFunctions.CalculateValueFromBytes(values, XStreamingIndex, IsSignedValue,"little");
                        Y = CommonFunctions.CalculateValueFromBytes(values, YStreamingIndex, IsSignedValue,"little");

                        // The list comes back as [x, y] from ScaleXY.
                        if (DoScale)
                        {
                            List<int> scaledValues = ScaleXY(X, XAmountOfBytes, Y, YAmountOfBytes);
                            X = scaledValues[0];
                            Y = scaledValues[1];
                        }

                        XValue = X.ToString();
                        YValue = Y.ToString();

                        if (IsScatterSeries)
                        {
                            // Scatter points skip the flag check and the MaxPoints trimming.
                            scatterSeries.Points.Add(new ScatterPoint(X, Y) { Size = LineScatterPointSize});
                             
                            XYPlotModel.InvalidatePlot(true);
                        }
                        else if (IsLineSeries)
                        {
                            // With DoLookAtFlag set, the point is drawn only when the flag bit is
                            // set in the packet. For example, "3-0" tests bit 0 of values[3] as
                            // IsBitSet numbers bits. A packet without the bit set falls through to
                            // the break branch below.
                            if ((DoLookAtFlag && CommonFunctions.IsBitSet(values[int.Parse(DrawFlagIndex.Split('-')[0])], int.Parse(DrawFlagIndex.Split('-')[1]))) || !DoLookAtFlag)
                            {
                                // A packet with X and Y both equal to 65535 marks a break. A NaN
                                // point makes OxyPlot leave a gap in the line. LineBreak ensures
                                // that only one NaN is added for a run of such packets, and the
                                // next real point clears it.
                                if (DoLookAtLineBreakValue && X == 65535 && Y == 65535)
                                {
                                    if (!LineBreak)
                                    {
                                        lineSeries.Points.Add(new DataPoint(double.NaN, double.NaN));
                                        LineBreak = true;
                                    }
                                }
                                else
                                {
                                    lineSeries.Points.Add(new DataPoint(X, Y));
                                    LineBreak = false;
                                }
                            }
                            else
                            {
                                if (!LineBreak)
                                {
                                    lineSeries.Points.Add(new DataPoint(double.NaN, double.NaN));
                                    LineBreak = true;
                                }
                            }                            

                            // Removes the oldest points so that at most MaxPoints remain, NaN gap
                            // points included. For example, with MaxPoints 1000 and 1003 points,
                            // the first 3 are removed.
                            if (lineSeries.Points.Count > 0 && MaxPoints > 0 && lineSeries.Points.Count > MaxPoints)
                            {
                                lineSeries.Points.RemoveRange(0, lineSeries.Points.Count - MaxPoints);
                            }

                            // Any exception from the redraw is swallowed, so the remaining packets
                            // of this tick are still processed.
                            try
                            {
                                XYPlotModel.InvalidatePlot(true);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a raw value onto 0..axis maximum from the full range of its bytes (255 for one
        /// byte, 65535 for two, and so on). Returns [x, y] in that order, because Dt_Tick reads
        /// index 0 as X and index 1 as Y.
        /// </summary>
        public List<int> ScaleXY(int x, int xamountofbytes, int y, int yamountofbytes)
        {
            List<int> results = new List<int>();

            decimal newXValue = 0;
            decimal newYValue = 0;

            if (xamountofbytes == 1)
            {
                // One byte. With x = 128 and an axis maximum of 100: 128 / 255 * 100 = 50.196,
                // which rounds to 50. Math.Round on decimal rounds midpoints to even.
                newXValue = Math.Round( (decimal)x / 255 * (decimal)xaxis.Maximum);
                results.Add((int)newXValue);
            }
            else
            {
                // Multi-byte. With two bytes, x = 32768 and an axis maximum of 1000: 32768 / 65535
                // * 1000 = 500.0076, which gives 500. When XMax was not a number, the axis maximum
                // equals the byte range, so the value comes back unchanged.
                newXValue = Math.Round( (decimal)x / ((decimal)Math.Pow(256, xamountofbytes) - 1) * (decimal)xaxis.Maximum);
                results.Add((int)newXValue);
            }
            
            if( yamountofbytes == 1 )
            {
                newYValue = Math.Round((decimal)y / 255 * (decimal)yaxis.Maximum);
                results.Add((int)newYValue);
            }
            else
            {
                newYValue = Math.Round((decimal)y / ((decimal)Math.Pow(256, yamountofbytes) - 1) * (decimal)yaxis.Maximum);
                results.Add((int)newYValue);
            }

            return results;

        }


        public int XAmountOfBytes { get; set; }
        public int YAmountOfBytes { get; set; }

        public int VisiblePoints;
        public bool IsTreeReferenced;

        /// <summary>
        /// Only the plotted points and the readouts are cleared. Packets still in XYValues are
        /// plotted on the next tick.
        /// </summary>
        public void ClearXY()
        {
            if (IsScatterSeries)
            {
                scatterSeries.Points.Clear();
            }
            
            if(IsLineSeries)
            {
                lineSeries.Points.Clear();
            }

            XValue = "0";
            YValue = "0";

            XYPlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Restores the limits saved by SetupXYModel. Axis.Reset then drops the user's pan and zoom
        /// so the next redraw uses these limits.
        /// </summary>
        public void ResetXYAxes()
        {
             xaxis.Minimum = CurrentXMin;
             xaxis.Maximum = CurrentXMax;
             yaxis.Minimum = CurrentYMin;
             yaxis.Maximum = CurrentYMax;
            
            xaxis.Reset();
            yaxis.Reset();

            XYPlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Sizes the plot so that its width-to-height ratio equals xaxis.Maximum / yaxis.Maximum,
        /// filling the limiting dimension. Minimums are ignored. With both maximums at 255 the
        /// scale is 1. A 600x400 area (1.5 &gt; 1) gives 400x400. A 300x400 area gives 290x290,
        /// with 10 taken off the width first.
        /// </summary>
        public void ResetAxisScale(double actualHeight, double actualWidth)
        {
            double scale = xaxis.Maximum / yaxis.Maximum;
            if (actualWidth / actualHeight > scale)
            {
                PlotViewWidth = (int)Math.Round(actualHeight * scale);
                PlotViewHeight = (int)actualHeight;
            }
            else
            {
                PlotViewWidth = (int)(actualWidth - 10);
                PlotViewHeight = (int)Math.Round((actualWidth - 10) / scale);
            }
        }
    }

}
