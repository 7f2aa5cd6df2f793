using System;
using System.IO;
using System.Linq;
using System.Text;
using IHex;
using Xunit;
using static IFirmwareUpdate.Tests.TestHelpers;

namespace IFirmwareUpdate.Tests
{
    public class IntelHexTests
    {
        private static HEXFile Read(string text)
        {
            return new HEXFile(new MemoryStream(Encoding.ASCII.GetBytes(text)));
        }

        [Fact]
        public void SmallImageHasTheLengthOfItsData()
        {
            // Eight bytes fill 0 to 7 and two fill 0x10 to 0x11, so the length is 0x12; the gap
            // from 8 to 0x0F reads as 0xFF.
            HEXFile hexFile = Read(Record(0x0000, 0, 1, 2, 3, 4, 5, 6, 7, 8) + Record(0x0010, 0, 9, 10) + ":00000001FF\n");

            Assert.Equal(0x12, hexFile.DataLength);
            Assert.Equal(new byte[] { 7, 8, 0xFF, 0xFF }, hexFile.getDataBlock(6, 4));
        }

        [Fact]
        public void RecordsBehindExtendedAddressesLandAtTheirAddress()
        {
            // The type 4 record gives the upper 16 bits, 0x0001, so data at 0x0010 lands at
            // 0x10010 and the length ends at 0x10012.
            HEXFile linear = Read(Record(0x0000, 4, 0x00, 0x01) + Record(0x0010, 0, 0xAB, 0xCD) + ":00000001FF\n");
            Assert.Equal(new byte[] { 0xAB, 0xCD }, linear.getDataBlock(0x10010, 2));
            Assert.Equal(0x10012, linear.DataLength);

            // A type 2 segment is shifted left four bits: 0x1000 gives 0x10000, plus 0x0004.
            HEXFile segment = Read(Record(0x0000, 2, 0x10, 0x00) + Record(0x0004, 0, 0xEF) + ":00000001FF\n");
            Assert.Equal(new byte[] { 0xEF }, segment.getDataBlock(0x10004, 1));

            // each further extended address makes room up to its own 64 KiB, not that much again on top
            linear = Read(Record(0x0000, 4, 0x00, 0x01) + Record(0x0000, 0, 0x01) + Record(0x0000, 4, 0x00, 0x02) + Record(0x0000, 0, 0x02) + ":00000001FF\n");
            // Upper parts 1 and 2 end the buffer at 0x20000 + 0x10000 = 0x30000.
            Assert.Equal(0x30000, ((byte[])Field(linear, "Data")).Length);
            segment = Read(Record(0x0000, 2, 0x10, 0x00) + Record(0x0000, 0, 0x01) + Record(0x0000, 2, 0x20, 0x00) + Record(0x0000, 0, 0x02) + ":00000001FF\n");
            Assert.Equal(0x30000, ((byte[])Field(segment, "Data")).Length);
            Assert.Equal(new byte[] { 0x01, 0x02 }, new byte[] { segment.getDataBlock(0x10000, 1)[0], segment.getDataBlock(0x20000, 1)[0] });
        }

        [Fact]
        public void RecordWithABadChecksumOrLengthThrows()
        {
            string record = Record(0x0000, 0, 1, 2, 3).TrimEnd('\n');
            // The last two digits are the checksum; for bytes 1, 2, 3 at zero it is F7, so 00 is
            // wrong.
            Assert.Throws<ArgumentException>(() => Read(record.Substring(0, record.Length - 2) + "00\n"));
            // Two extra digits make the record longer than its byte count says.
            Assert.Throws<ArgumentException>(() => Read(record + "00\n"));
        }

        [Fact]
        public void WrittenRecordsReadBackTheSame()
        {
            byte[] data = new byte[40];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(i * 7);
            }
            StringBuilder text = new StringBuilder();
            for (int address = 0; address < data.Length; address += 8)
            {
                text.Append(Record(address, 0, data.Skip(address).Take(8).ToArray()));
            }
            HEXFile hexFile = Read(text + ":00000001FF\n");

            MemoryStream written = new MemoryStream();
            hexFile.AppendToStream(written);
            string[] records = Encoding.ASCII.GetString(written.ToArray()).Trim().Split('\n');
            HEXFile readBack = Read(Encoding.ASCII.GetString(written.ToArray()));

            // Four lines with the end record, though five eight-byte records were read: the writer
            // regroups the bytes rather than keeping the input records.
            Assert.Equal(4, records.Length);
            Assert.Equal(40, readBack.DataLength);
            Assert.Equal(data, readBack.getDataBlock(0, 40));

            // an image past 128 KiB: each 64 KiB lands at its own address
            data = new byte[0x30000];
            for (int i = 0; i < data.Length; i++)
            {
                // Without i >> 16 every 64 KiB block would be alike: at 0x10000, i * 7 is 0x70000,
                // whose low byte is 0, as at 0. A block written at the wrong address would still
                // compare equal.
                data[i] = (byte)(i * 7 + (i >> 16));
            }
            written = new MemoryStream();
            new HEXFile(data).AppendToStream(written);
            Assert.Equal(data, Read(Encoding.ASCII.GetString(written.ToArray())).getDataBlock(0, data.Length));

            // records built from values read back as the same values and record types
            Assert.Equal(0x0801, new ExtendedLinearAddress(new ExtendedLinearAddress(0x0801).ToString()).ExtendedAddress);
            string startSegment = new StartSegmentAddress(new byte[] { 0x12, 0x34, 0x56, 0x78 }, 0, 4, 0).ToString();
            // GetType reads the record type from the text alone.
            Assert.Equal(RecordFormat.StartSegmentAddress, HEXLine.GetType(startSegment));
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, new StartSegmentAddress(startSegment).Data);
        }
    }
}
