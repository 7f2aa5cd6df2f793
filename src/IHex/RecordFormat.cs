namespace IHex
{
	//Simple enumeration specifying the record types in the IHEX interface.  Change only very, very carefully.
	public enum RecordFormat {DataRecord = 0, EOFRecord = 0x1, ExtendedSegmentAddress = 0x2, StartSegmentAddress = 0x3, ExtendedLinearAddress = 0x4, LinearAddressStart = 0x5};
}
