/*
 * Builds a minimal lib/Test_GUI.xml in the working directory and checks three things: that ICModel
 * reads its root attributes, that the four state helpers set CurrentIC's flags and raise
 * PropertyChanged in call order, and that GenerateEvents reaches a subscriber of the shared events
 * aggregator.
 */
using CommonModule;
using CommonModule.DevicePanel;
using Prism.Events;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class ICModelTests
    {
        private static ICModel LoadTestIC()
        {
            Directory.CreateDirectory("lib");
            // The file is rewritten before each load, so each test reads these contents. The root
            // carries the three rates that ICModel parses with int.Parse.
            File.WriteAllText("lib/Test_GUI.xml",
                "<IC EventsRefreshRate=\"100\" EventsDisplayTime=\"500\" XYRefreshRate=\"50\"><Modules/></IC>");
            return new ICModel("Test");
        }

        [Fact]
        public void ICModelLoadsItsDescriptionAndRatesFromTheLibFile()
        {
            ICModel ic = LoadTestIC();

            Assert.Equal("Test", ic.DeviceName);
            Assert.Equal("IC", ic.ICDocument.DocumentElement.Name);
            Assert.Equal(100, ic.EventsRefreshRate);
            Assert.Equal(500, ic.EventsDisplayTime);
            Assert.Equal(50, ic.XYRefreshRate);
        }

        [Fact]
        public void LowPowerAndResetSignalsSetTheCurrentICStateAndNotify()
        {
            // CurrentIC is static, and the helpers act only on it, so this test replaces whatever
            // was stored there before.
            ICModel.CurrentIC = LoadTestIC();
            List<string> changed = new List<string>();
            ICModel.CurrentIC.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            SetLPClass.SetLP();
            SetResetClass.SetReset();
            Assert.True(ICModel.CurrentIC.LowPower);
            Assert.True(ICModel.CurrentIC.Reset);

            ClearLPClass.ClearLP();
            ClearResetClass.ClearReset();
            Assert.False(ICModel.CurrentIC.LowPower);
            Assert.False(ICModel.CurrentIC.Reset);
            // Each setter notifies every time it is assigned, so four calls give four names in
            // call order.
            Assert.Equal(new[] { "LowPower", "Reset", "LowPower", "Reset" }, changed);
        }

        [Fact]
        public void GenerateEventsAsksEveryEventsViewToRebuild()
        {
            int rebuilds = 0;
            // The lambda stays subscribed on the static aggregator after the test, but rebuilds is
            // local, so only this lambda's calls are counted.
            EventAg.EventsEventAggregator.GetEvent<PubSubEvent>().Subscribe(() => rebuilds++);

            CreateEventsClass.GenerateEvents();

            Assert.Equal(1, rebuilds);
        }
    }
}
