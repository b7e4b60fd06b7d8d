/*
 * Exposes entry points of NxpRdLib.dll as static methods. Each one is bound by an explicit entry
 * name with the stdcall convention, so the managed names only mirror the exported ones. Arrays go
 * to native code as pointers to their first element and stay pinned only for the duration of the
 * call, so native writes land back in them. One-element UInt16 arrays serve as output length
 * slots. Init and Release return a marshaled bool, while every other call returns an int status.
 */
using System;
using System.Runtime.InteropServices;

namespace HF_RFID_Device
{
    public class ISO15693
    {
        /// <summary>
        /// A bool return marshals by default as a 4-byte Win32 BOOL, so any nonzero native result
        /// becomes true.
        /// </summary>
        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_Init", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Init();

        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_Release", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Release();

        /// <summary>
        /// Output arrays such as pDsfid and pUid must be sized by the caller, because native code
        /// receives no length for them.
        /// </summary>
        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_Inventory", CallingConvention = CallingConvention.StdCall)]
        public static extern int Inventory(byte bFlags, byte bAfi, byte[] pMask, byte bMaskBitLength, byte[] pDsfid, byte[] pUid);
        
        /// <summary>
        /// pUidLength and pDataLength are passed as arrays so native code can write the lengths
        /// into their first elements.
        /// </summary>
        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_SendEof", CallingConvention = CallingConvention.StdCall)]
        public static extern int SendEof(byte bOption, byte[] pDsfid, byte[] pUid, byte[] pUidLength, byte[] pData, UInt16[] pDataLength);

        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_SetUID", CallingConvention = CallingConvention.StdCall)]
        public static extern int SetUID(byte[] pUid);

        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_Select", CallingConvention = CallingConvention.StdCall)]
        public static extern int Select();

        /// <summary>
        /// pRxLength is a one-element UInt16 array passed by pointer, and ppRxBuffer is marshaled
        /// as a plain byte array whose storage receives the data.
        /// </summary>
        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_ReadSingleBlock", CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadSingleBlock(byte bOption, byte bBlockNo, byte[] ppRxBuffer, UInt16[] pRxLength);

        /// <summary>
        /// Transmit calls take their length by value, unlike the receive calls, which wrap their
        /// lengths in arrays.
        /// </summary>
        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_WriteSingleBlock", CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteSingleBlock(byte bOption, byte bBlockNo, byte[] pTxBuffer, UInt16 wTxLength);

        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_GetSysInfo", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetSysInfo(byte[] pRxBuffer, UInt16[] pRxLength);

        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_ReadMultipleBlocks", CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadMultipleBlocks(byte bOption, byte bBlockNo, UInt16 wNumBlocks, byte[] pRxBuffer, UInt16[] pRxLength);
        
        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_WriteMultipleBlocks", CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteMultipleBlocks(byte bOption, byte bBlockNo, UInt16 wNumBlocks, byte[] pTxBuffer, UInt16 wTxLength);

        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_LockBlock", CallingConvention = CallingConvention.StdCall)]
        public static extern int LockBlock(byte bOption, byte bBlockNo);

        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_WriteAFI", CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteAFI(byte bOption, byte bAfi);

        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_LockAFI", CallingConvention = CallingConvention.StdCall)]
        public static extern int LockAFI(byte bOption);

        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_WriteDSFID", CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteDSFID(byte bOption, byte bDsfid);

        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_LockDSFID", CallingConvention = CallingConvention.StdCall)]
        public static extern int LockDSFID(byte bOption);
        /// <summary>
        /// The blank line between attribute and declaration changes nothing, so the attribute still
        /// applies to GetMultipleBlockSecurityStatus.
        /// </summary>
        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_GetMultipleBlockSecurityStatus", CallingConvention = CallingConvention.StdCall)]

        public static extern int GetMultipleBlockSecurityStatus(byte bBlockNo, UInt16 wNumBlocks, byte[] pRxBuffer, UInt16[] pRxLength);

        [DllImport("NxpRdLib.dll", EntryPoint = "ISO15693_WriteAlikeHandling", CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteAlikeHandling(UInt16 wExchangeStatus);
    }
}
