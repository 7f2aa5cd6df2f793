using System;

namespace IHex
{

	//EOF Representation.  HEX does not allow values to be specified after an EOF.
	internal class EOF : HEXLine
	{
		public EOF(string HEXval) : base(HEXval)
		{
		}
		
		//Constructs a default EOF record as a five byte record since a checksum will always be attached.
		public EOF() : base(":00000001FF") 
		{

		}

		//Writes the EOF Record to a provided stream.
		public override void writeTo(System.IO.StreamWriter sw)
		{
			sw.WriteLine(HEXval);
		}
	}   //End of EOF
	

	//Allows specifying a physical memory record.  Extracts the data start address from the standard hex text input.
	internal class DataRecord : HEXLine
	{
		private int address;
		private byte[] data;
		
		//Instantiates a virtual record.  Extracts the two byte address from the standard hex text input.  Creates a general data array.
		public DataRecord(string HEXval) : base(HEXval) 
		{
			byte[] newAddress = new byte[2];
			newAddress[1] = byte.Parse(HEXval.Substring(3,2), System.Globalization.NumberStyles.HexNumber);
			newAddress[0] = byte.Parse(HEXval.Substring(5,2), System.Globalization.NumberStyles.HexNumber);
			address = newAddress[0] | (newAddress[1] << 8);
			data = new byte[DataLength];
			
			for(int i = 0; i < data.Length*2; i=i+2)
			{
				data[i/2] = byte.Parse(HEXval.Substring(i+9,2), System.Globalization.NumberStyles.HexNumber);
			}  
		}
		
		//Instantiates a virtual record.  Builds the record from a slice of the data array.
		public DataRecord(byte[] Data, long DataStartIndex, long DataEndIndex, long Address) 
		{
			data = new byte[DataEndIndex-DataStartIndex];
			for(long i = 0; i < data.Length; i++)
			{
				data[i] = Data[i+DataStartIndex];
			}
			byte[] newAddress = new byte[2];
			newAddress[1] = (byte)((Address & 0xFF00) >> 8);
			newAddress[0] = (byte)(Address & 0x00FF);
			address = newAddress[0] | (newAddress[1] << 8);

			System.Text.StringBuilder HEXHE = new System.Text.StringBuilder(); //My C# ineptitude shows as there's no standard only a guess.
			HEXHE.Append(":");                                                                  //Constant Writes Colon Byte Count
			HEXHE.Append(String.Format("{0,2:X}", data.Length).Replace(' ','0'));
			HEXHE.Append(String.Format("{0,2:X}", address >> 8).Replace(' ','0'));              //Writes the address first Byte
			HEXHE.Append(String.Format("{0,2:X}", address & 0x00FF).Replace(' ','0'));          //Writed the Address Last Byte
			HEXHE.Append("00");                                                                 //Constant Writes the Record Format
			for(int i = 0; i < data.Length; i++)                                                //Writes the data to a string.
			{
				HEXHE.Append(String.Format("{0,2:X}", data[i]).Replace(' ','0'));
			}
			HEXval = HEXHE.ToString() + "00";                                                   //Have to make sure the string is the right length for the checksum.
			HEXHE.Append(String.Format("{0,2:X}", this.Checksum).Replace(' ','0'));
			HEXval = HEXHE.ToString();
		}//End of Virtual Constructor
		
		//Writes the record to the current position of the stream.
		public override void writeTo(System.IO.StreamWriter sw)
		{
			sw.WriteLine(HEXval);
		}
		
		//Returns the actual value of the data portion in HEX as a byte array.
		public byte[] Data
		{
			get
			{
				return data;
			}
		}
		
		//Returns a two byte array containing the address for a data record.
		//Required since extracting the first/last nibble pair, multiplied push etc is not straightforward from C#.
		public byte[] AddressArray
		{
			get
			{
				byte[] newBytes = new byte[2];
				newBytes[1] = (byte)(address & 0x00FF);
				newBytes[0] = (byte)(address >> 8);
		
				return newBytes;
			}
		}

		//Returns just the Data Address as a standard C# address in decimal.
		public int Address
		{
			get
			{
				return address;
			}
		}
	}   //End of DataRecord



	//Virtual Class Specifying Data Address.  Extracts the data start address from the standard hex text input.
	//Normally this will be overwritten by previous Extended Segment or Linear Addresses.
	//This will normally only be used for situations where jumps need to be segmented but the program is expected to follow the signature.
	internal class StartSegmentAddress : HEXLine
	{
		private int address;
		private byte[] data;
		
		//Instantiates a start segment address record.  Extracts the two byte address from the standard hex text input.  Creates a general data array.
		public StartSegmentAddress(string HEXval) : base(HEXval) 
		{
			byte[] newAddress = new byte[2];
			newAddress[1] = byte.Parse(HEXval.Substring(3,2), System.Globalization.NumberStyles.HexNumber);
			newAddress[0] = byte.Parse(HEXval.Substring(5,2), System.Globalization.NumberStyles.HexNumber);
			address = newAddress[0] | (newAddress[1] << 8);
			data = new byte[DataLength];
			
			for(int i = 0; i < data.Length*2; i=i+2)
			{
				data[i/2] = byte.Parse(HEXval.Substring(i+9,2), System.Globalization.NumberStyles.HexNumber);
			}  
		}

		//Instantiates a virtual record.  Builds the record from a slice of the data array.
		public StartSegmentAddress(byte[] Data, long DataStartIndex, long DataEndIndex, long Address) 
		{
			data = new byte[DataEndIndex-DataStartIndex];
			for(long i = 0; i < data.Length; i++)
			{
				data[i] = Data[i+DataStartIndex];
			}
			byte[] newAddress = new byte[2];
			newAddress[1] = (byte)((Address & 0xFF00) >> 8);
			newAddress[0] = (byte)(Address & 0x00FF);
			address = newAddress[0] | (newAddress[1] << 8);

			System.Text.StringBuilder HEXHE = new System.Text.StringBuilder(); //My C# ineptitude shows as there's no standard only a guess.
			HEXHE.Append(":");                                                                  //Constant Writes Colon Byte Count
			HEXHE.Append(String.Format("{0,2:X}", data.Length).Replace(' ','0'));
			HEXHE.Append(String.Format("{0,2:X}", address >> 8).Replace(' ','0'));              //Writes the address first Byte
			HEXHE.Append(String.Format("{0,2:X}", address & 0x00FF).Replace(' ','0'));          //Writed the Address Last Byte
			HEXHE.Append("03");                                                                 //Constant Writes the Record Format
			for(int i = 0; i < data.Length; i++)                                                //Writes the data to a string.
			{
				HEXHE.Append(String.Format("{0,2:X}", data[i]).Replace(' ','0'));
			}
			HEXval = HEXHE.ToString() + "00";                                                   //Have to make sure the string is the right length for the checksum.
			HEXHE.Append(String.Format("{0,2:X}", this.Checksum).Replace(' ','0'));
			HEXval = HEXHE.ToString();
		}//End of Virtual Constructor
		
		//Writes the HEX line to a stream.
		public override void writeTo(System.IO.StreamWriter sw)
		{
			sw.WriteLine(HEXval);
		}
		
		//Returns the actual value of the data portion in HEX as a byte array.
		public byte[] Data
		{
			get
			{
				return data;
			}
		}
		
		//Returns a two byte array containing the address for a data record.
		//Required since extracting the first/last nibble pair, multiplied push etc is not straightforward from C#.
		public byte[] AddressArray
		{
			get
			{
				byte[] newBytes = new byte[2];
				newBytes[1] = (byte)(address & 0x00FF);
				newBytes[0] = (byte)(address >> 8);
		
				return newBytes;
			}
		}

		//Returns just the Data Address as a standard C# address in decimal.
		public int Address
		{
			get
			{
				return address;
			}
		}
	}   //End of StartSegmentAddress
	

}
