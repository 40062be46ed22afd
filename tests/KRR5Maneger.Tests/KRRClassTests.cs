using System.IO.Ports;
using System.Linq;
using KRR5Class;
using Xunit;
using SynchronizeErrer = KRR5Class.KRRClass.SynchronizeErrer;

namespace KRR5Maneger.Tests
{
    /// <summary>The receiver protocol's rules, on KRRClass with the stand-in's port where one is needed.</summary>
    public class KRRClassTests
    {
        static KRRClass OpenReceiver()
        {
            string port = new ManagedDevices.ManagedDevices().GetComportDeviceNames()
                .First(d => d.Key.StartsWith(Manager.StandIn)).Value;
            var krr = new KRRClass(new SerialPort(port));
            krr.initKrrPort(115200);
            krr.krrPort.Open();
            return krr;
        }

        [Fact]
        public void ReplyWithTheOtherRateGivesReceiveFalse()
        {
            var krr = OpenReceiver();
            try
            {
                Assert.Equal(SynchronizeErrer.TRUE, krr.ReadParameter(115200));
                Assert.Equal(SynchronizeErrer.ReceiveFalse, krr.ReadParameter(1250000));
            }
            finally
            {
                krr.krrPort.Close();
            }
        }

        [Fact]
        public void MissingOrClosedPortIsReportedBeforeAnyExchange()
        {
            // A KRRClass without a port reports ComPortNull; an unopened port reports
            // ComPortNotOpen for both reading and writing.
            Assert.Equal(SynchronizeErrer.ComPortNull, new KRRClass().getKrcData());
            Assert.Equal(SynchronizeErrer.ComPortNotOpen, new KRRClass(new SerialPort()).ReadParameter(115200));
            Assert.Equal(SynchronizeErrer.ComPortNotOpen, new KRRClass(new SerialPort()).setParameter(115200));
        }

        [Fact]
        public void CombinedButtonNeedsBothItsBits()
        {
            var krr = new KRRClass();
            // 0x0001 sets uButton alone; urButton needs 0x0005, both bits, and clearing it clears
            // both.
            krr.buttonAllData = 0x0001;
            Assert.True(krr.uButton);
            Assert.False(krr.urButton);
            krr.buttonAllData = 0x0005;
            Assert.True(krr.urButton);
            krr.urButton = false;
            Assert.Equal(0, krr.buttonAllData);
        }
    }
}
