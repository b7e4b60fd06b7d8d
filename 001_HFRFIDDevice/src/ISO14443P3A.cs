using System;
using System.Runtime;
using System.Runtime.InteropServices ;

namespace HF_RFID_Device
{
	/// <summary>
	/// ISO14443P3A Card Operation
	/// </summary>
	class ISO14443P3A
	{
		/// <summary>
		/// Init and open the Device
		/// </summary>
		/// <returns></returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663ISO14443P3A_Init")]
		public static extern bool Init() ;

		/// <summary>
		/// Find card and Halt the card in the Field
		/// </summary>
		/// <param name="UidIn">UID to select</param>
		/// <param name="UidInLen">Len of the UidIn</param>
		/// <param name="UidOut">the UID of the card selected</param>
		/// <param name="UidOutLen">Len of the UidOut</param>
		/// <param name="SAK">The card Type</param>
		/// <param name="MoreCard">More cards int the field if set</param>
		/// <returns> 
		/// Possible return values are
		/// 0x00        -  Success.
		/// 0x01        -  Select failed
		/// 0x02        -  Halt failed
		/// 0x03        -  RATS failed
		/// 0x04        -  Attrib failed
		/// 0x05        -  No Card Presented
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663ISO14443P3A_ActiveCard")]
		public static extern	 int ActiveCard(byte[] UidIn, byte UidInLen, 
							byte[] UidOut, ref byte UidOutLen, 
							ref byte SAK, ref byte MoreCard) ;

		/// <summary>
		/// Release the connect
		/// </summary>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc66314443P3A_Release")]
		public static extern void Release() ;
		
		/// <summary>
		/// Reset the module
		/// </summary>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc66314443P3A_Reset")]
		public static extern void Reset() ;

		#region Mifare Ultralight

		/// <summary>
		/// Authenticate the card
		/// </summary>
		/// <param name="KeyNumber">the number of the key stored in the key store</param>
		/// <param name="KeyVersion">the version of the key stored in the key store</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfulAuth")]
		public static extern int MfulAuth(ushort KeyNumber, ushort KeyVersion);

		/// <summary>
		/// Read data from a single page
		/// </summary>
		/// <param name="Add">the start page number</param>
		/// <param name="pData">the read data</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfulRead")]
		public static extern int MfulRead(byte Add,byte[] pData);

		/// <summary>
		/// Write data to a single page
		/// </summary>
		/// <param name="Add">the start page number</param>
		/// <param name="pData">the write data</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfulWrite")]
		public static extern int MfulWrite(byte Add,byte[] pData);

		/// <summary>
		/// Write data to a single page using the Compatibility Write command
		/// </summary>
		/// <param name="Add">the start page number</param>
		/// <param name="pData">the write data</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfulCompatibilityWrite")]
		public static extern int MfulCompatibilityWrite(byte Add,byte[] pData);

		#endregion

		#region Mifare S50

		/// <summary>
		/// Load the Authentication key to RC52x
		/// </summary>
		/// <param name="Block">Block number to be Authenticated</param>
		/// <param name="KeyType">= 0x60, using A key
		/// = 0x61, using B key
		/// </param>
		/// <param name="Key">6 bytes authentication key</param>
		/// <param name="Uid">silected card's Uid</param>
		/// <param name="UidLen">silected card's Uid length</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcAuth")]
		public static extern int MfcAuth(byte  Block, 
						  byte  KeyType,
						  byte[] Key,
						  byte[] Uid, 
						  byte UidLen
						  );

		/// <summary>
		/// Read data from a single block
		/// </summary>
		/// <param name="Block">the number of block to read</param>
		/// <param name="pBlockData">Save the data from the block</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcRead")]
		public static extern int MfcRead(byte Block, byte [] pBlockData);

		/// <summary>
		/// Write data to a single block
		/// </summary>
		/// <param name="Block">the number of block to write</param>
		/// <param name="pBlockData">the data befor write</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcWrite")]
		public static extern int MfcWrite(byte Block ,byte[] pBlockData);

		/// <summary>
		/// Read data from the Block which is formed Value Block
		///	support mixed value block and normal block
		/// </summary>
		/// <param name="Block">the number of block to read</param>
		/// <param name="pValue">the data of block if formed a value</param>
		/// <param name="pAddrData">the backup byte of the value</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcReadValue")]
		public static extern int MfcReadValue(byte Block,byte[] pValue,byte[] pAddrData);

		/// <summary>
		/// Write data to the Block which is formed Value Block
		///  support mixed value block and normal block 
		/// </summary>
		/// <param name="Block">the number of block to write</param>
		/// <param name="pValue">the data of block if formed a value</param>
		/// <param name="pAddrData">the backup byte of the value</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcWriteValue")]
		public static extern int MfcWriteValue(byte Block,byte[] pValue,byte pAddrData);

		/// <summary>
		/// Increase the Value Block value
		/// </summary>
		/// <param name="Block">the number of block to increase</param>
		/// <param name="pValue">the increase value</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcIncresment")]
		public static extern int MfcIncresment(byte Block,byte[] pValue);

		/// <summary>
		/// Decrease the value Block value
		/// </summary>
		/// <param name="Block">the number of block to decrease</param>
		/// <param name="pValue">the decrease value</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcDecresment")]
		public static extern int MfcDecresment(byte Block,byte[] pValue);

		/// <summary>
		/// Transfer a ValueBlock is executed , when a Mifare ValueBlock command(Incresment,Decresment, Restore) is executed, the ValueBack is not transferred into the ValueBlock instantly. The Transfer() function is used to move the ValueBack into the current ValueBlock address.
		/// </summary>
		/// <param name="Block">the number of block to transfer</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcTransfer")]
		public static extern int MfcTransfer(byte Block);

		/// <summary>
		///  Restore the Value Block
		/// </summary>
		/// <param name="Block">the number of block to restore</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcRestore")]
		public static extern int MfcRestore(byte Block);

		/// <summary>
		/// Increases the dest Block value and then transfers it to the dest Block address.
		/// </summary>
		/// <param name="pSrcBlock">source block number to increase</param>
		/// <param name="pDstBlock">destination block number to transfer the increased data</param>
		/// <param name="pValue">Value to increase</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcIncresmentTransfer")]
		public static extern int MfcIncresmentTransfer(byte pSrcBlock ,byte pDstBlock ,byte[] pValue);

		/// <summary>
		/// Decrease the dest Block value and then transfers it to the dest Block address.
		/// </summary>
		/// <param name="pSrcBlock">source block number to decrease</param>
		/// <param name="pDstBlock">destination block number to transfer the decreased data</param>
		/// <param name="pValue">Value to decrease</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcDecresmentTransfer")]
		public static extern int MfcDecresmentTransfer(byte pSrcBlock ,byte pDstBlock ,byte[] pValue);

		/// <summary>
		/// Restores the source Block and then transfers it to the dest Block address.
		/// </summary>
		/// <param name="bSrcBlockNo"></param>
		/// <param name="bDstBlockNo"></param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcRestoreTransfer")]
		public static extern int MfcRestoreTransfer(byte bSrcBlockNo , byte bDstBlockNo);	

		/// <summary>
		/// Personalize mifare UID(single size or double size)
		/// </summary>
		/// <param name="bUIDType">Value = 0x01, single size UID is retrieved
		///  Value = 0x02, double size UID is retrieved)</param>
		/// <returns>
		/// Possible return values are
		/// 0	-  Succuss.
		/// </returns>
		[DllImport("NxpRdLib.dll", EntryPoint = "Rc663MfcPersonalizeUid")]
		public static extern int MfcPersonalizeUid(byte bUIDType);

		#endregion
		
		#region Other

		/// <summary>
		/// Get the Card Type
		/// </summary>
		/// <param name="SAK">The Select result of a Card</param>
		/// <returns>The Card Type</returns>
		public static CardType GetCardType(byte SAK)
		{
			// This test must stay first. Any SAK with bit 0x20 set maps to DESFire, whatever its
			// other bits, so 0x28 gives DESFire and not S50.
			if (0x20 == (SAK&0x20))
			{
				return  CardType.MIFARE_DESFIRE_CARD;
			}

			// Masking a byte with 0xff changes nothing, so this and the next test need an exact
			// SAK value: only 0x18 gives S70.
			if (0x18 == (SAK&0xff))
			{
				return CardType.MFC_S70;
			}

			// Only exactly 0x08 gives S50. A value such as 0x88 falls through to Ultralight.
			if (0x08 == (SAK&0xff))
			{
				return CardType.MFC_S50;
			}

			// Every SAK not matched above ends here, including 0x00. UNKNOW_CARD is never returned
			// by this method.
			return CardType.MIFARE_ULTRALIGHT_CARD;
		}

		/// <summary>
		/// Get The Card's Serial Number
		/// </summary>
		/// <param name="Uid">The card Uid</param>
		/// <param name="UidLen">The len of the Uid</param>
		/// <returns>The card's Serial Number</returns>
		public static string GetCardSN(byte[] Uid ,byte UidLen)
		{
			// A zero length gives null rather than an empty string, so callers must check for
			// null. A length longer than Uid gives "" through HexByteToString.
			if (UidLen > 0)
			{
				
				return HexByteToString(Uid,UidLen);
			}
			
			return null;
		}

		/// <summary>
		/// Transform the string to Byte
		/// </summary>
		/// <param name="InputStr">Input string</param>
		/// <param name="OutPutByte">Output Byte</param>
		public static void StringToHexByte(string InputStr,byte[] OutPutByte)
		{
			int i ;

			// An empty string leaves OutPutByte exactly as it was.
			if (InputStr.Length==0)
			{
				return ;
			}
				
			// Bytes are written in reverse order of the text. For "A1B2C3", i starts at 2, so
			// OutPutByte becomes { 0xC3, 0xB2, 0xA1 }. With an odd length the last character is
			// ignored: "ABC" gives { 0xAB }.
			i = InputStr.Length/2 - 1 ;
			while (i >= 0  )
			{
				// OutPutByte must hold at least InputStr.Length / 2 bytes. A non-hex pair makes
				// Convert.ToByte throw, and nothing here catches it.
				OutPutByte[InputStr.Length/2 - 1 - i] = Convert.ToByte( InputStr.Substring( i*2 , 2 ) , 16 ) ;		
				i-- ;
			}
		}

		/// <summary>
		///Transform the string to a byte
		/// </summary>
		/// <param name="InputStr"> The input string</param>
		/// <returns>The output byte</returns>
		public static byte  StringToSingleHexByte(string InputStr)
		{
			// Any length other than 2 returns 0, which callers cannot tell apart from the input
			// "00".
			if (2 !=InputStr.Length)
			{
				return 0 ;
			}

			return Convert.ToByte(InputStr,16) ;
		}

		/// <summary>
		/// Transform The Byte To String
		/// </summary>
		/// <param name="InPutByte">Byte to transform</param>
		/// <param name="ConvertLen">The &quot;HexByteToString&quot; will convert How many bytes</param>
		/// <returns></returns>
		public static string HexByteToString(byte[] InPutByte ,int ConvertLen)
		{
			string OutStr = "" ;

			try
			{
				// Each byte adds exactly two lowercase characters, so 3 bytes give a 6-character
				// string. A ConvertLen of zero or less gives "".
				for (int  i = 0; i < ConvertLen; i++)
				{
					// Each nibble is converted on its own because Convert.ToString(0x0A, 16) gives
					// "a" with no leading zero. This way 0x0A becomes "0a".
					OutStr += Convert.ToString(InPutByte[i]>>4, 16);
					OutStr += Convert.ToString(InPutByte[i]&0x0F, 16); 
				}

				return OutStr ;
			}
			catch (Exception )
			{
				// An index past the end of InPutByte, or a null array, throws inside the loop. The
				// partly built text is then dropped, and the caller only sees "".
				OutStr = "" ;
				return OutStr ;
			}
		}

		/// <summary>
		/// Transform a single byte to string
		/// </summary>
		/// <param name="InputByte">Byte to transform</param>
		/// <returns></returns>
		public static string HexSingleByeToString(byte InputByte)
		{
			string OutStr = "" ;

			try
			{
				// The high nibble of a byte is at most 15, so each call adds one character and the
				// result is always two characters, for example 0x05 gives "05".
				OutStr += Convert.ToString(InputByte>>4, 16);
				OutStr += Convert.ToString(InputByte&0x0F, 16); 

				return OutStr ;
			}
			catch (Exception )
			{
				OutStr = "" ;
				return OutStr ;
			}
		}
		#endregion

		/// <summary>
		/// Card Type
		/// </summary>
		public enum   CardType 
		{
            /// <summary>
            /// Members take the values 0 to 4 in the order listed. Inserting or reordering entries
            /// changes the number of every member after that point.
            /// </summary>
            MIFARE_DESFIRE_CARD = 0,
			MFC_S50,
			MFC_S70,
			MIFARE_ULTRALIGHT_CARD,
			UNKNOW_CARD ,
		}
	}
}
