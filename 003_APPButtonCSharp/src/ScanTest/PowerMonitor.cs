/*
 * Watches device power notifications on a background thread and reports selected power-state
 * transitions through the PmNotify event. The constructor starts PwrMonThread, which waits until
 * the shell, window manager and graphics services are ready, creates a message queue and registers
 * it for power notifications. It then polls the queue every 500 ms and reads each message into a
 * POWER_BROADCAST. For transition messages whose masked flags equal the on or unattended state, it
 * stores that state in the shared PmNotifyEvent field and raises PmNotify. Setting the static Exit
 * flag ends the loop, after which the registration and the queue are released.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace ScanTest
{
    public class PowerMonitor
    {
        //*******************************************************************
        // Windows CE API constants
        // 

        //****************************************************

        #region PBT_TRANSITION
        public const uint PBT_TRANSITION = 0x00000001;
        #endregion

        #region    PBT_RESUME
        public const uint PBT_RESUME = 0x00000002;
        #endregion

        #region PBT_POWERSTATUSCHANGE   
        public const uint PBT_POWERSTATUSCHANGE = 0x0004;
        #endregion

        #region PBT_POWERINFOCHANGE      
        public const uint PBT_POWERINFOCHANGE = 0x0008;
        #endregion

        #region POWER_NOTIFY_ALL
        public const uint POWER_NOTIFY_ALL = 0xffffffff;
        #endregion

        #region INFINITE
        public const uint INFINITE = 0xFFFFFFFF;  // Infinite timeout
        #endregion

        #region SH_SHELL
        public const int SH_SHELL = 21;           // Shell Service  
        #endregion

        #region SH_WMGR
        public const int SH_WMGR = 17;            // Window Manager service
        #endregion

        #region SH_GDI
        public const int SH_GDI = 16;             // Graphics, Windowing, and Events Subsystem
        #endregion

        #region QUEUE_ENTRIES
        /// <summary>
        /// Number of messages the queue may hold; it also multiplies the per-message size when
        /// QUEUE_SIZE is computed.
        /// </summary>
        public const int QUEUE_ENTRIES = 3;
        #endregion

        #region MAX_NAMELEN
        /// <summary>
        /// Extra bytes allowed past POWER_BROADCAST for each queue message; the same value sizes
        /// the SystemPowerState array and is subtracted in the minimum-read check.
        /// </summary>
        public const int MAX_NAMELEN = 200;
        #endregion

        #region PM_STATE_ON

        // Power monitoring state bits 31-16
        public const int PM_STATE_ON = 0x12010000;
        #endregion

        #region PM_STATE_USERIDLE
        //b24 
        public const int PM_STATE_USERIDLE = 0x01000000;
        #endregion

        #region PM_STATE_SUSPEND
        //b21
        public const int PM_STATE_SUSPEND = 0x00200000;
        #endregion

        #region PM_STATE_SCREENOFF  
        //b20
        public const int PM_STATE_SCREENOFF = 0x00100000;
        #endregion

        #region PM_STATE_BACKLIGHTOFF      
        //b28|b16
        public const int PM_STATE_BACKLIGHTOFF = 0x10010000;
        #endregion

        #region PM_STATE_UNATTENDED      
        //b22
        public const int PM_STATE_UNATTENDED = 0x00400000;
        #endregion

        #region PPN_UNATTENDEDMODE      
        public const int PPN_UNATTENDEDMODE = 3;
        #endregion

        //*******************************************************************
        // External Library imports - Odds and Ends
        // 

        #region IsAPIReady
        [DllImport("Coredll.dll")]
        public static extern bool IsAPIReady(int hAPI);
        #endregion

        //****************************************************

        #region CreateMsgQueue
        [DllImport("coredll.dll")]
        private static extern int CreateMsgQueue(string lpszName, ref MSGQUEUEOPTIONS lpOptions);
        #endregion

        #region ReadMsgQueue
        /// <summary>
        /// Copies one queued message into lpBuffer; cbBufferSize gives the buffer size in bytes and
        /// lpNumberOfBytesRead receives the number of bytes actually copied.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern bool ReadMsgQueue(int hMsgQ, ref POWER_BROADCAST lpBuffer, int cbBufferSize, ref int lpNumberOfBytesRead, uint dwTimeout, ref int pdwFlags);
        #endregion

        #region CloseMsgQueue
        [DllImport("coredll.dll")]
        private static extern bool CloseMsgQueue(int hMsgQ);
        #endregion

        #region WaitForSingleObject
        /// <summary>
        /// Returns 0 when the handle is signaled; the thread treats any other value, whether a
        /// timeout or a failure, as meaning no message is waiting.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern int WaitForSingleObject(int handle, uint dwtimeout);
        #endregion

        #region RequestPowerNotifications
        [DllImport("coredll.dll")]
        private static extern int RequestPowerNotifications(int hMsgQ, uint Flags);
        #endregion

        #region StopPowerNotifications
        [DllImport("coredll.dll")]
        private static extern int StopPowerNotifications(int h);
        #endregion

        #region SystemIdleTimerReset
        [DllImport("coredll.dll")]
        private static extern void SystemIdleTimerReset();
        #endregion

        #region PowerPolicyNotify
        [DllImport("coredll.dll")]
        private static extern bool PowerPolicyNotify(
            int dwMessage,
            bool dwData
            );
        #endregion

        #region MessageBeep
        [DllImport("coredll.dll")]
        private static extern bool MessageBeep(uint uType);
        #endregion

        //*******************************************************************
        // Windows CE Structure Imports
        // 


        #region MSGQUEUEOPTIONS
        public struct MSGQUEUEOPTIONS
        {
            public int dwSize;
            public int dwFlags;
            public int dwMaxMessages;
            public int cbMaxMessage;
            /// <summary>
            /// True makes the returned handle the read end of the queue, which is the end that the
            /// wait and ReadMsgQueue calls use.
            /// </summary>
            public bool bReadAccess;
        }
        #endregion

        #region POWER_BROADCAST
        public struct POWER_BROADCAST
        {
            public uint Message;
            public int Flags;
            public int Length;

            /// <summary>
            /// Inline fixed buffer of MAX_NAMELEN + 4 = 204 bytes, so Marshal.SizeOf gives 4 + 4 +
            /// 4 + 204 = 216 bytes for the whole struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_NAMELEN + 4)]
            public byte[] SystemPowerState;
        }
        #endregion

        //*******************************************************************
        // WindowsCE API Macros
        // 
        public static bool Exit = false;
        public static bool Unattened = false;

        #region POWER_STATE
        /// <summary>
        /// Keeps the upper 16 bits of a notification's flags and clears the lower 16; for example,
        /// 0x12010004 becomes 0x12010000, which equals PM_STATE_ON.
        /// </summary>
        private int POWER_STATE(int flag)
        {
            return (int)(flag & (0xffff0000));
        }
        #endregion

        //*******************************************************************
        // EventHandler/Delegate for Power Monitoring
        //
        #region PmNotifyEventArgs
        public struct PmNotifyEventArgs
        {
            public int pmstate;
        }
        #endregion

        #region PmNotifyDelegate
        public delegate void PmNotifyDelegate(object sender, PmNotifyEventArgs e);

        /// <summary>
        /// Raised on the monitor thread, not the creator's thread, so Windows Forms handlers must
        /// marshal UI work themselves; handlers attached after the constructor returns miss
        /// anything raised before they attach.
        /// </summary>
        public event PmNotifyDelegate PmNotify;
        #endregion

        //*******************************************************
        // Controling variables
        // 

        public int QUEUE_SIZE = 0;
        /// <summary>
        /// Reused for every notification; because it is a struct, handlers receive a copy and
        /// cannot change the stored state.
        /// </summary>
        public PmNotifyEventArgs PmNotifyEvent = new PmNotifyEventArgs();
        Thread trd = null;

        //*********************************************
        // public constructor for class object
        // Starts the background thread that monitors the power state
        public PowerMonitor()
        {
            // The thread starts at once, so it may already be running and writing QUEUE_SIZE
            // before the constructor returns.
            trd = new Thread(new ThreadStart(PwrMonThread));
            // Marked as a background thread so it does not keep the process alive if Exit is never
            // set.
            trd.IsBackground = true;
            trd.Start();
        }

        //*********************************************
        // Monitors the state of the power
        public void PwrMonThread()
        {
            int hMsgQ = 0, hPNOT = 0;
            MSGQUEUEOPTIONS mqops;

            // With a 216-byte POWER_BROADCAST this is 3 * (216 + 200) = 1248 bytes, the value
            // later passed as the read buffer size.
            QUEUE_SIZE = QUEUE_ENTRIES * (Marshal.SizeOf(typeof(POWER_BROADCAST)) + MAX_NAMELEN);

            /*** Make sure CE architecture is ready to handle API's ***/
            while (!IsAPIReady(SH_SHELL) || !IsAPIReady(SH_WMGR) || !IsAPIReady(SH_GDI))
            { Thread.Sleep(500); }

            /*** Create message queue for received messages ***/
            mqops = new MSGQUEUEOPTIONS();
            mqops.dwSize = Marshal.SizeOf(typeof(MSGQUEUEOPTIONS));
            mqops.dwFlags = 0;
            mqops.dwMaxMessages = QUEUE_ENTRIES;
            // The queue therefore holds at most three messages of up to 216 + 200 = 416 bytes
            // each.
            mqops.cbMaxMessage = Marshal.SizeOf(typeof(POWER_BROADCAST)) + MAX_NAMELEN;
            mqops.bReadAccess = true;

            // create the message queue and return the unmanaged identifier
            hMsgQ = CreateMsgQueue(null, ref mqops);

            // On failure the user sees a message box and the thread returns without entering the
            // loop, so PmNotify is never raised.
            if (hMsgQ == 0)
            {
                MessageBox.Show("CreateMessageQueue failed");
            }
            else
            {
                //***********************************************************
                // Set up for Power Notification Messages in our Message 
                // Queue
                // 
                // register for power notifications with unmanaged envirionment
                // we set flags so we get busy and unattended events
                hPNOT = RequestPowerNotifications(hMsgQ, POWER_NOTIFY_ALL);

                // Read all received messages
                POWER_BROADCAST pBuff;
                int BytesRead = 0, dwFlags = 0, retval = 0;

                // Exit is static, so setting it stops every instance's loop; a monitor created
                // while it is already true skips the loop at once and only releases its
                // registration and queue.
                while (!Exit)
                {
                    BytesRead = 0;
                    dwFlags = 0;
                    pBuff = new POWER_BROADCAST();

                    // The 500 ms timeout bounds how long a set Exit flag goes unnoticed while no
                    // messages arrive.
                    retval = WaitForSingleObject(hMsgQ, 500);

                    // the wait timed out, check for exit and wait again
                    if (retval != 0)
                    {
                        if (Exit) break;

                        continue;
                    }

                    // read the message in the Queue
                    bool Success = ReadMsgQueue(hMsgQ, ref pBuff, QUEUE_SIZE, ref BytesRead, INFINITE, ref dwFlags);
                    // if false then the read failed so go to the next item, the next
                    // time through the while loop will again test for more messages
                    if (!Success)
                    {
                        continue;       // error attempting to read next message
                    }
                    //validate there is data to read
                    if (BytesRead < Marshal.SizeOf(typeof(POWER_BROADCAST)) - MAX_NAMELEN)
                        continue;

                    // Reads shorter than 216 - 200 = 16 bytes have already been skipped; only
                    // transition messages are handled here, and every other message type is
                    // dropped.
                    switch (pBuff.Message)
                    {
                        case PBT_TRANSITION:
                            {


                                // Only the masked upper bits are compared, so flags that differ in
                                // the lower 16 bits still match; any other upper-bit value,
                                // including combinations with extra state bits, is ignored.
                                switch (POWER_STATE(pBuff.Flags))
                                {
                                    // ON state Event
                                    case PM_STATE_ON:
                                        // The state is stored in the shared field before raising,
                                        // so handlers read it from e.pmstate; with no handler
                                        // attached the event is simply not raised.
                                        this.PmNotifyEvent.pmstate = PM_STATE_ON;
                                        if (PmNotify != null)
                                            PmNotify(this, PmNotifyEvent);
                                        break;

                                    // Unattended state Event
                                    case PM_STATE_UNATTENDED:
                                        this.PmNotifyEvent.pmstate = PM_STATE_UNATTENDED;
                                        if (PmNotify != null)
                                            PmNotify(this, PmNotifyEvent);
                                        break;
                                }

                                break;
                            }


                    } // switch(pBuff.Message)

                }//while(!Exit)

                /*** Unregister for notifications ***/
                if (hPNOT != 0)
                {
                    // Reached only after the loop ends; a zero handle means registration failed
                    // and there is nothing to stop.
                    StopPowerNotifications(hPNOT);
                    hPNOT = 0;
                }

                if (hMsgQ != 0)
                {
                    // Runs after notifications are stopped, so the queue is closed only once
                    // nothing is registered to post to it.
                    CloseMsgQueue(hMsgQ);
                    hMsgQ = 0;
                }
            }

        }
    }
}
