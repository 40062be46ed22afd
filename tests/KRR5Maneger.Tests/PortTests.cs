using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace KRR5Maneger.Tests
{
    /// <summary>Jobs J2 to J6 through the main window on the stand-in receiver (run inside stubs/krr-device/run).</summary>
    public class PortTests
    {
        [Fact]
        public void J2_ChoosingTheReceiverOpensItReadsTheRateAndPolls()
        {
            Manager.RunWindow(manager =>
            {
                // Choosing the entry alone is expected to open the port, read the rate and start
                // polling.
                manager.Choose(Manager.StandIn);
                // Each entry shows the device name followed by its port path in parentheses.
                Assert.Contains(manager.Com.Items.Cast<string>(), s => s.StartsWith(Manager.StandIn + " (/dev/ttyUSB"));
                Assert.True(manager.Port.IsOpen);
                Assert.Equal("115200bps", manager.Rate);
                Assert.True(Manager.WaitFor(() => manager.Status.StartsWith("ReceiveData:")), manager.Status);

                // Chosen again while polling runs: the worker stops on the port the drop-down
                // closed, but stays busy until the window handles its end.
                manager.Choose(Manager.StandIn, 300);
                // Polling must come back after the drop-down was held open for 300 ms without
                // message handling.
                Assert.True(manager.Port.IsOpen);
                Assert.True(Manager.WaitFor(() => manager.Status.StartsWith("ReceiveData:")), manager.Status);

                // "Disconect" is the drop-down entry that closes the port, spelled as the window
                // shows it.
                manager.Choose("Disconect");
                Assert.False(manager.Port.IsOpen);
                Assert.True(Manager.WaitFor(() => manager.Status == "Com Port don't Open"), manager.Status);
            });
        }

        [Fact]
        public void J3_J4_WrittenRateIsReadBackAndReadNeedsAnOpenPort()
        {
            Manager.RunWindow(manager =>
            {
                manager.Choose(Manager.StandIn);
                // The click writes the rate at once; the status passes through the write message
                // and ends on the polling start message.
                manager.Find<RadioButton>("br1_25MRadioButton").PerformClick();
                Assert.Contains("Write  Bandrate 1.25Mbps ", manager.Statuses);
                Assert.Equal("Get KRR Data START!!", manager.Status);

                // Reading back must show the written rate and also check the matching radio
                // button.
                manager.Find<Button>("brReadButton").PerformClick();
                Assert.Equal("1.25Mbps", manager.Rate);
                Assert.Contains("Read Bandrate 1.25Mbps ", manager.Statuses);
                Assert.True(manager.Find<RadioButton>("br1_25MRadioButton").Checked);

                manager.Find<RadioButton>("br115kRadioButton").PerformClick();
                Assert.Contains("Write Bandrate 115200bps ", manager.Statuses);
                Assert.Equal("115200bps", manager.Rate);

                manager.Choose("Disconect");
                manager.Find<Button>("brReadButton").PerformClick();
                // With the port closed, the read reports on the status line, with a trailing
                // space, and masks the rate.
                Assert.Equal("Com Port don't Open ", manager.Status);
                Assert.Equal("*******", manager.Rate);
            });
        }

        [Fact]
        public void J5_ControllerDataShowsLiveUntilTheReceiverGoesOff()
        {
            Manager.RunWindow(manager =>
            {
                try
                {
                    manager.Choose(Manager.StandIn);
                    Manager.SetState("0105 10 64 100 200");
                    Assert.True(Manager.WaitFor(() => manager.Picture.getButtonData() == 0x0105), manager.Status);
                    Assert.Equal(new[] { 10, 64, 100, 200 }, manager.Meters);
                    Assert.StartsWith("ReceiveData:BF 7F 00 07 3F ", manager.Status);

                    File.Delete(Manager.State);
                    Assert.True(Manager.WaitFor(() => manager.Status == "KRR no receive"), manager.Status);
                    Assert.True(Manager.WaitFor(() => manager.Dialogs.Contains("ERRER")));
                    Assert.False(manager.Port.IsOpen);
                    Assert.Equal(0, manager.Picture.getButtonData());
                    Assert.Equal(new[] { 0, 0, 0, 0 }, manager.Meters);
                }
                finally
                {
                    // Restored even on failure, so later tests find the receiver on.
                    Manager.SetState("0000 0 0 0 0");
                }
            });
        }

        [Fact]
        public void J6_PowerButtonStopsAndClosesThenStartsAgain()
        {
            Manager.RunWindow(manager =>
            {
                manager.Choose(Manager.StandIn);
                Manager.SetState("0001 5 0 0 0");
                Assert.True(Manager.WaitFor(() => manager.Picture.getButtonData() == 0x0001), manager.Status);

                // A click at (200, 200) of the picture is expected to stop polling, close the port
                // and zero the display.
                manager.ClickPicture(200, 200);
                Assert.True(Manager.WaitFor(() => manager.Status == "Stop KRR Data"), manager.Status);
                Assert.False(manager.Port.IsOpen);
                Assert.Equal(0, manager.Picture.getButtonData());
                Assert.Equal(new[] { 0, 0, 0, 0 }, manager.Meters);

                // The same click with the port closed tries to start again and reports the closed
                // port.
                manager.ClickPicture(200, 200);
                Assert.True(Manager.WaitFor(() => manager.Status == "Com Port don't Open"), manager.Status);
                // Clears the buttons so the next test starts from an idle controller.
                Manager.SetState("0000 0 0 0 0");
            });
        }
    }
}
