using System;

namespace IHex
{
	//The base class for all HEX lines.  Cannot be created directly as denoted by being protected.
	//Instead the constructors of the derived types must be used.
	internal class HEXLine
	{
		protected string HEXval;
		
		//Returns the record type (the nibble pair following the address of a record) such as 05
		public static IHex.RecordFormat GetType(string HEXval)
		{
			// Characters 7-8 follow the colon, two count digits and four address digits. They are
			// parsed without the hex style, which reads the same for types 00 to 05.
			return (IHex.RecordFormat)(byte.Parse(HEXval.Substring(7, 2)));
		}
		
		//Called by derived constructors, process base level parameters such as checksums and sets the hex value.
		protected HEXLine(string HEXval)
		{
			//Store the hex value for toString.
			this.HEXval = HEXval;
			// The byte count comes from characters 1-2 of the line.
			byte ByteCount = DataLength;

			//Verify the record is the correct length.  ByteCount + spec bytes + : + checksum
			int CorrectLength = 9 + ByteCount * 2 + 2;
			if(HEXval.Length != CorrectLength)
			{
				throw new System.ArgumentException("Specified length " + HEXval.Length + " does not match actual length of " + CorrectLength + ".","HEXLine");
			}

			//Verify checksum
			 byte givenChecksum = byte.Parse(HEXval.Substring(9 + (ByteCount * 2), 2), System.Globalization.NumberStyles.HexNumber);
			// Compared only after the length check, so the checksum substring is known to be in
			// range.
			if(Checksum != givenChecksum)
			{
				throw new System.ArgumentException("HEX Checksum failed for line \n" + HEXval + "\n.  Expected " +  givenChecksum + ", calculated " + Checksum);
			}
		}

		//Set to protected so can't be erroneously created.  Kept the default constructor so it can be used indirectly.
		protected HEXLine() : base()
		{
		}

		//Virtual classes specify default behavior and if not overwritten by a derived type perform the default.
		public virtual void writeTo(System.IO.StreamWriter sw)
		{

		}

		//Performs the checksum caluclation.
		protected byte Checksum
		{

			get
			{
				int calcVal = 0;
				// Sums every byte pair after the colon up to but excluding the last two
				// characters, so HEXval must already end in two checksum digits.
				for(int i = 1/*Skip colon*/; i < this.HEXval.Length - 2/*Skip Checksum Itself*/;i = i+2/*Skip by two as each hex character is one half of a byte*/)
				{
					calcVal = calcVal + byte.Parse(this.HEXval.Substring(i,2),System.Globalization.NumberStyles.HexNumber);  //Note data length is identical to index shortened by 1 colon 2 nibbles/record and the checksum.
				}
				// Two's complement of the low byte: a sum of 0x1E0 gives 0x100 - 0xE0 = 0x20. A
				// sum ending in 0x00 gives 256, which the cast turns into 0.
				return (byte)(256 - (calcVal%256));
			}
		}//End of Checksum function
		
		//Returns record depth (first nibble pair in a record) such as 04
		public byte DataLength
		{
			get
			{
				return byte.Parse(HEXval.Substring(1,2), System.Globalization.NumberStyles.HexNumber);
			}
		}

		//Returns the hex value for print to console or differences.
		override public string ToString()
		{
			return HEXval;
		}
	}	//End of HEXLine

	//Allows you to simply jump the record line to an arbitrary address.
	//Useful for sending multiple file segments as separate file streams and jumping between unrelated file blocks.
	internal class ExtendedLinearAddress : HEXLine
	{
		private int extendedAddress = 0;
	
		//Instantiates an extremly simple one 2 nibble record.  Extracts the twobyte address from the standard hex text input.
		public ExtendedLinearAddress(string HEXval) : base(HEXval)
		{
			byte[] address = new byte[2];
			// The address is stored big-endian: characters 9-10 are the high byte, 11-12 the low
			// byte.
			address[1] = byte.Parse(HEXval.Substring(9, 2), System.Globalization.NumberStyles.HexNumber);
			address[0] = byte.Parse(HEXval.Substring(11, 2), System.Globalization.NumberStyles.HexNumber);
			
			extendedAddress = 0;
			extendedAddress = address[0] | (address[1] <<8);
		}
		
		//Instantiates an extremly simple one 2 nibble record.  Generates a standard hex format two byte record for transmission to the client.
		public ExtendedLinearAddress(int extendedAddress) 
		{
			this.extendedAddress = extendedAddress;

			//My C# ineptitude shows as there's no standard useie.
			System.Text.StringBuilder HEXHE = new System.Text.StringBuilder();
			HEXHE.Append(":");                                                              //Constant Writes Colon Byte Count
			HEXHE.Append("02");
			HEXHE.Append("0000"); //Ignored bytes for ExtendedLinearAddress
			HEXHE.Append("04");
			// "{0,2:X}" pads with a space, which Replace turns into a leading zero; the value must
			// fit in 16 bits or the field gets more than two digits.
			HEXHE.Append(String.Format("{0,2:X}", (extendedAddress >> 8)).Replace(' ','0'));//Extract the first nibble pair specifying our extended address.
			HEXHE.Append(String.Format("{0,2:X}", (extendedAddress & 0x00FF)).Replace(' ','0'));//Extract the second nibble pair specifying our extended address.
			// A placeholder "00" checksum gives HEXval its full length, since Checksum skips the
			// final two characters.
			HEXval = HEXHE.ToString() + "00";
			// Replace here acts on the whole builder and only matters for a single-digit checksum.
			HEXHE.Append(String.Format("{0,2:X}", this.Checksum)).Replace(' ','0');			//Cheating here due to setting HEXval length.
			HEXval = HEXHE.ToString();
		}
		
		//Writes the HEX line to a stream.
		public override void writeTo(System.IO.StreamWriter sw)
		{
			sw.WriteLine(HEXval);
		}
		
		//Returns the extended address as a byte array.
		public byte[] ExtendedAddressArray
		{
			get
			{
				byte[] newBytes = new byte[2];
				// Index 0 holds the high byte, matching the order in the record text.
				newBytes[1] = (byte)(extendedAddress & 0x00FF);
				newBytes[0] = (byte)(extendedAddress >> 8);
		
				return newBytes;
			}
		}

		//Returns the extended address as an int.
		public int ExtendedAddress
		{
			get
			{
				return extendedAddress;
			}
		}
	}   //End of ExtendedLinearAddress

	//Allows you to simply jump the record line to an arbitrary address.
	//Useful for sending multiple file segments as separate file streams and jumping between unrelated file blocks.
	//To simulate the affects extend by 0x10.
	internal class ExtendedSegmentAddress : HEXLine
	{
		private int extendedAddress = 0;
	
		//Instantiates an extremly simple two byte record.  Extracts the two byte address from the standard hex text input.
		public ExtendedSegmentAddress(string HEXval) : base(HEXval)
		{
			byte[] address = new byte[2];
			// Same big-endian layout as the linear record: characters 9-10 are the high byte.
			address[1] = byte.Parse(HEXval.Substring(9, 2), System.Globalization.NumberStyles.HexNumber);
			address[0] = byte.Parse(HEXval.Substring(11, 2), System.Globalization.NumberStyles.HexNumber);
			
			extendedAddress = 0;
			extendedAddress = address[0] | (address[1] <<8);
		}
		
		//Instantiates an extremly simple one 2 nibble record.  Generates a standard hex format two byte record for transmission to the client.
		public ExtendedSegmentAddress(int extendedAddress) 
		{
			this.extendedAddress = extendedAddress;

			//My C# ineptitude shows as there's no standard useie.
			System.Text.StringBuilder HEXHE = new System.Text.StringBuilder();
			HEXHE.Append(":");                                                              //Constant Writes Colon Byte Count
			HEXHE.Append("02");
			HEXHE.Append("0000"); //Ignored bytes for ExtendedSegmentAddress
			// Type 02 marks an extended segment address; HEXFile multiplies its value by 16,
			// whereas type 04 values are multiplied by 65536.
			HEXHE.Append("02");
			HEXHE.Append(String.Format("{0,2:X}", extendedAddress >> 8).Replace(' ','0'));
			HEXHE.Append(String.Format("{0,2:X}", (extendedAddress & 0x00FF)).Replace(' ','0'));//Extract the second nibble pair specifying our extended address.
			HEXval = HEXHE.ToString() + "00";
			HEXHE.Append(String.Format("{0,2:X}", this.Checksum)).Replace(' ','0');			//Cheating here due to setting HEXval length.
			HEXval = HEXHE.ToString();
		}
		
		//Writes the HEX line to a stream.
		public override void writeTo(System.IO.StreamWriter sw)
		{
			sw.WriteLine(HEXval);
		}
		
		//Returns the extended address as a byte array.
		public byte[] ExtendedAddressArray
		{
			get
			{
				byte[] newBytes = new byte[2];
				newBytes[1] = (byte)(extendedAddress & 0x00FF);
				newBytes[0] = (byte)(extendedAddress >> 8);
		
				return newBytes;
			}
		}

		//Returns the extended address as an int.
		public int ExtendedAddress
		{
			get
			{
				return extendedAddress;
			}
		}
	}   //End of ExtendedSegmentAddress
}
