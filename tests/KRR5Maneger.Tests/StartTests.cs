using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AnalogMeter;
using buttonImage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KRR5Maneger.Tests
{
    public class StartTests
    {
        [Fact]
        public void J1_MainWindowOpensWithMetersAndStatus()
        {
            Manager.Run(() =>
            {
                using (var manager = new Manager())
                {
                    Assert.Equal("KRR-6FS Manager ver 1.0.0.0", manager.Form.Text);
                    var meters = manager.Find<GroupBox>("analogGroupBox").Controls.OfType<Analogmeter>();
                    Assert.Equal(new[] { "PA1", "PA2", "PA3", "PA4" }, meters.Select(m => m.titleName).ToArray());
                    Assert.Equal("Please select COM port", manager.Status);
                    Assert.Equal("Disconect", manager.Com.Text);
                }
            });
        }

        [Fact]
        public void PortNamesSortInNaturalOrder()
        {
            string[] names = { "COM10", "/dev/ttyUSB10", "COM2", "/dev/ttyS0", "/dev/ttyUSB9", "COM02a", "COM1" };
            Array.Sort(names, new Extensions.Collections.StringComparer());
            Assert.Equal(new[] { "/dev/ttyS0", "/dev/ttyUSB9", "/dev/ttyUSB10", "COM1", "COM2", "COM02a", "COM10" }, names);
        }

        [Fact]
        public void ButtonPatternSelectsEveryButtonWhoseBitsAreAllSet()
        {
            Manager.Run(() =>
            {
                var view = new buttonImageViewClass();
                view.setButtonData(0x0009);
                var buttons = (List<oneButtonImageClass>)typeof(buttonImageViewClass)
                    .GetField("buttonImages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
                var selected = buttons.Where(b => b.selectFlag).Select(b => (buttonImageViewClass.ButtonData)b.buttonNum).ToArray();
                Assert.Equal(new[] { buttonImageViewClass.ButtonData.UpButton, buttonImageViewClass.ButtonData.LeftButton,
                    buttonImageViewClass.ButtonData.UpLeftButton }, selected);
                Assert.Equal(0x0009, view.getButtonData());
            });
        }
    }
}
