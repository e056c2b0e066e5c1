/*
 * Logs bytes arriving on a link cable into a text box and can save that log to a file. On load it
 * reads stored cable and port preferences and selects matching combo box entries, whose change
 * handlers keep cable and port consistent and set m_cable_type. The toggle button opens the shared
 * ISeqStream wrapper with that type and port, then starts a background thread that reads single
 * bytes while MonitoringLinkPort is true. Stopping or closing the form clears that flag, closes
 * the stream and joins the thread, in that order.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using ISeqStreamWrapper;

namespace LinkNLog
{
	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.ComboBox comboCableType;
		private System.Windows.Forms.ComboBox comboSerialPort;
		private System.Threading.Thread link_monitor;
		/// <summary>
		/// Shared by the UI thread and the reader thread; thread_proc loops only while it is true.
		/// </summary>
		private bool MonitoringLinkPort;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnLogToggle;
		private System.Windows.Forms.Button btn_SaveLog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		/// <summary>
		/// Set only by cable_type_change and passed to OpenStream when logging starts.
		/// </summary>
		private TIV200TALKLib.ti_stream_types m_cable_type;
		private ISeqStreamWrapper.ISeqStream link;
		private System.Windows.Forms.Button btnAbout;
		private System.ComponentModel.Container components = null;

		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The wrapper's default constructor only sets a cable type; no stream is opened until
			// logging begins.
			link = new ISeqStreamWrapper.ISeqStream();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
			this.txtLog = new System.Windows.Forms.TextBox();
			this.comboCableType = new System.Windows.Forms.ComboBox();
			this.comboSerialPort = new System.Windows.Forms.ComboBox();
			this.btnLogToggle = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.btn_SaveLog = new System.Windows.Forms.Button();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.btnAbout = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtLog
			// 
			this.txtLog.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.txtLog.Location = new System.Drawing.Point(8, 40);
			this.txtLog.Multiline = true;
			this.txtLog.Name = "txtLog";
			this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtLog.Size = new System.Drawing.Size(692, 388);
			this.txtLog.TabIndex = 6;
			this.txtLog.Text = "";
			// 
			// comboCableType
			// 
			this.comboCableType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboCableType.Items.AddRange(new object[] {
															 "Gray Cable",
															 "Black Cable",
															 "USB Cable"});
			this.comboCableType.Location = new System.Drawing.Point(88, 8);
			this.comboCableType.Name = "comboCableType";
			this.comboCableType.Size = new System.Drawing.Size(121, 21);
			this.comboCableType.TabIndex = 1;
			this.comboCableType.SelectedIndexChanged += new System.EventHandler(this.cable_type_change);
			// 
			// comboSerialPort
			// 
			this.comboSerialPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboSerialPort.Items.AddRange(new object[] {
															  "COM1",
															  "COM2",
															  "COM3",
															  "COM4",
															  "USB"});
			this.comboSerialPort.Location = new System.Drawing.Point(296, 8);
			this.comboSerialPort.Name = "comboSerialPort";
			this.comboSerialPort.Size = new System.Drawing.Size(121, 21);
			this.comboSerialPort.TabIndex = 2;
			this.comboSerialPort.SelectedIndexChanged += new System.EventHandler(this.comboSerialPort_SelectedIndexChanged);
			// 
			// btnLogToggle
			// 
			this.btnLogToggle.Location = new System.Drawing.Point(432, 8);
			this.btnLogToggle.Name = "btnLogToggle";
			this.btnLogToggle.Size = new System.Drawing.Size(88, 23);
			this.btnLogToggle.TabIndex = 3;
			this.btnLogToggle.Text = "&Begin Logging";
			this.btnLogToggle.Click += new System.EventHandler(this.btnLogToggle_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(15, 11);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "Cable Type";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(232, 12);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 6;
			this.label2.Text = "COM Port";
			// 
			// btn_SaveLog
			// 
			this.btn_SaveLog.Location = new System.Drawing.Point(529, 8);
			this.btn_SaveLog.Name = "btn_SaveLog";
			this.btn_SaveLog.TabIndex = 4;
			this.btn_SaveLog.Text = "Save &Log";
			this.btn_SaveLog.Click += new System.EventHandler(this.btn_SaveLog_Click);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "log";
			this.saveFileDialog.Filter = "Log Files (*.log)|*.log|Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
			this.saveFileDialog.Title = "Save Link Log";
			// 
			// btnAbout
			// 
			this.btnAbout.Location = new System.Drawing.Point(612, 8);
			this.btnAbout.Name = "btnAbout";
			this.btnAbout.TabIndex = 5;
			this.btnAbout.Text = "&About";
			this.btnAbout.Click += new System.EventHandler(this.btnAbout_Click);
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(709, 434);
			this.Controls.Add(this.btnAbout);
			this.Controls.Add(this.btn_SaveLog);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnLogToggle);
			this.Controls.Add(this.comboSerialPort);
			this.Controls.Add(this.comboCableType);
			this.Controls.Add(this.txtLog);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmMain";
			this.Text = "LinkNLog";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#region Main Procedure
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			try
			{
				Application.Run(new frmMain());
			}
			catch(Exception e)
			{
				MessageBox.Show("LinkNLog encountered the following fatal error:\n" + e.Message,"Fatal Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		#endregion

		private void cable_type_change(object sender, EventArgs e)
		{
			switch ((string)comboCableType.SelectedItem)
			{
				case "Gray Cable":
					m_cable_type = TIV200TALKLib.ti_stream_types.FFTYPE_SERPST;
					// Serial cables cannot use the USB entry, so it becomes COM1; that change
					// fires the port handler, which leaves a non-USB cable alone.
					if ((string)comboSerialPort.SelectedItem == "USB")
						comboSerialPort.SelectedItem = "COM1";
					break;
				case "Black Cable":
					m_cable_type = TIV200TALKLib.ti_stream_types.FFTYPE_BLKPST;
					if ((string)comboSerialPort.SelectedItem == "USB")
						comboSerialPort.SelectedItem = "COM1";
					break;
				case "USB Cable":
					m_cable_type = TIV200TALKLib.ti_stream_types.FFTYPE_USBPST;
					// Selecting USB fires the port handler, which selects "USB Cable" again, so
					// the two handlers settle after one round.
					comboSerialPort.SelectedItem = "USB";
					break;
			}
		}

		private void comboSerialPort_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if ((string)comboSerialPort.SelectedItem == "USB")
				comboCableType.SelectedItem = "USB Cable";
			else
			{
				// Switching to black fires cable_type_change, which sets m_cable_type to the black
				// serial type.
				if ((string)comboCableType.SelectedItem == "USB Cable")
					comboCableType.SelectedItem = "Black Cable";
			}
		}

		private void frmMain_Load(object sender, System.EventArgs e)
		{
			string cablestr = "USB", portstr = "";
			
			try
			{
				// If reading preferences fails, the defaults stay: cablestr "USB" and an empty
				// portstr, which select the USB cable below.
				TIPREFERENCESLib.PreferClass pref = new TIPREFERENCESLib.PreferClass();
				pref.get_Cablestr(ref cablestr);
				pref.get_Portstr(ref portstr);
			}
			catch {}
			
			switch (cablestr)
			{
				case "SerialGray":
					comboCableType.SelectedItem = "Gray Cable";
					// For example, portstr "2" selects "COM2"; a string not in the list selects
					// nothing and is handled after the switch.
					comboSerialPort.SelectedItem = "COM" + portstr;
					break;
				case "SerialBlack":
					comboCableType.SelectedItem = "Black Cable";
					comboSerialPort.SelectedItem = "COM" + portstr;
					break;
				case "USB":
				default:
					comboCableType.SelectedItem = "USB Cable";
					comboSerialPort.SelectedItem = "USB";
					break;
			}

			// Ensures a port is selected, so SelectedItem.ToString() in btnLogToggle_Click has a
			// value.
			if (comboSerialPort.SelectedItem == null)
				comboSerialPort.SelectedItem = "COM1";
		}

		public void thread_proc()
		{
			while (MonitoringLinkPort)
			{
				Byte ch;
				int cnt;

				try
				{
					// Asks for one byte; cnt is 0 when nothing arrived. Exceptions, including
					// reads on a stream that CloseStream has nulled, are swallowed so the loop
					// just rechecks the flag.
					link.Read(out ch,1,out cnt);

					// Each byte is shown as the character with the same code, so the log holds raw
					// bytes, not decoded text. BeginInvoke appends it on the UI thread without waiting,
					// so the Join in a stop or close cannot deadlock on it.
					if (cnt == 1)
						txtLog.BeginInvoke(new Action<string>(txtLog.AppendText), ((char)ch).ToString());
				}
				catch {}

				// Yields the rest of the time slice to other ready threads between reads.
				Thread.Sleep(0);
			}
		}

		private void btnLogToggle_Click(object sender, System.EventArgs e)
		{
			// Disabled during the switch so a second click cannot start or stop twice.
			btnLogToggle.Enabled = false;
			if (MonitoringLinkPort)
			{
				// The flag is cleared before closing the stream so the loop exits after its
				// current read; Join waits for the thread to end before controls are re-enabled.
				MonitoringLinkPort = false;
				link.CloseStream();
				link_monitor.Join();
				btnLogToggle.Text = "&Begin Logging";
				btnLogToggle.Enabled = true;
				comboCableType.Enabled = true;
				comboSerialPort.Enabled = true;
			}
			else
			{
				try
				{
					// OpenStream closes any earlier stream first; on failure the combos stay
					// enabled so settings can be changed.
					link.OpenStream(m_cable_type,comboSerialPort.SelectedItem.ToString());
				}
				catch
				{
					btnLogToggle.Enabled = true;
					MessageBox.Show("Please check your settings to be sure they are accurate, and make sure the link cable is properly connected to your computer. Additionally, make sure TI-Connect is installed as it is required for LinkNLog to function correctly.","Unable to Open Communications Port",MessageBoxButtons.OK,MessageBoxIcon.Error);
					return;
				}

				comboCableType.Enabled = false;
				comboSerialPort.Enabled = false;
				link_monitor = new Thread(new ThreadStart(thread_proc));
				link_monitor.Name = "Link Monitor Thread";
				// Set before Start so thread_proc does not see false and exit at once.
				MonitoringLinkPort = true;
				link_monitor.Start();
				btnLogToggle.Text = "&Stop Logging";
				btnLogToggle.Enabled = true;
			}
		}

		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (MonitoringLinkPort)
			{
				MonitoringLinkPort = false;
				link.CloseStream();
				// Same stop order as the toggle button, so the reader thread ends before the form
				// goes away.
				link_monitor.Join();
			}
		}

		private void btn_SaveLog_Click(object sender, System.EventArgs e)
		{			
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				Stream BrowseFile;
				if ((BrowseFile = saveFileDialog.OpenFile()) != null)
				{
					// Each char keeps only its low 8 bits, e.g. char 0x41 becomes byte 0x41, so
					// received bytes are written back unchanged.
					byte[] data = new byte[txtLog.Text.Length];
					int num = 0;
					foreach (char ch in txtLog.Text)
						data[num++] = (byte)ch;

					BrowseFile.Write(data, 0, data.Length);
					BrowseFile.Close();
				}
			}
		}

		private void btnAbout_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("LinkNLog Version 1.02\r\nBy Jordan Vale: http://www.jvale.example/\nCalculator Website: http://calc.jvale.example/\nFieldstone Labs: http://www.fieldstonelabs.example/","About LinkNLog",MessageBoxButtons.OK,MessageBoxIcon.Information);
		}
	}
}
