using System;
using System.IO;
using Telnonia;
using Xunit;
using static IFirmwareUpdate.Tests.TestHelpers;

namespace IFirmwareUpdate.Tests
{
    public class FirmwareFileTests
    {
        [Fact]
        public void FileGivesEachDevicesNameVersionsWarningAndSize()
        {
            // The text is encrypted first because the constructor reads only the program's
            // encrypted file format.
            IW_FirmwareFile firmwareFile = new IW_FirmwareFile(WriteFirmwareFile(FIRMWARE_TEXT));

            Assert.Equal(new int[] { 1, 3 }, new int[] { firmwareFile.FileVersionMajor, firmwareFile.FileVersionMinor });
            // CreateProductID gives the key that the file's "CA0001" line is stored under, the
            // same key used as text below.
            IW_Device dimmer = firmwareFile.Devices[IW_Device.CreateProductID(0x0005, 0x4341, 0x0001)];
            Assert.Equal("InTouch Dimmer", dimmer.Name);
            Assert.Equal(new int[] { 1, 10 }, new int[] { dimmer.VersionMajor, dimmer.VersionMinor });
            Assert.Equal(String.Empty, dimmer.WarningString);
            // 20 bytes: sixteen at 0x0000 and four at 0x0010.
            Assert.Equal(20, dimmer.FirmwareSize);
            IW_Device switchDevice = firmwareFile.Devices["CA0002"];
            Assert.Equal("Unplug the load first.", switchDevice.WarningString);
            // 40 bytes: the switch's eight bytes sit at 0x0020 to 0x0027, so its image runs from
            // zero to 0x28.
            Assert.Equal(40, switchDevice.FirmwareSize);
        }

        [Fact]
        public void CorruptStreamIsNotValid()
        {
            // Assert.Throws matches the exact type, so this needs a plain Exception, not a
            // subclass.
            Exception exception = Assert.Throws<Exception>(() => new IW_FirmwareFile(new MemoryStream(new byte[] { 1, 2, 3, 4, 5 })));
            Assert.Equal("The specified file or stream is not valid.", exception.Message);
        }
    }
}
