/*
 * Drives an HF RFID reader from a Windows CE form, where coredll.dll supplies the beep, window and
 * debug calls. Four full-screen panels are stacked at the origin and shown one at a time: an
 * ISO15693 tag list, an ISO14443A card list, an operate panel for one selected 14443A card, and a
 * value-block panel reached from that operate panel. Two timers poll for cards, and each tick
 * feeds discovered UIDs into a ListView that counts repeat sightings. Selecting a list row
 * activates that card and stores its UID and geometry in shared fields. The read, write and value
 * handlers then use those fields, so a row must be selected before any of them is used.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
namespace HF_RFID_Device
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button bt_ISO15693;
		private System.Windows.Forms.Button bt_close;
		/// <summary>
		/// Each tick runs a full ISO15693 inventory. It is enabled only after ISO15693.Init
		/// succeeds and disabled while a tag is being operated on.
		/// </summary>
		private System.Windows.Forms.Timer tm_iso15693;
		private System.Windows.Forms.Button bt_15693_ret;
		private System.Windows.Forms.Panel pnl_ISO15693;
		private System.Windows.Forms.ListView lv_ISO15693;
		private System.Windows.Forms.ColumnHeader ch_UID;
		private System.Windows.Forms.ColumnHeader ch_times;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button bt_15693Write;
		private System.Windows.Forms.Button bt_15693Read;
		private System.Windows.Forms.TextBox tb_15693Data;
		private System.Windows.Forms.Label lb_15693UID;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label lb_15693Size;
		private System.Windows.Forms.Label lb_15693Blocks;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tb_OperaSize;
		private System.Windows.Forms.TextBox tb_BlockNo;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button bt_ISO14443A;
		private System.Windows.Forms.Button bt_ISO14443B;
		private System.Windows.Forms.Panel pnl_ISO14443A;
		private System.Windows.Forms.TextBox tb_P3ASeNo;
		private System.Windows.Forms.Label lb_14443AUid;
		private System.Windows.Forms.TextBox tb_P3AData;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.ListView lv_ISO14443A;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Button bt_14443P3AReturn;
		private System.Windows.Forms.Timer tm_iso14443A;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.TextBox tb_P3ABlockNo;
		private System.Windows.Forms.Label lb_14443ASize;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Panel pnl_opera14443P3A;
		private System.Windows.Forms.Button bt_OperaReturn;
		private System.Windows.Forms.Button bt_14443P3AWrite;
		private System.Windows.Forms.Button bt_14443P3ARead;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label lb_P3ASize;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label lb_P3APart2;
		private System.Windows.Forms.Label lb_P3APart1;
		private System.Windows.Forms.Label lb_P3ASections;
		private System.Windows.Forms.Button bt_Test;
		private System.Windows.Forms.Panel pnl_Test;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.TextBox tb_TPAddr;
		private System.Windows.Forms.Button bt_TestClose;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.TextBox tb_TPData;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Button bt_TPWrite;
		private System.Windows.Forms.Button bt_TPSub;
		private System.Windows.Forms.Button bt_TPAdd;
		private System.Windows.Forms.Button bt_TPRead;
		private System.Windows.Forms.TextBox tb_TPValue;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.TextBox tb_TPDesAddr;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.Button bt_TPActive;
		private System.Windows.Forms.TextBox tb_TPSecVal;
		private System.Windows.Forms.Button bt_TPDecTo;
		private System.Windows.Forms.Button bt_TPAddTo;
		private System.Windows.Forms.Button bt_TPRestor;
		private System.Windows.Forms.Label label22;

		/// <summary>
		/// Imports from the Windows CE core library. MessageBeep signals each card found, and
		/// FindWindow with ShowWindow hides the on-screen input button at load.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern bool MessageBeep(uint uType);
		[DllImport("coredll.dll")]
		static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("coredll.dll")]
		public static extern bool ShowWindow (IntPtr hWnd, uint nCmdShow); 
		[DllImport("coredll.dll")]
		public static extern void NKDbgPrintfW(string lpszFmt);

		public ISO15693 ISO15693=null;
		/// <summary>
		/// Block count and bytes per block of the selected card. The ISO15693 read and write
		/// handlers use them as upper bounds, so both stay 0 until a tag is selected.
		/// </summary>
		private int Blocks=0;
		private int BlockSize=0;      
		private List<string> UID_list = new List<string>();     
		/// <summary>
		/// UIDs found during one ISO15693 scan. Each tick clears it, the recursive scan fills it,
		/// and the tick then copies it into the list view.
		/// </summary>
		private List<string> card_uids=new List<string>(); 
		/// <summary>
		/// Sector count set when an S50 or S70 row is selected, and shown on the operate panel.
		/// </summary>
		private int Section=0;
		/// <summary>
		/// UID bytes of the 14443A row the user picked, parsed from its hex text. Activation and
		/// every MfcAuth call in the operate and value panels pass it to the card.
		/// </summary>
		private byte[]UidIn=new byte[8];
		/// <summary>
		/// Output buffers filled by ActiveCard. UidLen greater than 1 is how the poll decides a
		/// card answered, and Sak is mapped to the Type column.
		/// </summary>
		private byte[] Uid = new byte[8];
		private byte UidLen=0;
		private byte Sak=0;
		private byte MoreCard=0;
		/// <summary>
		/// Consecutive failed 14443A polls, reset to 0 on any success or after a reader reset.
		/// </summary>
		private int TimeOutCount=0;
		/// <summary>
		/// Opened only for the moment a reader reset is logged, then closed again.
		/// </summary>
		StreamWriter information=null;
		/// <summary>
		/// Row index of the last selection, shared by both list views.
		/// </summary>
		private int SelectIndex = 0;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		  }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.bt_ISO15693 = new System.Windows.Forms.Button();
			this.bt_close = new System.Windows.Forms.Button();
			this.tm_iso15693 = new System.Windows.Forms.Timer();
			this.bt_15693_ret = new System.Windows.Forms.Button();
			this.pnl_ISO15693 = new System.Windows.Forms.Panel();
			this.tb_OperaSize = new System.Windows.Forms.TextBox();
			this.tb_BlockNo = new System.Windows.Forms.TextBox();
			this.lb_15693Size = new System.Windows.Forms.Label();
			this.lb_15693Blocks = new System.Windows.Forms.Label();
			this.lb_15693UID = new System.Windows.Forms.Label();
			this.tb_15693Data = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.lv_ISO15693 = new System.Windows.Forms.ListView();
			this.ch_UID = new System.Windows.Forms.ColumnHeader();
			this.ch_times = new System.Windows.Forms.ColumnHeader();
			this.bt_15693Write = new System.Windows.Forms.Button();
			this.bt_15693Read = new System.Windows.Forms.Button();
			this.bt_ISO14443A = new System.Windows.Forms.Button();
			this.bt_ISO14443B = new System.Windows.Forms.Button();
			this.pnl_ISO14443A = new System.Windows.Forms.Panel();
			this.lv_ISO14443A = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.bt_14443P3AReturn = new System.Windows.Forms.Button();
			this.tb_P3ABlockNo = new System.Windows.Forms.TextBox();
			this.tb_P3ASeNo = new System.Windows.Forms.TextBox();
			this.lb_14443ASize = new System.Windows.Forms.Label();
			this.lb_14443AUid = new System.Windows.Forms.Label();
			this.tb_P3AData = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.tm_iso14443A = new System.Windows.Forms.Timer();
			this.pnl_opera14443P3A = new System.Windows.Forms.Panel();
			this.bt_Test = new System.Windows.Forms.Button();
			this.bt_OperaReturn = new System.Windows.Forms.Button();
			this.bt_14443P3AWrite = new System.Windows.Forms.Button();
			this.bt_14443P3ARead = new System.Windows.Forms.Button();
			this.label9 = new System.Windows.Forms.Label();
			this.lb_P3APart1 = new System.Windows.Forms.Label();
			this.lb_P3APart2 = new System.Windows.Forms.Label();
			this.lb_P3ASections = new System.Windows.Forms.Label();
			this.lb_P3ASize = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.pnl_Test = new System.Windows.Forms.Panel();
			this.tb_TPData = new System.Windows.Forms.TextBox();
			this.tb_TPSecVal = new System.Windows.Forms.TextBox();
			this.tb_TPValue = new System.Windows.Forms.TextBox();
			this.tb_TPDesAddr = new System.Windows.Forms.TextBox();
			this.tb_TPAddr = new System.Windows.Forms.TextBox();
			this.label22 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.label19 = new System.Windows.Forms.Label();
			this.label21 = new System.Windows.Forms.Label();
			this.label16 = new System.Windows.Forms.Label();
			this.bt_TPWrite = new System.Windows.Forms.Button();
			this.bt_TPDecTo = new System.Windows.Forms.Button();
			this.bt_TPSub = new System.Windows.Forms.Button();
			this.bt_TPAddTo = new System.Windows.Forms.Button();
			this.bt_TPAdd = new System.Windows.Forms.Button();
			this.bt_TPRead = new System.Windows.Forms.Button();
			this.bt_TPActive = new System.Windows.Forms.Button();
			this.bt_TPRestor = new System.Windows.Forms.Button();
			this.bt_TestClose = new System.Windows.Forms.Button();
			this.label10 = new System.Windows.Forms.Label();
			this.pnl_ISO15693.SuspendLayout();
			this.pnl_ISO14443A.SuspendLayout();
			this.pnl_opera14443P3A.SuspendLayout();
			this.pnl_Test.SuspendLayout();
			this.SuspendLayout();
			// 
			// bt_ISO15693
			// 
			this.bt_ISO15693.Location = new System.Drawing.Point(61, 143);
			this.bt_ISO15693.Name = "bt_ISO15693";
			this.bt_ISO15693.Size = new System.Drawing.Size(114, 32);
			this.bt_ISO15693.TabIndex = 1;
			this.bt_ISO15693.Text = "ISO15693";
			this.bt_ISO15693.Click += new System.EventHandler(this.bt_ISO15693_Click);
			// 
			// bt_close
			// 
			this.bt_close.Location = new System.Drawing.Point(61, 200);
			this.bt_close.Name = "bt_close";
			this.bt_close.Size = new System.Drawing.Size(114, 32);
			this.bt_close.TabIndex = 1;
			this.bt_close.Text = "Close";
			this.bt_close.Click += new System.EventHandler(this.bt_close_Click);
			// 
			// tm_iso15693
			// 
			this.tm_iso15693.Tick += new System.EventHandler(this.tm_iso15693_Tick);
			// 
			// bt_15693_ret
			// 
			this.bt_15693_ret.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.bt_15693_ret.Location = new System.Drawing.Point(166, 273);
			this.bt_15693_ret.Name = "bt_15693_ret";
			this.bt_15693_ret.Size = new System.Drawing.Size(59, 30);
			this.bt_15693_ret.TabIndex = 1;
			this.bt_15693_ret.Text = "Return";
			this.bt_15693_ret.Click += new System.EventHandler(this.bt_15693_ret_Click);
			// 
			// pnl_ISO15693
			// 
			this.pnl_ISO15693.Controls.Add(this.tb_OperaSize);
			this.pnl_ISO15693.Controls.Add(this.tb_BlockNo);
			this.pnl_ISO15693.Controls.Add(this.lb_15693Size);
			this.pnl_ISO15693.Controls.Add(this.lb_15693Blocks);
			this.pnl_ISO15693.Controls.Add(this.lb_15693UID);
			this.pnl_ISO15693.Controls.Add(this.tb_15693Data);
			this.pnl_ISO15693.Controls.Add(this.label6);
			this.pnl_ISO15693.Controls.Add(this.label2);
			this.pnl_ISO15693.Controls.Add(this.label3);
			this.pnl_ISO15693.Controls.Add(this.label5);
			this.pnl_ISO15693.Controls.Add(this.label4);
			this.pnl_ISO15693.Controls.Add(this.label1);
			this.pnl_ISO15693.Controls.Add(this.lv_ISO15693);
			this.pnl_ISO15693.Controls.Add(this.bt_15693Write);
			this.pnl_ISO15693.Controls.Add(this.bt_15693Read);
			this.pnl_ISO15693.Controls.Add(this.bt_15693_ret);
			this.pnl_ISO15693.Location = new System.Drawing.Point(0, 0);
			this.pnl_ISO15693.Name = "pnl_ISO15693";
			this.pnl_ISO15693.Size = new System.Drawing.Size(240, 320);
			// 
			// tb_OperaSize
			// 
			this.tb_OperaSize.Location = new System.Drawing.Point(198, 216);
			this.tb_OperaSize.Name = "tb_OperaSize";
			this.tb_OperaSize.Size = new System.Drawing.Size(27, 21);
			this.tb_OperaSize.TabIndex = 14;
			// 
			// tb_BlockNo
			// 
			this.tb_BlockNo.Location = new System.Drawing.Point(129, 217);
			this.tb_BlockNo.Name = "tb_BlockNo";
			this.tb_BlockNo.Size = new System.Drawing.Size(31, 21);
			this.tb_BlockNo.TabIndex = 12;
			// 
			// lb_15693Size
			// 
			this.lb_15693Size.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.lb_15693Size.Location = new System.Drawing.Point(166, 197);
			this.lb_15693Size.Name = "lb_15693Size";
			this.lb_15693Size.Size = new System.Drawing.Size(59, 20);
			// 
			// lb_15693Blocks
			// 
			this.lb_15693Blocks.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.lb_15693Blocks.Location = new System.Drawing.Point(74, 197);
			this.lb_15693Blocks.Name = "lb_15693Blocks";
			this.lb_15693Blocks.Size = new System.Drawing.Size(49, 20);
			// 
			// lb_15693UID
			// 
			this.lb_15693UID.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.lb_15693UID.Location = new System.Drawing.Point(61, 175);
			this.lb_15693UID.Name = "lb_15693UID";
			this.lb_15693UID.Size = new System.Drawing.Size(164, 20);
			// 
			// tb_15693Data
			// 
			this.tb_15693Data.Location = new System.Drawing.Point(61, 242);
			this.tb_15693Data.Name = "tb_15693Data";
			this.tb_15693Data.Size = new System.Drawing.Size(164, 21);
			this.tb_15693Data.TabIndex = 6;
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label6.Location = new System.Drawing.Point(166, 217);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(36, 20);
			this.label6.Text = "Size";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(129, 197);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(46, 20);
			this.label2.Text = "Size:";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(15, 241);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(59, 20);
			this.label3.Text = "Data:";
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label5.Location = new System.Drawing.Point(16, 175);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(49, 20);
			this.label5.Text = "UID:";
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label4.Location = new System.Drawing.Point(16, 217);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(114, 20);
			this.label4.Text = "Operate Block:";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(16, 197);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(59, 20);
			this.label1.Text = "Blocks:";
			// 
			// lv_ISO15693
			// 
			this.lv_ISO15693.Columns.Add(this.ch_UID);
			this.lv_ISO15693.Columns.Add(this.ch_times);
			this.lv_ISO15693.Location = new System.Drawing.Point(15, 17);
			this.lv_ISO15693.Name = "lv_ISO15693";
			this.lv_ISO15693.Size = new System.Drawing.Size(210, 155);
			this.lv_ISO15693.TabIndex = 2;
			this.lv_ISO15693.View = System.Windows.Forms.View.Details;
			this.lv_ISO15693.SelectedIndexChanged += new System.EventHandler(this.lv_ISO15693_SelectedIndexChanged);
			// 
			// ch_UID
			// 
			this.ch_UID.Text = "UID:";
			this.ch_UID.Width = 147;
			// 
			// ch_times
			// 
			this.ch_times.Text = "Times";
			this.ch_times.Width = 60;
			// 
			// bt_15693Write
			// 
			this.bt_15693Write.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.bt_15693Write.Location = new System.Drawing.Point(91, 273);
			this.bt_15693Write.Name = "bt_15693Write";
			this.bt_15693Write.Size = new System.Drawing.Size(59, 30);
			this.bt_15693Write.TabIndex = 1;
			this.bt_15693Write.Text = "Write";
			this.bt_15693Write.Click += new System.EventHandler(this.bt_15693Write_Click);
			// 
			// bt_15693Read
			// 
			this.bt_15693Read.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.bt_15693Read.Location = new System.Drawing.Point(16, 273);
			this.bt_15693Read.Name = "bt_15693Read";
			this.bt_15693Read.Size = new System.Drawing.Size(59, 30);
			this.bt_15693Read.TabIndex = 1;
			this.bt_15693Read.Text = "Read";
			this.bt_15693Read.Click += new System.EventHandler(this.bt_15693Read_Click);
			// 
			// bt_ISO14443A
			// 
			this.bt_ISO14443A.Location = new System.Drawing.Point(61, 67);
			this.bt_ISO14443A.Name = "bt_ISO14443A";
			this.bt_ISO14443A.Size = new System.Drawing.Size(114, 32);
			this.bt_ISO14443A.TabIndex = 1;
			this.bt_ISO14443A.Text = "ISO14443A";
			this.bt_ISO14443A.Click += new System.EventHandler(this.bt_ISO14443A_Click);
			// 
			// bt_ISO14443B
			// 
			this.bt_ISO14443B.Location = new System.Drawing.Point(61, 105);
			this.bt_ISO14443B.Name = "bt_ISO14443B";
			this.bt_ISO14443B.Size = new System.Drawing.Size(114, 32);
			this.bt_ISO14443B.TabIndex = 1;
			this.bt_ISO14443B.Text = "ISO14443B";
			this.bt_ISO14443B.Click += new System.EventHandler(this.bt_ISO14443B_Click);
			// 
			// pnl_ISO14443A
			// 
			this.pnl_ISO14443A.Controls.Add(this.lv_ISO14443A);
			this.pnl_ISO14443A.Controls.Add(this.bt_14443P3AReturn);
			this.pnl_ISO14443A.Enabled = false;
			this.pnl_ISO14443A.Location = new System.Drawing.Point(0, 0);
			this.pnl_ISO14443A.Name = "pnl_ISO14443A";
			this.pnl_ISO14443A.Size = new System.Drawing.Size(240, 320);
			this.pnl_ISO14443A.Visible = false;
			// 
			// lv_ISO14443A
			// 
			this.lv_ISO14443A.Columns.Add(this.columnHeader1);
			this.lv_ISO14443A.Columns.Add(this.columnHeader2);
			this.lv_ISO14443A.Columns.Add(this.columnHeader3);
			this.lv_ISO14443A.Location = new System.Drawing.Point(15, 17);
			this.lv_ISO14443A.Name = "lv_ISO14443A";
			this.lv_ISO14443A.Size = new System.Drawing.Size(210, 244);
			this.lv_ISO14443A.TabIndex = 2;
			this.lv_ISO14443A.View = System.Windows.Forms.View.Details;
			this.lv_ISO14443A.SelectedIndexChanged += new System.EventHandler(this.lv_ISO14443A_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "UID:";
			this.columnHeader1.Width = 77;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Type";
			this.columnHeader2.Width = 38;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Times";
			this.columnHeader3.Width = 101;
			// 
			// bt_14443P3AReturn
			// 
			this.bt_14443P3AReturn.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.bt_14443P3AReturn.Location = new System.Drawing.Point(15, 273);
			this.bt_14443P3AReturn.Name = "bt_14443P3AReturn";
			this.bt_14443P3AReturn.Size = new System.Drawing.Size(210, 30);
			this.bt_14443P3AReturn.TabIndex = 1;
			this.bt_14443P3AReturn.Text = "Return";
			this.bt_14443P3AReturn.Click += new System.EventHandler(this.bt_14443P3AReturn_Click);
			// 
			// tb_P3ABlockNo
			// 
			this.tb_P3ABlockNo.Location = new System.Drawing.Point(91, 203);
			this.tb_P3ABlockNo.Name = "tb_P3ABlockNo";
			this.tb_P3ABlockNo.Size = new System.Drawing.Size(42, 21);
			this.tb_P3ABlockNo.TabIndex = 14;
			this.tb_P3ABlockNo.Text = "0";
			// 
			// tb_P3ASeNo
			// 
			this.tb_P3ASeNo.Location = new System.Drawing.Point(91, 179);
			this.tb_P3ASeNo.Name = "tb_P3ASeNo";
			this.tb_P3ASeNo.Size = new System.Drawing.Size(42, 21);
			this.tb_P3ASeNo.TabIndex = 12;
			this.tb_P3ASeNo.Text = "0";
			// 
			// lb_14443ASize
			// 
			this.lb_14443ASize.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.lb_14443ASize.Location = new System.Drawing.Point(178, 67);
			this.lb_14443ASize.Name = "lb_14443ASize";
			this.lb_14443ASize.Size = new System.Drawing.Size(59, 21);
			// 
			// lb_14443AUid
			// 
			this.lb_14443AUid.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.lb_14443AUid.Location = new System.Drawing.Point(62, 43);
			this.lb_14443AUid.Name = "lb_14443AUid";
			this.lb_14443AUid.Size = new System.Drawing.Size(158, 21);
			// 
			// tb_P3AData
			// 
			this.tb_P3AData.Location = new System.Drawing.Point(62, 227);
			this.tb_P3AData.MaxLength = 64;
			this.tb_P3AData.Multiline = true;
			this.tb_P3AData.Name = "tb_P3AData";
			this.tb_P3AData.Size = new System.Drawing.Size(164, 40);
			this.tb_P3AData.TabIndex = 6;
			this.tb_P3AData.Text = "00000000";
			// 
			// label7
			// 
			this.label7.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label7.Location = new System.Drawing.Point(19, 179);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(69, 21);
			this.label7.Text = "Sector";
			// 
			// label11
			// 
			this.label11.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label11.Location = new System.Drawing.Point(129, 67);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(46, 21);
			this.label11.Text = "Size:";
			// 
			// label12
			// 
			this.label12.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label12.Location = new System.Drawing.Point(17, 233);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(59, 21);
			this.label12.Text = "Data:";
			// 
			// label13
			// 
			this.label13.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label13.Location = new System.Drawing.Point(20, 43);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(53, 21);
			this.label13.Text = "UID:";
			// 
			// label14
			// 
			this.label14.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.label14.Location = new System.Drawing.Point(33, 146);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(184, 21);
			this.label14.Text = "Operate information";
			// 
			// label15
			// 
			this.label15.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label15.Location = new System.Drawing.Point(20, 94);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(54, 20);
			this.label15.Text = "PartA:";
			// 
			// tm_iso14443A
			// 
			this.tm_iso14443A.Tick += new System.EventHandler(this.tm_iso14443A_Tick);
			// 
			// pnl_opera14443P3A
			// 
			this.pnl_opera14443P3A.Controls.Add(this.bt_Test);
			this.pnl_opera14443P3A.Controls.Add(this.tb_P3AData);
			this.pnl_opera14443P3A.Controls.Add(this.bt_OperaReturn);
			this.pnl_opera14443P3A.Controls.Add(this.tb_P3ABlockNo);
			this.pnl_opera14443P3A.Controls.Add(this.bt_14443P3AWrite);
			this.pnl_opera14443P3A.Controls.Add(this.bt_14443P3ARead);
			this.pnl_opera14443P3A.Controls.Add(this.label9);
			this.pnl_opera14443P3A.Controls.Add(this.lb_P3APart1);
			this.pnl_opera14443P3A.Controls.Add(this.label14);
			this.pnl_opera14443P3A.Controls.Add(this.tb_P3ASeNo);
			this.pnl_opera14443P3A.Controls.Add(this.label15);
			this.pnl_opera14443P3A.Controls.Add(this.lb_P3APart2);
			this.pnl_opera14443P3A.Controls.Add(this.lb_P3ASections);
			this.pnl_opera14443P3A.Controls.Add(this.lb_P3ASize);
			this.pnl_opera14443P3A.Controls.Add(this.lb_14443ASize);
			this.pnl_opera14443P3A.Controls.Add(this.label13);
			this.pnl_opera14443P3A.Controls.Add(this.label12);
			this.pnl_opera14443P3A.Controls.Add(this.lb_14443AUid);
			this.pnl_opera14443P3A.Controls.Add(this.label11);
			this.pnl_opera14443P3A.Controls.Add(this.label17);
			this.pnl_opera14443P3A.Controls.Add(this.label8);
			this.pnl_opera14443P3A.Controls.Add(this.label7);
			this.pnl_opera14443P3A.Controls.Add(this.label18);
			this.pnl_opera14443P3A.Enabled = false;
			this.pnl_opera14443P3A.Location = new System.Drawing.Point(0, 0);
			this.pnl_opera14443P3A.Name = "pnl_opera14443P3A";
			this.pnl_opera14443P3A.Size = new System.Drawing.Size(240, 320);
			// 
			// bt_Test
			// 
			this.bt_Test.Location = new System.Drawing.Point(152, 181);
			this.bt_Test.Name = "bt_Test";
			this.bt_Test.Size = new System.Drawing.Size(65, 44);
			this.bt_Test.TabIndex = 31;
			this.bt_Test.Text = "e-wallet";
			this.bt_Test.Click += new System.EventHandler(this.bt_Test_Click);
			// 
			// bt_OperaReturn
			// 
			this.bt_OperaReturn.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.bt_OperaReturn.Location = new System.Drawing.Point(167, 273);
			this.bt_OperaReturn.Name = "bt_OperaReturn";
			this.bt_OperaReturn.Size = new System.Drawing.Size(59, 30);
			this.bt_OperaReturn.TabIndex = 1;
			this.bt_OperaReturn.Text = "Return";
			this.bt_OperaReturn.Click += new System.EventHandler(this.bt_OperaReturn_Click);
			// 
			// bt_14443P3AWrite
			// 
			this.bt_14443P3AWrite.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.bt_14443P3AWrite.Location = new System.Drawing.Point(92, 273);
			this.bt_14443P3AWrite.Name = "bt_14443P3AWrite";
			this.bt_14443P3AWrite.Size = new System.Drawing.Size(59, 30);
			this.bt_14443P3AWrite.TabIndex = 1;
			this.bt_14443P3AWrite.Text = "Write";
			this.bt_14443P3AWrite.Click += new System.EventHandler(this.bt_14443P3AWrite_Click);
			// 
			// bt_14443P3ARead
			// 
			this.bt_14443P3ARead.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.bt_14443P3ARead.Location = new System.Drawing.Point(17, 273);
			this.bt_14443P3ARead.Name = "bt_14443P3ARead";
			this.bt_14443P3ARead.Size = new System.Drawing.Size(59, 30);
			this.bt_14443P3ARead.TabIndex = 1;
			this.bt_14443P3ARead.Text = "Read";
			this.bt_14443P3ARead.Click += new System.EventHandler(this.bt_14443P3ARead_Click);
			// 
			// label9
			// 
			this.label9.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.label9.Location = new System.Drawing.Point(53, 17);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(154, 21);
			this.label9.Text = "Card information";
			// 
			// lb_P3APart1
			// 
			this.lb_P3APart1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
			this.lb_P3APart1.Location = new System.Drawing.Point(65, 96);
			this.lb_P3APart1.Name = "lb_P3APart1";
			this.lb_P3APart1.Size = new System.Drawing.Size(161, 21);
			// 
			// lb_P3APart2
			// 
			this.lb_P3APart2.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
			this.lb_P3APart2.Location = new System.Drawing.Point(70, 122);
			this.lb_P3APart2.Name = "lb_P3APart2";
			this.lb_P3APart2.Size = new System.Drawing.Size(155, 20);
			// 
			// lb_P3ASections
			// 
			this.lb_P3ASections.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.lb_P3ASections.Location = new System.Drawing.Point(91, 67);
			this.lb_P3ASections.Name = "lb_P3ASections";
			this.lb_P3ASections.Size = new System.Drawing.Size(39, 21);
			// 
			// lb_P3ASize
			// 
			this.lb_P3ASize.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.lb_P3ASize.Location = new System.Drawing.Point(167, 67);
			this.lb_P3ASize.Name = "lb_P3ASize";
			this.lb_P3ASize.Size = new System.Drawing.Size(51, 21);
			// 
			// label17
			// 
			this.label17.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label17.Location = new System.Drawing.Point(21, 203);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(76, 21);
			this.label17.Text = "BlockNo.";
			// 
			// label8
			// 
			this.label8.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label8.Location = new System.Drawing.Point(18, 67);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(76, 21);
			this.label8.Text = "Sector:";
			// 
			// label18
			// 
			this.label18.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label18.Location = new System.Drawing.Point(21, 120);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(54, 20);
			this.label18.Text = "PartB:";
			// 
			// pnl_Test
			// 
			this.pnl_Test.Controls.Add(this.tb_TPData);
			this.pnl_Test.Controls.Add(this.tb_TPSecVal);
			this.pnl_Test.Controls.Add(this.tb_TPValue);
			this.pnl_Test.Controls.Add(this.tb_TPDesAddr);
			this.pnl_Test.Controls.Add(this.tb_TPAddr);
			this.pnl_Test.Controls.Add(this.label22);
			this.pnl_Test.Controls.Add(this.label20);
			this.pnl_Test.Controls.Add(this.label19);
			this.pnl_Test.Controls.Add(this.label21);
			this.pnl_Test.Controls.Add(this.label16);
			this.pnl_Test.Controls.Add(this.bt_TPWrite);
			this.pnl_Test.Controls.Add(this.bt_TPDecTo);
			this.pnl_Test.Controls.Add(this.bt_TPSub);
			this.pnl_Test.Controls.Add(this.bt_TPAddTo);
			this.pnl_Test.Controls.Add(this.bt_TPAdd);
			this.pnl_Test.Controls.Add(this.bt_TPRead);
			this.pnl_Test.Controls.Add(this.bt_TPActive);
			this.pnl_Test.Controls.Add(this.bt_TPRestor);
			this.pnl_Test.Controls.Add(this.bt_TestClose);
			this.pnl_Test.Controls.Add(this.label10);
			this.pnl_Test.Location = new System.Drawing.Point(0, 0);
			this.pnl_Test.Name = "pnl_Test";
			this.pnl_Test.Size = new System.Drawing.Size(240, 320);
			// 
			// tb_TPData
			// 
			this.tb_TPData.Location = new System.Drawing.Point(30, 155);
			this.tb_TPData.Multiline = true;
			this.tb_TPData.Name = "tb_TPData";
			this.tb_TPData.Size = new System.Drawing.Size(181, 37);
			this.tb_TPData.TabIndex = 2;
			// 
			// tb_TPSecVal
			// 
			this.tb_TPSecVal.Location = new System.Drawing.Point(156, 110);
			this.tb_TPSecVal.Name = "tb_TPSecVal";
			this.tb_TPSecVal.Size = new System.Drawing.Size(70, 21);
			this.tb_TPSecVal.TabIndex = 2;
			this.tb_TPSecVal.Text = "200";
			// 
			// tb_TPValue
			// 
			this.tb_TPValue.Location = new System.Drawing.Point(64, 109);
			this.tb_TPValue.Name = "tb_TPValue";
			this.tb_TPValue.Size = new System.Drawing.Size(68, 21);
			this.tb_TPValue.TabIndex = 2;
			this.tb_TPValue.Text = "1000";
			// 
			// tb_TPDesAddr
			// 
			this.tb_TPDesAddr.Location = new System.Drawing.Point(84, 81);
			this.tb_TPDesAddr.Name = "tb_TPDesAddr";
			this.tb_TPDesAddr.Size = new System.Drawing.Size(50, 21);
			this.tb_TPDesAddr.TabIndex = 2;
			this.tb_TPDesAddr.Text = "5";
			// 
			// tb_TPAddr
			// 
			this.tb_TPAddr.Location = new System.Drawing.Point(84, 54);
			this.tb_TPAddr.Name = "tb_TPAddr";
			this.tb_TPAddr.Size = new System.Drawing.Size(50, 21);
			this.tb_TPAddr.TabIndex = 2;
			this.tb_TPAddr.Text = "4";
			// 
			// label22
			// 
			this.label22.Location = new System.Drawing.Point(134, 110);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(25, 20);
			this.label22.Text = "+/-";
			// 
			// label20
			// 
			this.label20.Location = new System.Drawing.Point(25, 109);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(44, 20);
			this.label20.Text = "Value:";
			// 
			// label19
			// 
			this.label19.Location = new System.Drawing.Point(28, 133);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(80, 19);
			this.label19.Text = "Infomation:";
			// 
			// label21
			// 
			this.label21.Location = new System.Drawing.Point(22, 82);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(72, 20);
			this.label21.Text = "Des Block:";
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(22, 54);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(61, 20);
			this.label16.Text = "Src Block:";
			// 
			// bt_TPWrite
			// 
			this.bt_TPWrite.Location = new System.Drawing.Point(139, 228);
			this.bt_TPWrite.Name = "bt_TPWrite";
			this.bt_TPWrite.Size = new System.Drawing.Size(72, 20);
			this.bt_TPWrite.TabIndex = 1;
			this.bt_TPWrite.Text = "Write";
			this.bt_TPWrite.Click += new System.EventHandler(this.bt_TPWrite_Click);
			// 
			// bt_TPDecTo
			// 
			this.bt_TPDecTo.Location = new System.Drawing.Point(138, 254);
			this.bt_TPDecTo.Name = "bt_TPDecTo";
			this.bt_TPDecTo.Size = new System.Drawing.Size(72, 20);
			this.bt_TPDecTo.TabIndex = 1;
			this.bt_TPDecTo.Text = "Dec To";
			this.bt_TPDecTo.Click += new System.EventHandler(this.bt_TPDecTo_Click);
			// 
			// bt_TPSub
			// 
			this.bt_TPSub.Location = new System.Drawing.Point(139, 202);
			this.bt_TPSub.Name = "bt_TPSub";
			this.bt_TPSub.Size = new System.Drawing.Size(72, 20);
			this.bt_TPSub.TabIndex = 1;
			this.bt_TPSub.Text = "Decresment";
			this.bt_TPSub.Click += new System.EventHandler(this.bt_TPSub_Click);
			// 
			// bt_TPAddTo
			// 
			this.bt_TPAddTo.Location = new System.Drawing.Point(30, 254);
			this.bt_TPAddTo.Name = "bt_TPAddTo";
			this.bt_TPAddTo.Size = new System.Drawing.Size(72, 20);
			this.bt_TPAddTo.TabIndex = 1;
			this.bt_TPAddTo.Text = "Add To";
			this.bt_TPAddTo.Click += new System.EventHandler(this.bt_TPAddTo_Click);
			// 
			// bt_TPAdd
			// 
			this.bt_TPAdd.Location = new System.Drawing.Point(30, 202);
			this.bt_TPAdd.Name = "bt_TPAdd";
			this.bt_TPAdd.Size = new System.Drawing.Size(72, 20);
			this.bt_TPAdd.TabIndex = 1;
			this.bt_TPAdd.Text = "Add";
			this.bt_TPAdd.Click += new System.EventHandler(this.bt_TPAdd_Click);
			// 
			// bt_TPRead
			// 
			this.bt_TPRead.Location = new System.Drawing.Point(30, 228);
			this.bt_TPRead.Name = "bt_TPRead";
			this.bt_TPRead.Size = new System.Drawing.Size(72, 20);
			this.bt_TPRead.TabIndex = 1;
			this.bt_TPRead.Text = "Read";
			this.bt_TPRead.Click += new System.EventHandler(this.bt_TPRead_Click);
			// 
			// bt_TPActive
			// 
			this.bt_TPActive.Location = new System.Drawing.Point(30, 282);
			this.bt_TPActive.Name = "bt_TPActive";
			this.bt_TPActive.Size = new System.Drawing.Size(72, 20);
			this.bt_TPActive.TabIndex = 1;
			this.bt_TPActive.Text = "Active";
			this.bt_TPActive.Click += new System.EventHandler(this.bt_TPTran_Click);
			// 
			// bt_TPRestor
			// 
			this.bt_TPRestor.Location = new System.Drawing.Point(139, 54);
			this.bt_TPRestor.Name = "bt_TPRestor";
			this.bt_TPRestor.Size = new System.Drawing.Size(72, 20);
			this.bt_TPRestor.TabIndex = 1;
			this.bt_TPRestor.Text = "Restore";
			this.bt_TPRestor.Click += new System.EventHandler(this.bt_TPRestor_Click);
			// 
			// bt_TestClose
			// 
			this.bt_TestClose.Location = new System.Drawing.Point(139, 283);
			this.bt_TestClose.Name = "bt_TestClose";
			this.bt_TestClose.Size = new System.Drawing.Size(71, 20);
			this.bt_TestClose.TabIndex = 1;
			this.bt_TestClose.Text = "Close";
			this.bt_TestClose.Click += new System.EventHandler(this.bt_TestClose_Click);
			// 
			// label10
			// 
			this.label10.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
			this.label10.Location = new System.Drawing.Point(64, 12);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(133, 35);
			this.label10.Text = "e-wallet";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(922, 539);
			this.Controls.Add(this.pnl_Test);
			this.Controls.Add(this.pnl_opera14443P3A);
			this.Controls.Add(this.pnl_ISO14443A);
			this.Controls.Add(this.pnl_ISO15693);
			this.Controls.Add(this.bt_close);
			this.Controls.Add(this.bt_ISO14443B);
			this.Controls.Add(this.bt_ISO14443A);
			this.Controls.Add(this.bt_ISO15693);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "MainForm";
			this.Text = "  ";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.pnl_ISO15693.ResumeLayout(false);
			this.pnl_ISO14443A.ResumeLayout(false);
			this.pnl_opera14443P3A.ResumeLayout(false);
			this.pnl_Test.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Hides the input button window. A show command of 0 is SW_HIDE. Then it hides and
		/// disables every panel and stops both timers, so only the protocol buttons respond and no
		/// polling runs until a protocol's Init succeeds.
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			ShowWindow(FindWindow("MS_SIPBUTTON",null), 0);
			pnl_ISO15693.Hide();
			pnl_ISO14443A.Hide();
			pnl_opera14443P3A.Hide();
			pnl_Test.Hide();
			pnl_Test.Enabled = false;
			pnl_opera14443P3A.Enabled = false;
			pnl_ISO14443A.Enabled = false;
			pnl_ISO15693.Enabled = false;
			tm_iso14443A.Enabled = false;
			tm_iso15693.Enabled = false;

			bt_close.Focus();
		}
		/// <summary>
		/// Counts sightings per UID in a two-column list. It matches on the first column's text
		/// and, if found, adds one to the count text in column 1: a row reading "3" becomes "4". An
		/// unseen UID is appended and scrolled into view. The count text must parse as an integer,
		/// and exceptions from adding are swallowed.
		/// </summary>
		public void AddUid(ListView listView1, ListViewItem item)
		{
			ListViewItem item_tmp;
			int itemCount = listView1.Items.Count;
			for (int i=0; i<itemCount; i++)
			{
				item_tmp = listView1.Items[i];
				if(item_tmp.SubItems[0].Text == item.SubItems[0].Text)
				{
					 int temp=Convert.ToInt32(item_tmp.SubItems[1].Text);
					temp++;
					item_tmp.SubItems[1].Text=temp.ToString();
					listView1.Update();//solving the problem in ListView not to be updated real-time
					GC.Collect();       //remind the System of running the gabbish collection
					return;
										
				}
			}			
			
			try
			{
				listView1.Items.Add(item);
				listView1.EnsureVisible(listView1.Items.Count-1);
			}
			catch(Exception ex)
			{
				ex.GetType ();
			}
		}
		/// <summary>
		/// Signature shared by AddUid and AddUid14443P3A, so either can be marshalled onto the
		/// form's thread with Invoke.
		/// </summary>
		delegate void RefreshList(ListView listView1, ListViewItem item);

		/// <summary>
		/// Builds a row with the UID and a starting count of "1", then runs AddUid through Invoke.
		/// Invoke waits for AddUid to finish, so the list reflects the card before this returns.
		/// </summary>
		public void RFAddUid(ListView lv,string Uid)
		{
			
			GC.Collect();       //remind the System of running the gabbish collection
			ListViewItem item=new ListViewItem();
			item.SubItems.Clear();
			item.SubItems[0].Text=Uid;
			item.SubItems.Add("1");
			RefreshList RLuv=new RefreshList(AddUid);
			this.Invoke (RLuv, new object[] { lv, item });
		}
		/// <summary>
		/// Same counting as AddUid, but for the three-column 14443A list, where column 1 holds the
		/// card type and the count sits in column 2.
		/// </summary>
		public void AddUid14443P3A(ListView listView1, ListViewItem item)
		{
			ListViewItem item_tmp;
			int itemCount = listView1.Items.Count;
			for (int i=0; i<itemCount; i++)
			{
				item_tmp = listView1.Items[i];
				if(item_tmp.SubItems[0].Text == item.SubItems[0].Text)
				{
					 int temp=Convert.ToInt32(item_tmp.SubItems[2].Text);
					temp++;
					item_tmp.SubItems[2].Text=temp.ToString();
					listView1.Update();//solving the problem in ListView not to be updated real-time
					GC.Collect();       //remind the System of running the gabbish collection
					return;
										
				}
			}			
			
			try
			{
				listView1.Items.Add(item);
				listView1.EnsureVisible(listView1.Items.Count-1);
			}
			catch(Exception ex)
			{
				ex.GetType ();
			}
		}
		/// <summary>
		/// Builds a UID, type, "1" row and always targets lv_ISO14443A.
		/// </summary>
		public void RFAddUid14443P3A(string Uid,string type)
		{
			
			GC.Collect();       //remind the System of running the gabbish collection
			ListViewItem item=new ListViewItem();
			item.SubItems.Clear();
			item.SubItems[0].Text=Uid;
			item.SubItems.Add(type);
			item.SubItems.Add("1");
			RefreshList RLuv=new RefreshList(AddUid14443P3A);
			this.Invoke (RLuv, new object[] { lv_ISO14443A, item });
		}
		/// <summary>
		/// The 14443A list panel is shown and polling starts only if reader init succeeds.
		/// </summary>
		private void bt_ISO14443A_Click(object sender, System.EventArgs e)
		{
			if( ISO14443P3A.Init())
			{
				pnl_ISO14443A.Enabled=true;
				pnl_ISO14443A.Show  ();
				tm_iso14443A.Enabled = true;
			}
			else
				MessageBox.Show("ISO14443PA Init Failure!");
		}

		/// <summary>
		/// Opens the operate panel for the clicked card. Polling is paused first so a poll does not
		/// talk to the reader during activation. The row text is parsed as hex at half its length,
		/// so "A1B2C3D4" gives 4 bytes. ActiveCard is always given length 4. If activation fails,
		/// polling resumes and the panel stays hidden.
		/// </summary>
		private void lv_ISO14443A_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int Ret = 0;
			string type = null;
      
			if(lv_ISO14443A.Items.Count < 1)
				return;
			if(lv_ISO14443A.SelectedIndices.Count < 1)
				return;

			SelectIndex = lv_ISO14443A.SelectedIndices[0];
			if(lv_ISO14443A.SelectedIndices[0] < 0)  
				return;  
			tm_iso14443A.Enabled = false;   
			UidIn = RC663.StringToHexByte(lv_ISO14443A.Items[SelectIndex].Text,lv_ISO14443A.Items[SelectIndex].Text.Length/2);
			Ret = ISO14443P3A.ActiveCard(UidIn,4,Uid,ref UidLen,ref Sak,ref MoreCard);
      if(Ret != 0)
			{
				tm_iso14443A.Enabled = true;
				return;
			}
      
			pnl_opera14443P3A.Enabled = true;
			pnl_opera14443P3A.Show();
			 lb_14443AUid.Text = lv_ISO14443A.Items[SelectIndex].Text;
			 type = lv_ISO14443A.Items[SelectIndex].SubItems[1].Text;
        // Sets the card geometry from the Type column. S50 is 16 sectors, 64 blocks of 16 bytes.
        // S70 is 40 sectors, 256 blocks. Any other type leaves the previous values and labels in
        // place.
        switch(type)
        {
            case "S50":
                 Section=16; 
                 Blocks=64;
                 BlockSize=16;
				 lb_P3ASections.Text = Section.ToString();
				 lb_P3ASize.Text = BlockSize.ToString()+"B";
				 lb_P3APart1.Text="0~15 Section 4 block";
				 lb_P3APart2.Text="";
                 break; 
            case "S70":
                 Section=40; 
                 Blocks=256;
                 BlockSize=16;
				 lb_P3ASections.Text = Section.ToString();
				 lb_P3ASize.Text = BlockSize.ToString()+"B";
				 lb_P3APart1.Text="0~31 Section 4 block";
                 lb_P3APart2.Text="32~39 Section 16 block"; 
                 break;           
 
        }
			
		}

		/// <summary>
		/// One poll. The timer is disabled for the body so slow reader calls cannot overlap a
		/// second tick. ActiveCard is called with no UID and length 0, asking for whichever card is
		/// present.
		/// </summary>
		private void tm_iso14443A_Tick(object sender, System.EventArgs e)
		{
			tm_iso14443A.Enabled = false;
			byte[] buff = null;
			byte length = 0;
			int Ret = 0;
			 Ret = ISO14443P3A.ActiveCard(buff,length,Uid,ref UidLen,ref Sak,ref MoreCard);
			 if(Ret != 0)
				 TimeOutCount = TimeOutCount + 1;
			 else
				 TimeOutCount = 0;

      // After more than 10 failed polls in a row with no UID, it appends a timestamped line and
      // the last error code to info.txt, resets the reader, beeps and restarts the count.
      if(TimeOutCount > 10 && UidLen <= 1)
			{
				// The true argument opens info.txt for appending, so earlier reset lines are kept.
				information = new StreamWriter("info.txt", true); 
				information.AutoFlush = true ;
				information.WriteLine("restart the rfid at " + DateTime.Now.ToString() + "Return Error Code: 0x"+ string.Format("{0:x4}", Ret));
				information.Close();
				ISO14443P3A.Reset();
				tm_iso14443A.Enabled = true;
        MessageBeep(0xFFFFFFFF);
				TimeOutCount = 0;
			}
			// A UID longer than one byte counts as a card. GetCardType maps Sak to a short label,
			// unknown types get a blank, and the row is added or its count bumped.
			if(UidLen > 1)
			{
				string uid = RC663.HexByteToString(Uid,UidLen);
				string type = null;
				switch(ISO14443P3A.GetCardType(Sak))
				{
					case ISO14443P3A.CardType.MFC_S50:
						type = "S50";
						break;
					case ISO14443P3A.CardType.MFC_S70:
						type = "S70";
						break;
					case ISO14443P3A.CardType.MIFARE_DESFIRE_CARD:
						type = "MDSF";
						break;
					case ISO14443P3A.CardType.MIFARE_ULTRALIGHT_CARD:
						type = "MFUL";
						break;
					default:
						type = " ";
						break;
				}
					RFAddUid14443P3A(uid,type);
				
				MessageBeep(0xFFFFFFFF);
			}
			tm_iso14443A.Enabled = true;
		}

		/// <summary>
		/// Reads one 16-byte block of the active card. Sector and block are mapped to an absolute
		/// block number: sectors 0 to 31 hold 4 blocks, sectors 32 to 39 hold 16. Sector 5 block 2
		/// gives 22, and sector 33 block 7 gives 128 + 16 + 7 = 151. It then authenticates with a
		/// 12-byte key of 0xFF bytes, reads, and shows the result as hex.
		/// </summary>
		private void bt_14443P3ARead_Click(object sender, System.EventArgs e)
		{
			int Ret=0;
			byte[] key = new byte[12];
			byte[] Data = new byte[16];
			for(int i=0;i<12;i++)
			{
				key[i] = 0xFF;
			}
			string Value = null;
			int iSelect =0 ;
			int iBlock = 0;
			try
			{
				iSelect = int.Parse(tb_P3ASeNo.Text);
				iBlock = int.Parse(tb_P3ABlockNo.Text);
			}
			catch(System.Exception)
			{
				tb_P3AData.Text = "Section or Block is empty";
				return;
			}
			// Both ranges are accepted for any card type. The S50 geometry set at selection is not
			// consulted here.
			if(iSelect < 32 && iSelect >= 0 && iBlock < 4 && iBlock >= 0)
				iBlock = iSelect * 4 + iBlock;
			else if(iSelect > 31 && iSelect < 40 && iBlock >= 0 && iBlock < 16)
				iBlock = 32 * 4 + (iSelect - 32)*16+iBlock;
			else
			{
					tb_P3AData.Text="address is failure!";
					return;				
			}
			Ret =ISO14443P3A.MfcAuth((byte)iBlock,0x0A,key,UidIn,UidLen);
			if(Ret == 0)
			{
				Ret = ISO14443P3A.MfcRead((byte)iBlock, Data);
				if (Ret == 0)
				{	
					Value = RC663.HexByteToString(Data,16);
					tb_P3AData.Text = Value;
				}
				else
					tb_P3AData.Text="read block is failure!";
			}
			else
				tb_P3AData.Text="This block no access!";
		}

		/// <summary>
		/// Writes 16 bytes to one block. Parsing the first two characters as hex rejects text
		/// shorter than 2 characters or text that does not start with hex. The block is mapped
		/// exactly as in the read handler.
		/// </summary>
		private void bt_14443P3AWrite_Click(object sender, System.EventArgs e)
		{
			int Ret=0;
			byte[] key = new byte[12];
			byte[] Data = new byte[16];
			for(int i=0;i<12;i++)
			{
				key[i] = 0xFF;
			}
			int iSelect =0 ;
			int iBlock = 0;
			int iFirstData = 0;
			try
			{
				iSelect = int.Parse(tb_P3ASeNo.Text);
				iBlock = int.Parse(tb_P3ABlockNo.Text);
				iFirstData = int.Parse(tb_P3AData.Text.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
			}
			catch(System.Exception)
			{
				tb_P3AData.Text = "Section Data or Block is wrong";
				return;
			}
			if(iSelect < 32 && iSelect >= 0 && iBlock < 4 && iBlock >= 0)
				iBlock = iSelect * 4 + iBlock;
			else if(iSelect > 31 && iSelect < 40 && iBlock >= 0 && iBlock < 16)
				iBlock = 32 * 4 + (iSelect - 32)*16+iBlock;
			else
			{
				tb_P3AData.Text="address is failure!";
				return;				
			}
			// Refuses the last block of each sector. Below 128 that is every block where block mod
			// 4 is 3: sector 2 block 3 gives 11, which is refused. From 128 up it is every block
			// where (block - 128) mod 16 is 15: sector 32 block 15 gives 143, which is refused.
			if(iBlock < 128)
			{
				if((iBlock % 4) == 3)
				{
					tb_P3AData.Text = "This block is password's block !";
					return;
				}
			}
			else
			{
				if(((iBlock-128)%16 == 15))
				{
					tb_P3AData.Text = "This block is password's block !";
					return;
				}
			}
	  	// Authentication runs before the data text is converted, so bad hex is reported only after
	  	// the card has been authenticated. StringToHexByte returns null when 16 bytes cannot be
	  	// taken from the text.
	  	Ret = ISO14443P3A.MfcAuth((byte)iBlock,0x0A,key,UidIn,UidLen);
			Data = RC663.StringToHexByte(tb_P3AData.Text,16);
			if(Data == null)
			{
				tb_P3AData.Text = "Section Data or Block is wrong";
				return;
			}
			if(Ret == 0)
			{
				Ret = ISO14443P3A.MfcWrite((byte)iBlock, Data);			
				if (Ret == 0)
				{	
					tb_P3AData.Text = "Write block is success!";
				}
				else
					tb_P3AData.Text="Write block is failure!";
			}
			else
				tb_P3AData.Text="This block no access!";
		}

		/// <summary>
		/// Goes back from the operate panel to the card list and resumes polling.
		/// </summary>
		private void bt_OperaReturn_Click(object sender, System.EventArgs e)
		{
			tm_iso14443A.Enabled = true; 
			pnl_ISO14443A.Enabled = true;
			pnl_ISO14443A.Show();			
			pnl_opera14443P3A.Enabled = false;
			pnl_opera14443P3A.Hide();
		}

		/// <summary>
		/// Leaves the 14443A screen. It stops polling, empties the list and releases the reader, so
		/// the next visit needs a fresh Init through the protocol button.
		/// </summary>
		private void bt_14443P3AReturn_Click(object sender, System.EventArgs e)
		{
			tm_iso14443A.Enabled = false; 
			pnl_ISO14443A.Enabled = false;
			pnl_ISO14443A.Hide();
			lv_ISO14443A.Items.Clear();
			ISO14443P3A.Release();
		}

		/// <summary>
		/// Initialises the BAL and HAL layers, applies protocol settings with argument 0x02, shows
		/// the parsed result in a message box and disposes at once. No panel or polling is
		/// involved.
		/// </summary>
		private void bt_ISO14443B_Click(object sender, System.EventArgs e)
		{
			if(ISO14443B.InitBal() && ISO14443B.InitHal())
			{
				MessageBox.Show("ISO14443B " + ISO14443B.ParseError(ISO14443B.phhalHw_ApplyProtocolSettings(ISO14443B.phalDataparam, 0x02)));
				ISO14443B.Dispose();
			}
			else
				MessageBox.Show("ISO14443B Init Failure!");
		}

		/// <summary>
		/// The 15693 panel is shown and polling starts only after a successful init. On failure,
		/// polling is forced off.
		/// </summary>
		private void bt_ISO15693_Click(object sender, System.EventArgs e)
		{
			if(!ISO15693.Init())
			{
				tm_iso15693.Enabled =false;
				MessageBox.Show("ISO15693 card init is failure!",
					"failure notice", MessageBoxButtons.OK, 
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}
			else
			{
				pnl_ISO15693.Enabled = true;
				pnl_ISO15693.Show();
				tm_iso15693.Enabled = true;
			}
		}
		/// <summary>
		/// Recursive anticollision over 16 time slots. Inventory is issued with the current mask,
		/// then each slot is examined. Ret 0 means one tag answered, and its 8-byte UID is kept. A
		/// low byte of 0x02 or 0x03 makes it extend the mask by 4 bits with the slot number and
		/// recurse. SendEof then advances to the next slot. The first pass tests the Inventory
		/// result, and later passes test the previous SendEof result.
		/// </summary>
		private void scan_card_ISO15693(List<string> cards,
			byte[] Mask,
            byte MaskLen,
			byte[] OldMask,
			byte OldLen,
			byte OldSlot)
		{

			byte Afi = 0x00;
            byte AfiFlag = 0x02;
            byte Extended = 0x00;
            byte[] DsfID = new byte[0x01];
            byte[] buff = new byte[10];      
            byte[] SepDsfID = new byte[0x01];
            byte[] SepBuff = new byte[0x01];
            ushort[] NrLmt = new ushort[0x01];

			byte[]NewMask = new byte[8];
			byte MMaskLen = 0;
            byte SlotCount = 0;
            int Ret = 0;
            byte[] PassWord = new byte[16];

			int i;
			// Takes a copy so the parent's Mask array, which the closing Inventory reuses as
			// OldMask, is not changed by the nibble writes below.
			for (i = 0; i < 8; i++)    
				NewMask[i] = Mask[i];

			MMaskLen = MaskLen; 

            //Inventory(byte AfiFlag, byte Extended, byte[] Mask, byte MaskLen, byte[] DsfID, byte[] UID)
			Ret = ISO15693.Inventory(AfiFlag, Extended, Mask, MaskLen, DsfID, buff);         

			{
				for (SlotCount = 0; SlotCount < 0x10; SlotCount++)
				{
					if(Ret == 0)
					{
						cards.Add(RC663.HexByteToString(buff,8));
						MessageBeep(0xFFFFFFFF);
					}
					else if (((Ret & 0x00FF) == 0x03) || ((Ret & 0x00FF) == 0x02))      
					{
						byte mark = 0;
						MMaskLen = (byte)(MaskLen + 0x04);
						// Adds the slot number as the next nibble. From length 0, MMaskLen becomes
						// 4 and bit 2 is set, so slot s goes into the low nibble of byte 0. One
						// level deeper, MMaskLen becomes 8, so the next slot t goes into the high
						// nibble of byte 0, giving (t << 4) | s.
						if (((MMaskLen >> 2) & 0x01) == 0x01)                     
						{								       
							mark = NewMask[(MMaskLen / 8)];
							mark = (byte)(mark & 0xF0);
							mark = (byte)(mark | SlotCount);
							NewMask[MaskLen / 8] = mark;
						}
						else         
						{								     
							mark = NewMask[(MMaskLen / 8)-1];
							mark = (byte)(mark & 0x0F);
							mark = (byte)(mark | (SlotCount << 4));
							NewMask[MaskLen / 8] = mark;
						}
						// Nested calls collect into card_uids, the same list the timer passes to
						// the top call.
						scan_card_ISO15693(card_uids, NewMask, MMaskLen, Mask, MaskLen, SlotCount);
					}
			
					//SendEof(byte AntennaNr, byte[] SepDsfID, byte[] SepUID, byte[] SepBuff, byte[] SepBuffLen, ushort[] NrLmt)
					Ret = ISO15693.SendEof(Afi, DsfID, buff, SepDsfID, SepBuff, NrLmt);
					// A return of high byte 0x02 with low byte 0x7F makes it release and re-init
					// the reader before the next slot.
					if ((((Ret & 0xFF00) >> 0x08) == 0x02) && ((Ret & 0xFF) == 0x7f))
					{
						ISO15693.Release();
						ISO15693.Init();
					}
				}
			}

			// Repeats the parent's Inventory and sends OldSlot EOFs, which returns the reader to
			// the parent's slot so the caller's loop continues in step. At the top level this is
			// an Inventory with an empty mask and no EOFs.
			Ret = ISO15693.Inventory(AfiFlag, Extended, OldMask, OldLen, DsfID, buff);
			for (i = 0; i < OldSlot; i++)
				Ret = ISO15693.SendEof(Afi, DsfID, buff, SepDsfID, SepBuff, NrLmt);
		}

		/// <summary>
		/// Each tick pauses polling, scans from an empty mask of length 0, and adds every UID found
		/// to the list, where repeats raise the Times count.
		/// </summary>
		private void tm_iso15693_Tick(object sender, System.EventArgs e)
		{
			tm_iso15693.Enabled=false;
			byte[] Mask;
			byte MaskLen = 0; 
			Mask = new byte[8];
			card_uids.Clear();			
			scan_card_ISO15693(card_uids, Mask, MaskLen, Mask, MaskLen, 0); 
			foreach(string i_tmp in card_uids)
				RFAddUid(lv_ISO15693, i_tmp);
			tm_iso15693.Enabled=true;
		}

		/// <summary>
		/// Leaves the 15693 screen and clears the list. The reader is not released here.
		/// </summary>
		private void bt_15693_ret_Click(object sender, System.EventArgs e)
		{
			tm_iso15693.Enabled=false;
			pnl_ISO15693.Hide();
			pnl_ISO15693.Enabled=false;
			lv_ISO15693.Items.Clear();
		}

		private void bt_close_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Selects one tag and reads its geometry. Polling is stopped before the empty-selection
		/// checks and is not turned back on in this handler.
		/// </summary>
		private void lv_ISO15693_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			tm_iso15693.Enabled = false;
			
			if(lv_ISO15693.Items.Count < 1)
				return;
			if(lv_ISO15693.SelectedIndices.Count < 1)
				return;

			SelectIndex = lv_ISO15693.SelectedIndices[0];
			if(lv_ISO15693.SelectedIndices[0] < 0)  
				return;  
			byte[] UIDS = new byte[8];
			byte[] TO = {0x40};
			byte[] Output = new byte[32];
			byte[] DsfID = new byte[8];
			ushort[] NrLmt = new ushort[0x01];
			byte[] SepBuff = new byte[0x01];
	
			int i, Ret;
			Ret = 0;
			// An Inventory with a zero-length mask, then up to 16 EOFs that stop at the first slot
			// returning 0.
			Ret = ISO15693.Inventory(0x2, 0x0, DsfID, 0x0, SepBuff, UIDS);
			
			for (i = 0; i < 0x10; i++)      
			{							
				Ret = ISO15693.SendEof(0, SepBuff, UIDS, TO, Output, NrLmt);

				if (Ret == 0)
					break;              
			}
	
			// The row text is read as 8 UID bytes, and the tag is then addressed with SetUID and
			// Select before its system information is requested.
			UIDS = RC663.StringToHexByte(lv_ISO15693.Items[SelectIndex].Text,8);
			Ret = ISO15693.SetUID(UIDS);
			Ret = ISO15693.Select();
			Ret = ISO15693.GetSysInfo(Output, NrLmt);
			// Geometry comes from fixed response offsets, each plus one. Output[11] = 27 gives 28
			// blocks, and Output[12] = 0x03 gives 4 bytes per block. The earlier return codes are
			// not inspected, so an untouched zero buffer would yield 1 and 1.
			Blocks=Output[11]+1;
			BlockSize=(Output[12]&0x1F)+1;
			lb_15693UID.Text=lv_ISO15693.Items[lv_ISO15693.SelectedIndices[0]].Text;
			lb_15693Blocks.Text=String.Format("{0:d2}",Blocks);
			lb_15693Size.Text=(BlockSize).ToString();          
			}

		/// <summary>
		/// Reads one block into an 8-byte buffer. BufLen is passed as an array so the callee can
		/// update it, and the length after the call decides how many bytes are shown.
		/// </summary>
		private void bt_15693Read_Click(object sender, System.EventArgs e)
		{
			 byte BlockAdr = 0;
            ushort[] BufLen = new ushort[1];
            byte[] buff = new byte[8];
            int Ret = 0;
			try
			{
				// The byte cast keeps only the low 8 bits, so 300 becomes 44. Bad input returns
				// silently.
				BufLen[0] = (ushort)int.Parse(tb_OperaSize.Text);//BufLen and BlockAdr attention!!
				BlockAdr = (byte)int.Parse(tb_BlockNo.Text); 
			}
			catch(System.Exception)
			{
				return;
			}
			// Refuses blocks past the selected tag's count and sizes above its block size. Before
			// any selection both bounds are 0, so every request returns here.
			if(BlockAdr >= Blocks || BufLen[0] > BlockSize)
				return;
			Ret = ISO15693.ReadSingleBlock(0,BlockAdr, buff, BufLen);
			if (Ret == 0)		
				tb_15693Data.Text=RC663.HexByteToString(buff,BufLen[0]);
			else   
				tb_15693Data.Text = "Read Block is failure !";

		}

		/// <summary>
		/// Writes BufLen[0] bytes parsed from the data box. A null from StringToHexByte or a parse
		/// exception shows the same error text, and out-of-range requests return silently, as in
		/// the read handler.
		/// </summary>
		private void bt_15693Write_Click(object sender, System.EventArgs e)
		{
			byte BlockAdr = 0;
			ushort[] BufLen = new ushort[1];
			byte[] Write_buff = new byte[8];
			int Ret = 0;
			try
			{
				BufLen[0] = (ushort)int.Parse(tb_OperaSize.Text);//BufLen and BlockAdr attention!!
				BlockAdr = (byte)int.Parse(tb_BlockNo.Text); 
				Write_buff = RC663.StringToHexByte(tb_15693Data.Text,BufLen[0]);
				if(Write_buff == null)
				{
					tb_15693Data.Text = "Write Data is Wrong !";
					return;
				}
			}
			catch(System.Exception)
			{
				tb_15693Data.Text="Write Data is Wrong !";
				return;
			}
			if(BlockAdr >= Blocks || BufLen[0] > BlockSize)
				return;
			Ret = ISO15693.WriteSingleBlock(0, BlockAdr, Write_buff ,BufLen[0]);
			if (Ret == 0)		
				tb_15693Data.Text="Write Block is success !";
			else   
				tb_15693Data.Text = "Write Block is failure !";
		}

		/// <summary>
		/// Reads a value block. The block number is used as typed, with no sector mapping.
		/// MfcReadValue fills a 4-byte value and one extra byte. The extra byte is shown as hex,
		/// and the value is rebuilt little-endian: E8 03 00 00 gives 1000.
		/// </summary>
		private void bt_TPRead_Click(object sender, System.EventArgs e)
		{
			int Ret=0;
			byte[] key = new byte[12];
			byte[] read_block = new byte[1];
			byte[] Data = new byte[4];
			for(int i=0;i<12;i++)
			{
				key[i] = 0xFF;
			}
			string Value = null;
			int iBlock = 0;
			try
			{
				iBlock = int.Parse(tb_TPAddr.Text);
			}
			catch(System.Exception)
			{
				tb_TPData.Text = "Section or Block is empty";
				return;
			}
			
			Ret =ISO14443P3A.MfcAuth((byte)iBlock,0x0A,key,UidIn,UidLen);
			if(Ret == 0)
			{
				Ret = ISO14443P3A.MfcReadValue((byte)iBlock, Data ,read_block);
				if (Ret == 0)
				{	
					Value = RC663.HexByteToString(read_block,1);
					tb_TPData.Text = Value;
					int Iword = (Data[0] | (Data[1] << 8) | (Data[2] << 16) | (Data[3]  << 24));
					tb_TPValue .Text= Iword.ToString ();
				}
				else
					tb_TPData.Text="read block is failure!";
			}
			else
				tb_TPData.Text="This block no access!";

		}

		/// <summary>
		/// Swaps the operate panel for the value panel. The active card and its UidIn carry over.
		/// </summary>
		private void bt_Test_Click(object sender, System.EventArgs e)
		{
			pnl_opera14443P3A.Enabled = false;
			pnl_opera14443P3A.Hide();

			pnl_Test.Enabled = true;			
			pnl_Test.Show();


		}

		/// <summary>
		/// Writes tb_TPValue as a value block, splitting it into little-endian bytes: 1000 becomes
		/// E8 03 00 00. The block number is passed to MfcWriteValue both as target and as the last
		/// argument.
		/// </summary>
		private void bt_TPWrite_Click(object sender, System.EventArgs e)
		{
			int Ret=0;
			byte[] key = new byte[12];
			byte[] read_block = new byte[1];
			byte[] Data = new byte[4];
			for(int i=0;i<12;i++)
			{
				key[i] = 0xFF;
			}
			string Value = null;
			int iBlock = 0;
			int iVal = 0;
			try
			{
				iBlock = int.Parse(tb_TPAddr.Text);
				iVal = int.Parse(tb_TPValue.Text );
			}
			catch(System.Exception)
			{
				tb_TPData.Text = "Section or Block is empty";
				return;
			}
			for(int i = 0 ; i < 4 ; i++)
			{
				Data[i] = (byte)(iVal >> (8*i));
			} 
			Ret =ISO14443P3A.MfcAuth((byte)iBlock,0x0A,key,UidIn,UidLen);
			if(Ret == 0)
			{
				Ret = ISO14443P3A.MfcWriteValue((byte)iBlock, Data ,(byte)iBlock);
				if (Ret == 0)
				{	
					Value = RC663.HexByteToString(read_block,1);
					tb_TPData.Text = Value;
				}
				else
					tb_TPData.Text="read block is failure!";
			}
			else
				tb_TPData.Text="This block no access!";			
		}

		/// <summary>
		/// Adds tb_TPSecVal to a value block. 200 becomes C8 00 00 00. MfcTransfer to the same
		/// block follows the increment, and the shown status is the transfer's result.
		/// </summary>
		private void bt_TPAdd_Click(object sender, System.EventArgs e)
		{
			byte[] ValueBuff = new byte[4];
			byte[] key = new byte[12];
			int iBlock = 0;
			int iSecVal = 0;
			int Ret = 0;
			for(int i=0;i<12;i++)
			{
				key[i] = 0xFF;
			}
			try
			{
				iBlock = int.Parse(tb_TPAddr.Text);
				iSecVal = int.Parse(tb_TPSecVal.Text);
			}
			catch(System.Exception)
			{
				tb_TPData.Text = "Section or Block is empty";
				return;
			}
			for(int i = 0 ; i < 4 ; i++)
			{
				ValueBuff[i] = (byte)(iSecVal >>(8*i));
			}
			Ret =ISO14443P3A.MfcAuth((byte)iBlock,0x0A,key,UidIn,UidLen);
			if(Ret == 0)
			{
				Ret = ISO14443P3A.MfcIncresment((byte)iBlock, ValueBuff);
				if (Ret == 0)
				{	
					Ret = ISO14443P3A.MfcTransfer((byte)iBlock);				
					tb_TPData.Text = Ret == 0 ? "MfcTransfer success!" : "MfcTransfer failure!";
				}
				else
					tb_TPData.Text="read block is failure!";
			}
			else
				tb_TPData.Text="This block no access!";	
		}

		/// <summary>
		/// Wired to the Active button. It re-activates the card chosen in the list with the stored
		/// 4-byte UidIn, refreshing Uid, UidLen and Sak.
		/// </summary>
		private void bt_TPTran_Click(object sender, System.EventArgs e)
		{
			int Ret = 0;
			Ret = ISO14443P3A.ActiveCard(UidIn,4,Uid,ref UidLen,ref Sak,ref MoreCard);
			if(Ret == 0)
			{
				tb_TPData.Text = "ActiveCard Success!";
			}
			else
				tb_TPData.Text = "ActiveCard failure!";
		}

		/// <summary>
		/// Returns from the value panel to the operate panel.
		/// </summary>
		private void bt_TestClose_Click(object sender, System.EventArgs e)
		{
			pnl_Test.Enabled = false;
			pnl_Test.Hide();

			pnl_opera14443P3A.Enabled = true;
			pnl_opera14443P3A.Show();
		}

		/// <summary>
		/// Subtracts tb_TPSecVal from a value block, then transfers to the same block, mirroring
		/// the add handler.
		/// </summary>
		private void bt_TPSub_Click(object sender, System.EventArgs e)
		{
			byte[] ValueBuff = new byte[4];
			byte[] key = new byte[12];
			int iBlock = 0;
			int iSecVal = 0;
			int Ret = 0;
			for(int i=0;i<12;i++)
			{
				key[i] = 0xFF;
			}
			try
			{
				iBlock = int.Parse(tb_TPAddr.Text);
				iSecVal = int.Parse(tb_TPSecVal.Text);
			}
			catch(System.Exception)
			{
				tb_TPData.Text = "Section or Block is empty";
				return;
			}
			for(int i = 0 ; i < 4 ; i++)
			{
				ValueBuff[i] = (byte)(iSecVal >> (8*i));
			}
			Ret =ISO14443P3A.MfcAuth((byte)iBlock,0x0A,key,UidIn,UidLen);
			if(Ret == 0)
			{
				Ret = ISO14443P3A.MfcDecresment((byte)iBlock , ValueBuff);
				if (Ret == 0)
				{	
					Ret = ISO14443P3A.MfcTransfer((byte)iBlock);				
					tb_TPData.Text = Ret == 0 ? "MfcTransfer success!" : "MfcTransfer failure!";
				}
				else
					tb_TPData.Text="read block is failure!";
			}
			else
				tb_TPData.Text="This block no access!";	
		}

		/// <summary>
		/// Increments from the source block into the destination block in one call. Only the
		/// destination block is authenticated beforehand. With source 4, destination 5 and value
		/// 200, block 5 receives the result.
		/// </summary>
		private void bt_TPAddTo_Click(object sender, System.EventArgs e)
		{
			byte[] ValueBuff = new byte[4];
			byte[] key = new byte[12];
			int iSrcBlock = 0;
			int iDesBlock = 0;
			int iSecVal = 0;
			int Ret = 0;
			for(int i=0;i<12;i++)
			{
				key[i] = 0xFF;
			}
			try
			{
				iSrcBlock = int.Parse(tb_TPAddr.Text);
				iDesBlock = int.Parse(tb_TPDesAddr.Text);
				iSecVal = int.Parse(tb_TPSecVal.Text);
			}
			catch(System.Exception)
			{
				tb_TPData.Text = "Section or Block is empty";
				return;
			}
			for(int i = 0 ; i < 4 ; i++)
			{
				ValueBuff[i] = (byte)(iSecVal >> (8*i));
			}
			Ret =ISO14443P3A.MfcAuth((byte)iDesBlock,0x0A,key,UidIn,UidLen);
			if(Ret == 0)
			{
				Ret = ISO14443P3A.MfcIncresmentTransfer((byte)iSrcBlock , (byte)iDesBlock ,ValueBuff);
				if (Ret == 0)
				{
					tb_TPData.Text="MfcIncresmentTransfer success!";
				}
				else
					tb_TPData.Text="MfcIncresmentTransfer failure!";
			}
			else
				tb_TPData.Text="This block no access!";	
		}

		/// <summary>
		/// Decrements from the source block into the destination block, authenticating the
		/// destination only, as in the add-to handler.
		/// </summary>
		private void bt_TPDecTo_Click(object sender, System.EventArgs e)
		{
			byte[] ValueBuff = new byte[4];
			byte[] key = new byte[12];
			int iSrcBlock = 0;
			int iDesBlock = 0;
			int iSecVal = 0;
			int Ret = 0;
			for(int i=0;i<12;i++)
			{
				key[i] = 0xFF;
			}
			try
			{
				iSrcBlock = int.Parse(tb_TPAddr.Text);
				iDesBlock = int.Parse(tb_TPDesAddr.Text);
				iSecVal = int.Parse(tb_TPSecVal.Text);
			}
			catch(System.Exception)
			{
				tb_TPData.Text = "Section or Block is empty";
				return;
			}
			for(int i = 0 ; i < 4 ; i++)
			{
				ValueBuff[i] = (byte)(iSecVal >> (8*i));
			}
			Ret =ISO14443P3A.MfcAuth((byte)iDesBlock,0x0A,key,UidIn,UidLen);
			if(Ret == 0)
			{
				Ret = ISO14443P3A.MfcDecresmentTransfer((byte)iSrcBlock , (byte)iDesBlock ,ValueBuff);
				if (Ret == 0)
				{
					tb_TPData.Text="MfcDecresmentTransfer success!";
				}
				else
					tb_TPData.Text="MfcDecresmentTransfer failure!";
			}
			else
				tb_TPData.Text="This block no access!";	
		}

		/// <summary>
		/// Calls MfcRestore on the typed block without an authentication step first. The key,
		/// read_block and Data buffers built here are not passed to any call.
		/// </summary>
		private void bt_TPRestor_Click(object sender, System.EventArgs e)
		{
			int Ret=0;
			byte[] key = new byte[12];
			byte[] read_block = new byte[1];
			byte[] Data = new byte[4];
			for(int i=0;i<12;i++)
			{
				key[i] = 0xFF;
			}
			int iBlock = 0;
			try
			{
				iBlock = int.Parse(tb_TPAddr.Text);
			}
			catch(System.Exception)
			{
				tb_TPData.Text = "Section or Block is empty";
				return;
			}
			Ret = ISO14443P3A.MfcRestore( (byte)iBlock);
			if (Ret == 0)
			{	
				tb_TPData.Text="MfcRestore success!";
			}
			else
				tb_TPData.Text="MfcRestore failure!";

		}
	}
}
