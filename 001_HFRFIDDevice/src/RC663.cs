/*
 * Wraps the native reader library for an RC663 front end. It keeps one unmanaged parameter block
 * for the I2C bus layer and one for the hardware layer, both as static pointers, along with three
 * static 256-byte buffers handed to the hardware layer. InitBal allocates and opens the bus block
 * and must succeed before InitHal, which passes that block's pointer into the hardware init.
 * Dispose later switches the field off and closes the port through the same pointers. Status codes
 * carry a component in the high byte and an error in the low byte, which ParseError splits to
 * produce text, and helpers convert between byte arrays and hex strings in reversed byte order.
 */
using System;
using System.Runtime.InteropServices;

namespace HF_RFID_Device
{
    public class RC663
    {
        public int debugEnable = 1;

        /// <summary>
        /// Component identifiers sit in the high byte of a status code, matching PH_COMP_MASK, so
        /// each value is a multiple of 0x100.
        /// </summary>
        public enum PH_COMP_CODE
        {
            GENERIC = 0x0000,
            BAL = 0x0100,
            HAL = 0x0200,
            PAL_ISO14443P3A = 0x0300,
            PAL_ISO14443P3B = 0x0400,
            PAL_ISO14443P4A = 0x0500,
            PAL_ISO14443P4 = 0x0600,
            PAL_MIFARE = 0x0700,
            PAL_FELICA = 0x0800,
            PAL_EPCUID = 0x0900,
            PAL_SLI15693 = 0x0a00,
            PAL_I18000P3M3 = 0x0b00,
            PAL_I18092MPI = 0x0c00,
            AL_MFC = 0x1000,
            AL_MFUL = 0x1100,
            AL_MFP = 0x1200,
            AL_VCA = 0x1300,
            AL_FELICA = 0x1400,
            AL_I15693 = 0x1500,
            AL_SLI = 0x1600,
            AL_I18000P3M3 = 0x1800,
            AL_MFDF = 0x1900,
            AL_P40CMDPRIV = 0x1a00,
            AL_P40CMDPUB = 0x1b00,
            DL_AMP = 0x3000,
            DL_THSTRM = 0x3100,
            DL_OSCI = 0x3200,
            DL_RDFPGA = 0x3300,
            DL_MSTAMPOSC = 0x3400,
            DL_STEPPER = 0x3500,
            CIDMANAGER = 0xe000,
            CRYPTOSYM = 0xe100,
            KEYSTORE = 0xe200,
            TOOLS = 0xe300,
            CRYPTORNG = 0xe400,
            LOG = 0xee00
        };

        /// <summary>
        /// Only the low byte of a status code is compared against these values, after masking with
        /// PH_ERR_MASK.
        /// </summary>
        public enum PH_ERROR_CODE
        {
            SUCESSE = 0x00,
            IO_TIMEOUT = 0x01,
            INTEGRITY_ERROR = 0x02,
            COLLISION_ERROR = 0x03,
            BUFFER_OVERFLOW = 0x04,
            FRAMING_ERROR = 0x05,
            PROTOCOL_ERROR = 0x06,
            AUTH_ERROR = 0x07,
            READ_WRITE_ERROR = 0x08,
            TEMPERATURE_ERROR = 0x09,
            RF_ERROR = 0x0a,
            INTERFACE_ERROR = 0x0b,
            LENGTH_ERROR = 0x0c,
            INVALID_DATA_PARAMS = 0x20,
            INVALID_PARAMETER = 0x21,
            PARAMETER_OVERFLOW = 0x22,
            UNSUPPORTED_PARAMETER = 0x23,
            UNSUPPORTED_COMMAND = 0x24,
            USE_CONDITION = 0x25,
            KEY = 0x26,
            INTERNAL_ERROR = 0x7f,
            CUSTOM_BEGIN = 0x80
        };

        /// <summary>
        /// rc663 define balParam packet
        /// </summary>
        public struct phbalReg_I2C_DataParams_t
        {
            /// <summary>
            /// Managed mirror of the native bus parameter block; its Marshal.SizeOf result decides
            /// how many bytes InitBal allocates and reports to the native init.
            /// </summary>
            public UInt16 wId;
            public uint hI2CContext;
        };
        /// <summary>
        /// RC663 hal define param packet
        /// </summary>
        public struct phhalHw_Rc663_DataParams_t
        {
            /// <summary>
            /// Field order and inline array sizes must match the native hardware-layer block,
            /// because Marshal.SizeOf of this struct sets both the allocation and the size passed
            /// to phhalHw_Rc663_Init.
            /// </summary>
            public UInt16 wId;				/**< Layer ID for this component, NEVER MODIFY! */
            /// <summary>
            /// Pointers in this block are held as 32-bit uint values.
            /// </summary>
            public uint pBalDataParams;           /**< Pointer to BAL component holding the communication port info of the chip. */
            /// <summary>
            /// Each one-element ByValArray marshals as a single inline byte, so it counts as
            /// exactly one byte in the marshaled size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] bLoadRegMode;			/**< Keep the register config in this mode when loading the register configuration. */
            public uint pLoadRegConfig;			/**< Pointer to content of the register configuration to load. */
            public uint pTxBuffer;                /**< Parameter passed to the command execution function once a command has finished. */
            public UInt16 wTxBufSize;				/**< Buffer size for pTxBuffer buffer. */
            public UInt16 wTxBufLen;				/**< Current used buffer size in pTxBuffer through layers. */
            public uint pRxBuffer;				/**< Pointer to receive buffer for Transceive command. */
            public UInt16 wRxBufSize;				/**< Size of receive buffer reserved for this layer. */
            public UInt16 wRxBufLen;				/**< Length of received bytes. */
            public UInt16 wRxBufStartPos;           /**< Position of the first received byte. */
            public UInt16 wMaxPrecachedBytes;       /**< Size of chip's internal FIFO limits the number of possibly pre-cached bytes while loading with data in transmission mode. */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] bCardType;               /**< \copydoc phhalHw_CardType_t */
            /// <summary>
            /// Sixteen UInt16 values are stored inline, adding 32 bytes to the marshaled size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public UInt16[] wCfgShadow;			/**< Keep a shadow of the configuration, in order to do a soft reset on the device. */
            public UInt16 wTimingMode;				/**< Select the timing mode. */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] bTimeoutUnit;			/**< Timeout unit. */
            public uint dwTimingUs;				/**< Timeout in given @bTimeoutUnit. */
            public UInt16 wFieldOffTime;			/**< Field off time in milliseconds. */
            public UInt16 wFieldRecoveryTime;       /**< Wait time after switching on carrier before starting communication in milliseconds. */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] bSymbolStart;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] bSymbolEnd;		/**<Used to store symbol end config in case of ISO14443-B, is not needed for other protocols. Replaces using the sequence RcReg on customer side during integration*/
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] bFifoSize;				/**< Chip dependant FIFO length. If FIFO size can be changed via reg (SAM Duo) this var. stores the current value. */
            public UInt16 wAdditionalInfo;         /**< Additional Info available depending on command and 'wNoOfInfoBytes' returned value. Use #PH_EXCHANGE_DEFAULT for default behavior. */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] bBalConnectionType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] bRfResetAfterTo;	   /**< Flag is set in case of "exchange in" with additional parameter PH_EXCHANGE_RESET_AFTER_TIMEOUT*/
        }
        /// <summary>
        /// IntPtr.Zero means the block is not yet allocated; the Init methods test this, and
        /// nothing shown resets it, so each block is allocated at most once per process.
        /// </summary>
        static public IntPtr pbalDataparam = IntPtr.Zero;
        static public IntPtr phalDataparam = IntPtr.Zero;

        /// <summary>
        /// Handed to the hardware layer by InitHal together with their 256-byte lengths, and pinned
        /// there so the addresses the native side keeps stay valid.
        /// </summary>
        static public byte[] dwLoadRegConfigBuf=new byte[256];
        static public byte[] dwTxBuf=new byte[256];
        static public byte[] dwRxBuf=new byte[256];
        /// <summary>
        /// Managed snapshots taken right after allocation; PtrToStructure makes a copy, so later
        /// native writes to the blocks do not show up here.
        /// </summary>
        static public phbalReg_I2C_DataParams_t dwBalDataparam;
        static public phhalHw_Rc663_DataParams_t dwHalDataparam;
        
        /// <summary>
        /// The Init methods treat a 0 result from these entry points as success.
        /// </summary>
        [DllImport("NxpRdLib.dll", EntryPoint = "phbalReg_I2C_Init", CallingConvention = CallingConvention.StdCall)]
        public static extern int phbalReg_I2C_Init(IntPtr pDataParams, int wSizeOfDataParams);

        [DllImport("NxpRdLib.dll", EntryPoint = "phbalReg_OpenPort", CallingConvention = CallingConvention.StdCall)]
        public static extern int phbalReg_OpenPort(IntPtr pDataParams);
        [DllImport("NxpRdLib.dll", EntryPoint = "phbalReg_ClosePort", CallingConvention = CallingConvention.StdCall)]

        public static extern int phbalReg_ClosePort(IntPtr pDataParams);

        [DllImport("NxpRdLib.dll", EntryPoint = "phhalHw_FieldReset", CallingConvention = CallingConvention.StdCall)]
        public static extern int phhalHw_FieldReset(IntPtr pDataParams);

        [DllImport("NxpRdLib.dll", EntryPoint = "phhalHw_FieldOn", CallingConvention = CallingConvention.StdCall)]
        public static extern int phhalHw_FieldOn(IntPtr pDataParams);

        [DllImport("NxpRdLib.dll", EntryPoint = "phhalHw_FieldOff", CallingConvention = CallingConvention.StdCall)]
        public static extern int phhalHw_FieldOff(IntPtr pDataParams);

        /// <summary>
        /// Receives the bus block pointer and the three managed buffers; since byte[] arguments are
        /// pinned only for the call, InitHal pins them permanently beforehand.
        /// </summary>
        [DllImport("NxpRdLib.dll", EntryPoint = "phhalHw_Rc663_Init", CallingConvention = CallingConvention.StdCall)]
        public static extern int phhalHw_Rc663_Init(IntPtr pDataParams,
                                                         UInt16 wSizeOfDataParams,
                                                         IntPtr pBalDataParams,
                                                         byte[] pLoadRegConfig,
                                                         byte[] pTxBuffer,
                                                         UInt16 wTxBufSize,
                                                         byte[] pRxBuffer,
                                                         UInt16 wRxBufSize
                                                        );

        [DllImport("NxpRdLib.dll", EntryPoint = "phhalHw_Rc663_Cmd_SoftReset", CallingConvention = CallingConvention.StdCall)]
        public static extern int phhalHw_Rc663_Cmd_SoftReset(IntPtr pDataParams);
        [DllImport("NxpRdLib.dll", EntryPoint = "phhalHw_ApplyProtocolSettings", CallingConvention = CallingConvention.StdCall)]

        public static extern int phhalHw_ApplyProtocolSettings(IntPtr pDataParams, byte bCardType);

        /// <summary>
        /// Only five components get names; any other ID falls to the default, e.g. 0x0700 gives
        /// "Component ID1792" because ToString prints decimal.
        /// </summary>
        private static string Getcompname(int ID)
        {

            switch ((PH_COMP_CODE)(ID))
            {
                case PH_COMP_CODE.GENERIC:
                    return "Generic Component";
                case PH_COMP_CODE.BAL:
                    return "BAL Component";
                case PH_COMP_CODE.HAL:
                    return "HAL Component";
                case PH_COMP_CODE.PAL_ISO14443P3A:
                    return "PAL ISO14443P3A Component";
                case PH_COMP_CODE.PAL_SLI15693:
                    return "PAL SLI15693 Component";
                default:
                    return "Component ID" + ID.ToString();
            }

        }

        /// <summary>
        /// Expects the low-byte error only: a full code such as 0x0201 matches no case and yields
        /// "Error Unknow", so mask first or go through ParseError. Unlisted values such as 0x81
        /// also end at the final return.
        /// </summary>
        public static string GetErrorString(int ID)
        {
            switch ((PH_ERROR_CODE)(ID))
            {
                case PH_ERROR_CODE.SUCESSE:
                    return "No Error";
                case PH_ERROR_CODE.IO_TIMEOUT:
                    return "IO Timeout Error";
                case PH_ERROR_CODE.INTEGRITY_ERROR:
                    return "Integrity Error";
                case PH_ERROR_CODE.COLLISION_ERROR:
                    return "Collision Error";
                case PH_ERROR_CODE.BUFFER_OVERFLOW:
                    return "Buffer overflow Error";
                case PH_ERROR_CODE.FRAMING_ERROR:
                    return "Framing Error";
                case PH_ERROR_CODE.PROTOCOL_ERROR:
                    return "Protocol Error";
                case PH_ERROR_CODE.AUTH_ERROR:
                    return "Authentification Error";
                case PH_ERROR_CODE.READ_WRITE_ERROR:
                    return "Read Write Error";
                case PH_ERROR_CODE.TEMPERATURE_ERROR:
                    return "Temperature Error";
                case PH_ERROR_CODE.RF_ERROR:
                    return "RF Error";
                case PH_ERROR_CODE.INTERFACE_ERROR:
                    return "Interface Error";
                case PH_ERROR_CODE.LENGTH_ERROR:
                    return "Length Error";
                case PH_ERROR_CODE.INVALID_DATA_PARAMS:
                    return "Invalid data params Error";
                case PH_ERROR_CODE.INVALID_PARAMETER:
                    return "Invalide parameter Error";
                case PH_ERROR_CODE.PARAMETER_OVERFLOW:
                    return "Parameter overflow Error";
                case PH_ERROR_CODE.UNSUPPORTED_PARAMETER:
                    return "Unsupported parameter Error";
                case PH_ERROR_CODE.UNSUPPORTED_COMMAND:
                    return "Unsupported command Error";
                case PH_ERROR_CODE.USE_CONDITION:
                    return "Use condition Error";
                case PH_ERROR_CODE.KEY:
                    return "Key Error";
                case PH_ERROR_CODE.INTERNAL_ERROR:
                    return "Internal Error";
                case PH_ERROR_CODE.CUSTOM_BEGIN:
                    return "Costomer Error";

            }
            return "Error Unknow";

        }

        /// <summary>
        /// Masks that split a status code: the low byte is the error and the next byte is the
        /// component.
        /// </summary>
        public const int PH_ERR_MASK = 0xff;
        public const int PH_COMP_MASK = 0xff00;

        private static int GetComp(int code)
        {
            return (code & PH_COMP_MASK);
        }

        private static int GetError(int code)
        {
            return (code & PH_ERR_MASK);
        }

        /// <summary>
        /// Worked example: 0x0201 gives comp 0x0200 and err 0x01; the component name is looked up,
        /// but only the error text "IO Timeout Error" is returned.
        /// </summary>
        public static string ParseError(int RetCode)
        {
            int comp = GetComp(RetCode);
            int err = GetError(RetCode);
            String compname = "";
            String errstr = "";

            compname = Getcompname(comp);
            errstr = GetErrorString(err);

            return errstr;

        }

        /// <summary>
        /// Returns true only when I2C init and OpenPort both return 0, and OpenPort is not
        /// attempted if init fails. Repeated calls reuse the same block and rerun both steps.
        /// </summary>
        public static bool InitBal()
        {
            int sizeofstruct = Marshal.SizeOf(typeof(phbalReg_I2C_DataParams_t));
            if (pbalDataparam == IntPtr.Zero)
            {

                // AllocHGlobal leaves the memory uninitialized, so the snapshot taken next copies
                // whatever bytes were there.
                pbalDataparam = Marshal.AllocHGlobal(sizeofstruct);
                dwBalDataparam = (phbalReg_I2C_DataParams_t)Marshal.PtrToStructure(pbalDataparam, typeof(phbalReg_I2C_DataParams_t));
            }
            if (0 == phbalReg_I2C_Init(pbalDataparam, sizeofstruct))
            {
                return 0 == phbalReg_OpenPort(pbalDataparam);
            }
            else
                return false;
        }

        /// <summary>
        /// Must run after a successful InitBal, because it hands pbalDataparam to the hardware init
        /// and that pointer stays IntPtr.Zero until InitBal allocates it. Returns true only on a 0
        /// result.
        /// </summary>
        public static bool InitHal()
        {
            // The marshaled size is cast to UInt16 to match the native signature.
            UInt16 sizeofstruct = (UInt16)Marshal.SizeOf(typeof(phhalHw_Rc663_DataParams_t));

            if (phalDataparam == IntPtr.Zero)
            {
                // Pinning happens only inside this first-allocation branch, so later calls reuse
                // buffers that are already pinned.
                phalDataparam = Marshal.AllocHGlobal(sizeofstruct);
                dwHalDataparam = (phhalHw_Rc663_DataParams_t)Marshal.PtrToStructure(phalDataparam, typeof(phhalHw_Rc663_DataParams_t));
                // the HAL keeps these buffers' addresses: pin them for good
                GCHandle.Alloc(dwLoadRegConfigBuf, GCHandleType.Pinned);
                GCHandle.Alloc(dwTxBuf, GCHandleType.Pinned);
                GCHandle.Alloc(dwRxBuf, GCHandleType.Pinned);
            }
            // Buffer lengths come from the arrays themselves, 256 each, which fits in UInt16.
            if (0 == phhalHw_Rc663_Init(phalDataparam, sizeofstruct, pbalDataparam, dwLoadRegConfigBuf, dwTxBuf, (UInt16)dwTxBuf.Length, dwRxBuf, (UInt16)dwRxBuf.Length))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Switches the RF field off through the hardware block before closing the bus port that
        /// block communicates through, then forces a garbage collection. The static pointers keep
        /// their values afterwards.
        /// </summary>
        public static void Dispose()
        {
            // Locks on the shared Type object of IntPtr, so this shutdown is serialized only with
            // other code that locks that same object.
            lock (typeof(IntPtr))
            {
                phhalHw_FieldOff(phalDataparam); phbalReg_ClosePort(pbalDataparam);
                GC.Collect();
            }
        }

        /// <summary>
        /// Reads bytes from index ConvertLen-1 down to 0, writing two lowercase digits each. For
        /// example, {0x12, 0xAB} with length 2 gives "ab12", and 0x05 gives "05". A length past the
        /// array end throws inside the loop and returns "", discarding partial text; a zero or
        /// negative length returns "" directly.
        /// </summary>
        public static String HexByteToString(byte[] InPutByte, int ConvertLen)
        {
            String Result = "";
            try
            {
                for (int i = ConvertLen - 1; i >= 0; i--)
                {
                    // Each nibble is converted separately, so every byte yields exactly two
                    // characters.
                    Result += Convert.ToString(InPutByte[i] >> 4, 16);
                    Result += Convert.ToString(InPutByte[i] & 0xf, 16);
                }
                return Result;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Produces the same two-digit lowercase form for one byte, e.g. 0x0A gives "0a".
        /// </summary>
        public static String HexSingleByeToString(byte InputByte)
        {
            String Result = "";
            try
            {
                Result += Convert.ToString(InputByte >> 4, 16);
                Result += Convert.ToString(InputByte & 0xf, 16);
                return Result;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Inverse of HexByteToString: "12AB" with cont 2 gives {0xAB, 0x12}. Returns null if the
        /// string is null, shorter than two characters, has a non-hex pair, or holds more pairs
        /// than cont. When cont exceeds the pair count the trailing bytes stay 0, and an odd last
        /// character is ignored.
        /// </summary>
        public static byte[] StringToHexByte(String InputStr, int cont)
        {
            byte[] Outbyte = new Byte[cont];
            int a = 0;
            try
            {
                // Parses the first pair only so that a short or non-hex start throws into the
                // catch; the parsed value is discarded.
                byte.Parse(InputStr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);

                for (a = InputStr.Length / 2 - 1; a >= 0; a--)
                {
                    // Pair a, counted from the string start, lands at index Length/2-1-a, so the
                    // last pair becomes byte 0.
                    Outbyte[InputStr.Length / 2 - 1 - a] = Convert.ToByte(InputStr.Substring(a * 2, 2), 16);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return Outbyte;
        }
    }
}
