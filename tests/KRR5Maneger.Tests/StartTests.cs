using System;
using System.Linq;
using System.Windows.Forms;
using AnalogMeter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KRR5Maneger.Tests
{
    public class StartTests
    {
        [Fact]
        public void J1_MainWindowOpensWithMetersAndStatus()
        {
            Manager.RunWindow(manager =>
            {
                Assert.Equal("KRR-6FS Manager ver 1.0.0.0", manager.Form.Text);
                var meters = manager.Find<GroupBox>("analogGroupBox").Controls.OfType<Analogmeter>();
                Assert.Equal(new[] { "PA1", "PA2", "PA3", "PA4" }, meters.Select(m => m.titleName).ToArray());
                Assert.Equal("Please select COM port", manager.Status);
                Assert.Equal("Disconect", manager.Com.Text);
            });
        }

        [Fact]
        public void PortNamesSortInNaturalOrder()
        {
            // '/' sorts before 'C' and 'S' before 'U'. COM02a follows COM2 because 02 and 2
            // compare equal, and then the name with characters left over is the larger.
            string[] names = { "COM10", "/dev/ttyUSB10", "COM2", "/dev/ttyS0", "/dev/ttyUSB9", "COM02a", "COM1" };
            Array.Sort(names, new Extensions.Collections.StringComparer());
            Assert.Equal(new[] { "/dev/ttyS0", "/dev/ttyUSB9", "/dev/ttyUSB10", "COM1", "COM2", "COM02a", "COM10" }, names);
        }
    }
}
