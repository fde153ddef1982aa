using System;
using BRIVETEC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpticalWindowAdjuster.Tests
{
    public sealed class ConnectionTests : IDisposable
    {
        private readonly SensorStandIn sensor = new SensorStandIn("/dev/ttyACM90");
        private readonly FormDouble form = new FormDouble();

        public ConnectionTests()
        {
            // The created object is not kept; the tests reach it only through the callbacks it
            // assigns on the form.
            new BRIVETEC.OpticalWindowAdjuster(form);
        }

        public void Dispose() => sensor.Dispose();

        [Fact]
        public void SearchListsTheSensorPort()
        {
            Assert.Contains(sensor.Port, form.SearchSerialPortsCallback());
        }

        [Fact]
        public void ConnectToTheSensorEntersConnectedAndStoresTheFpgaVersion()
        {
            Assert.True(form.ConnectCallback(sensor.Port));

            Assert.True(form.IsConnectedState);
            Assert.True(form.Logged(NoticeLevel.Info, "Connected."));
            Assert.Equal(FPGAVersions.Ver_211A, VersionConfig.Instance.FPGAInfo);
        }

        [Fact]
        public void ConnectWithoutAPortIsRefusedAndStaysDisconnected()
        {
            Assert.False(form.ConnectCallback(""));

            Assert.True(form.IsDisconnectedState);
            Assert.True(form.Logged(NoticeLevel.Error, "Failed to connect sensor."));
        }

        [Fact]
        public void DisconnectSignsOffAndClosesThePort()
        {
            form.ConnectCallback(sensor.Port);

            form.DisconnectCallback();

            // Disconnect sends #PE to the sensor and closes the link, so a text command sent
            // afterwards reports DisconnectError.
            Assert.True(sensor.Received("#PEFFFF"));
            Assert.True(form.IsDisconnectedState);
            Assert.Equal(BRIVETEC.Command.CommunicationStatus.DisconnectError, BRIVETEC.Command.SharpIN.Send().CommunicationStatus);
        }
    }
}
