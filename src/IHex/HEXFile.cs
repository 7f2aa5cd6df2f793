namespace IHex
{
	///<summary>
	/// Provides the ability load IHEX IntelHex files into memory.  Once loaded it enables the ability to sub-divide the hex file into a
	/// group of 16Byte byte, extended segment and extended linear record groups.
	/// </summary>
	public class HEXFile{
		#region Private members
		private byte[] Data;
		/// <summary>
		/// Holds one past the highest byte written by a data record, not the array size; the array
		/// is usually larger.
		/// </summary>
		private long dataLength;
		private long applicationBaseAddress;
		#endregion

		#region Constructors and Destructors
		///<summary>
		/// The constructor requires the specification of a valid IHEX file.
		///
		///</summary>
		///<param name="fileLoc">
		/// A valid IHEX file location at which the target file can be opened.
		///</param>
		public HEXFile(string fileLoc)
		{
			// The file is closed when readFromStream disposes its reader.
			readFromStream(new System.IO.FileStream( fileLoc, System.IO.FileMode.Open));
		}

		///<summary>
		/// The constructor requires the specification of an existing streamed valid HEX file.
		///
		/// Useful when you can dish out a handle to a file opened on another machine over a FTP
		/// stream, stuff it into a memory stream and then send it off to the HEX File for parsing.
		///
		///</summary>
		///<param name="stream">
		/// A stream holding a valid IHEX file.
		///</param>
		public HEXFile(System.IO.Stream stream)
		{
			readFromStream(stream);
		}

		///<summary>
		/// The constructor requires a byte array of data.
		///
		///</summary>
		///<param name="Data">
		/// A valid IHEX byte array to create a valid HEXFile from.
		///</param>
		public HEXFile(byte[] Data)
		{
			// Copies the bytes as they are, without parsing records, so DataLength equals the
			// array length.
			InitDataArray(Data.Length);  //What a significantly poor method name...
			for(long i = 0; i < Data.Length; i++)
			{
				this.Data[i] = Data[i];
			}
		}
		#endregion
		
		#region Private Members
		
		///<summary>
		/// Prepares the internal data instance with all default values initiated to 0xFF.
		///
		///</summary>
		private void InitDataArray(long dataLength)
		{
			this.dataLength = dataLength; //Cache the size.
			Data = new byte[dataLength];
			for(long i = 0; i < Data.Length; i++)
			{
				// 0xFF marks bytes no record wrote, the same value getDataBlock pads with.
				Data[i] = 0xFF;
			}
		}

		///<summary>
		/// Reads a hex stream into the Data array.  Rumor has it can deal with Extended Segments and it's worse cousing extended linear addressing.  
		///
		///</summary>
		///<param name="stream">A stream to be read from.</param>
		private void readFromStream(System.IO.Stream stream)
		{
			InitDataArray(0x10000); //Cache the size.
			// From here dataLength tracks the highest end address written, so an empty stream
			// leaves it at zero.
			dataLength = 0; //Reset the length to 0 to make sure we get the right size.
			string scratch;
			System.IO.StreamReader file = new System.IO.StreamReader(stream);
			
			ExtendedSegmentAddress instanceExtended = new ExtendedSegmentAddress(0x0);
			ExtendedLinearAddress instanceLinear = new ExtendedLinearAddress(0x0);
			DataRecord instanceData;
			EOF instanceEOF = null;
			
			// Disposing the reader also closes the stream, including one handed to the Stream
			// constructor.
			using(file)
			{
				// Reading stops at the first EOF record; any later lines are never parsed.
				while((scratch = file.ReadLine()) != null && instanceEOF == null)
				{
					
					//Processes a single record.
					switch(IHex.HEXLine.GetType(scratch))
					{
						case RecordFormat.DataRecord:
							instanceData = new DataRecord(scratch);
							// Segment bases count in 16-byte units and linear bases in 64K units.
							// For example, segment 0x1000 with record address 0x0020 gives
							// 0x10020, and linear 0x0001 gives the same base 0x10000.
							long putAddress = instanceData.Address  + (instanceExtended.ExtendedAddress << 4) + (instanceLinear.ExtendedAddress << 16);
							// The array grows only on extended address records, so each record
							// must fit below the current array end.
							for(int i = 0; i < instanceData.Data.Length; i++)
							{
								Data[putAddress + i] = instanceData.Data[i];
							}
							// Only ever raised, so records that arrive out of order keep the
							// largest end.
							if(!(dataLength >= putAddress + instanceData.Data.Length))
							{
								dataLength = putAddress + instanceData.Data.Length;
							}
							break;
						case RecordFormat.ExtendedSegmentAddress:
							instanceExtended = new ExtendedSegmentAddress(scratch);
							// Grows the array so a full 64K window above the new base fits; for
							// example, segment 0x2000 needs 0x30000 bytes. Old bytes are kept and
							// the new tail is filled with 0xFF.
							if(!(((instanceExtended.ExtendedAddress << 4) + 0x10000) <= Data.Length))
							{
								byte[] scratchX = new byte[Data.Length];
								Data.CopyTo(scratchX,0);
								Data = new byte[(instanceExtended.ExtendedAddress << 4) + 0x10000];
								scratchX.CopyTo(Data,0);
								for(long i = scratchX.Length; i < Data.Length;i++)
								{
									Data[i] = 0xFF;
								}
							}
							break;
						case RecordFormat.ExtendedLinearAddress:
							instanceLinear = new ExtendedLinearAddress(scratch);
							if(!(((instanceLinear.ExtendedAddress << 16) + 0x10000) <= Data.Length))
							{
								byte[] scratchX = new byte[Data.Length];
								Data.CopyTo(scratchX,0);
								Data = new byte[(instanceLinear.ExtendedAddress << 16) + 0x10000];
								scratchX.CopyTo(Data,0);
								for(long i = scratchX.Length; i < Data.Length;i++)
								{
									Data[i] = 0xFF;
								}
							}
							break;
						case RecordFormat.EOFRecord:
							instanceEOF = new EOF(scratch);
							break;
						// Start address records carry no memory contents and are skipped.
						case RecordFormat.StartSegmentAddress:
							break;
						case RecordFormat.LinearAddressStart:
							break;
						default:
							throw new System.Exception("Unsupported record format type " + HEXLine.GetType(scratch) + " found.");
					}
				}//End of While Loop
			}
			scratch = "";
		}//End of readFromStream
		#endregion
		
		#region Public Instances
		
		///<summary>
		/// Creates and returns a piece of data from the Data array of a specific length at a firstAddress.  Allows you to
		/// take slices of the memory or hex file as necessary and realize its location in memory.
		///
		/// Use to have the BOOT loader deal with it's own internal and external representation of HexMemory.
		///
		///</summary>
		///<param name="firstAddress">
		///The index at which to create the block.  Please use this to sub-address into the block.
		///</param>
		///<param name="length">
		///The length to slice the requested block too.
		///</param>
		///<returns>
		///Returns a new block of memory from our Data array.
		///</returns>
		public byte[] getDataBlock(int firstAddress, int length)
		{
			byte[] rtvB = new byte[length];
			for(int i = 0; i < rtvB.Length;i++)
			{
				// Reads past the end of the array yield 0xFF instead of throwing.
				if(!((firstAddress + i) >= Data.Length))
				{
					rtvB[i] = Data[firstAddress + i];
				}
				else
				{
					rtvB[i] = 0xFF;
				}
			}

			return rtvB;
		}
		
		///<summary>
		/// Serializes the Data array into a "IHEX" "HEXFile" and appends it to the end of a StreamWriter.  Allows you to create
		/// or extend a valid hex file on the fly.
		///
		///</summary>
		///<param name="sw">
		/// The StreamWriter that represents the source file you'd like to append to you.  StreamWriter's are native c#
		/// and allows you to write to just about anything.
		///</param>
		public void AppendToStream(System.IO.StreamWriter sw)
		{
			// Emits 16-byte data records; the last one is cut short at dataLength.
			for(long i = 0; i < dataLength;i = i + 16)
			{
				DataRecord dataX = new DataRecord(Data,i,(i + 0x10 < dataLength)?i + 0x10:dataLength,i);
				
				dataX.writeTo(sw);
				// When the next record starts in a new 64K window and data remains, a segment
				// record is written first. For example, i = 0xFFF0 gives segment 0x1000 for
				// address 0x10000.
				if(!((i & ~0xFFFFL) == ((i + 0x10) & ~0xFFFFL)) && (i + 0x10 < dataLength))
				{
					new ExtendedSegmentAddress((int)(((i + 0x10) & ~0xFFFFL) >> 4)).writeTo(sw);
				}
			}
			EOF eof = new EOF();
			eof.writeTo(sw);      
		}
		
		///<summary>
		/// Serializes the Data array into a "IHEX" "HEXFile" and appends it to the end of a StreamWriter.  Allows you to create
		/// or extend a valid hex file on the fly.
		///
		///</summary>
		///<param name="fileloc">
		/// The StreanWriter that represents a file stream.
		///</param>
		public void AppendToStream(System.IO.Stream fileloc)
		{
			// Flushed rather than disposed, so the caller's stream stays open.
			System.IO.StreamWriter sw = new System.IO.StreamWriter(fileloc);
			AppendToStream(sw);
			sw.Flush();
		}
		
		///<summary>
		/// Writes the current Data array to a file at a specified location.
		///
		///</summary>
		///<param name="fileloc">
		/// Specifies the file location to create or extend.
		///</param>
		public void WriteToFile(string fileloc)
		{
			System.IO.StreamWriter sw = new System.IO.StreamWriter(fileloc);
			AppendToStream(sw);
			// Close flushes the buffered text and releases the file.
			sw.Close();
		}
		#endregion
		
		#region Public Properties
		///<summary>
		/// The length of the desired data in the IHEX.  Please note the internal byte[] array will be larger, null values will be 0xFF.
		///
		///</summary>
		public long DataLength
		{
			get
			{
				return dataLength;
			}
		}
		#endregion

	}
}
