/*
 * Drives the real main form on the test thread without an Application.Run loop, so Open and
 * WaitFor pump messages by hand. Each test sets the port folder and preferences through PortFolder
 * before Open, because the form is expected to pick them up when it starts.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace LinkNLog.Tests
{
	public class FormTests
	{
		/// <summary>
		/// Pumps pending messages once, so the startup work the asserts check has run before the
		/// form is returned.
		/// </summary>
		private static frmMain Open()
		{
			var form = new frmMain();
			form.Show();
			Application.DoEvents();
			return form;
		}

		private static ComboBox Combo(Form form, string name)
		{
			return (ComboBox)form.Controls[name];
		}

		/// <summary>
		/// Polls for up to five seconds, pumping messages every 10 ms so work posted to the form's
		/// thread can run; the final Assert re-checks the condition, so a timeout fails the test.
		/// </summary>
		private static void WaitFor(Func<bool> condition)
		{
			var clock = Stopwatch.StartNew();
			while (!condition() && clock.ElapsedMilliseconds < 5000)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.True(condition());
		}

		/// <summary>
		/// With no stored preferences, USB is expected; a stored port 9 on the black cable is
		/// expected to show COM1.
		/// </summary>
		[Theory]
		[InlineData("SerialGray", "2", "Gray Cable", "COM2")]
		[InlineData(null, null, "USB Cable", "USB")]
		[InlineData("SerialBlack", "9", "Black Cable", "COM1")]
		public void Start_opens_on_the_preferred_cable_and_port(string cable, string port, string shownCable, string shownPort)
		{
			using (new PortFolder())
			{
				PortFolder.Prefer(cable, port);
				using (var form = Open())
				{
					Assert.Equal(shownCable, Combo(form, "comboCableType").SelectedItem);
					Assert.Equal(shownPort, Combo(form, "comboSerialPort").SelectedItem);
				}
			}
		}

		[Fact]
		public void Picking_a_cable_or_port_keeps_the_other_combo_consistent()
		{
			using (new PortFolder())
			using (var form = Open())
			{
				// Each assignment runs the form's selection handlers at once: a USB port pulls in
				// the USB cable, and a COM port pulls USB back to the black cable.
				ComboBox cable = Combo(form, "comboCableType"), port = Combo(form, "comboSerialPort");
				cable.SelectedItem = "Gray Cable";
				Assert.Equal("COM1", port.SelectedItem);
				port.SelectedItem = "USB";
				Assert.Equal("USB Cable", cable.SelectedItem);
				port.SelectedItem = "COM3";
				Assert.Equal("Black Cable", cable.SelectedItem);
				port.SelectedItem = "USB";
				cable.SelectedItem = "Black Cable";
				Assert.Equal("COM1", port.SelectedItem);
			}
		}

		[Fact]
		public void Logging_shows_the_arriving_bytes_until_stopped()
		{
			using (var ports = new PortFolder())
			{
				ports.Send("COM2", 0x48, 0x81, 0x21);
				PortFolder.Prefer("SerialGray", "2");
				using (var form = Open())
				{
					var toggle = (Button)form.Controls["btnLogToggle"];
					Control log = form.Controls["txtLog"];
					int appendingThread = 0;
					log.TextChanged += delegate { appendingThread = Thread.CurrentThread.ManagedThreadId; };
					toggle.PerformClick();
					Assert.False(Combo(form, "comboCableType").Enabled);
					// Each byte becomes the character with the same code, so 0x48, 0x81, 0x21 show
					// as H, U+0081 and !.
					WaitFor(() => log.Text == "H\u0081!");
					// The log box is changed only on the thread that made the form.
					Assert.Equal(Thread.CurrentThread.ManagedThreadId, appendingThread);
					ports.Send("COM2", 0x41);
					WaitFor(() => log.Text == "H\u0081!A");

					toggle.PerformClick();
					Assert.Equal("&Begin Logging", toggle.Text);
					Assert.True(Combo(form, "comboCableType").Enabled && Combo(form, "comboSerialPort").Enabled);
					// A byte sent after stopping must not appear, even after a 200 ms wait and a
					// message pump.
					ports.Send("COM2", 0x42);
					Thread.Sleep(200);
					Application.DoEvents();
					Assert.Equal("H\u0081!A", log.Text);
				}
			}
		}
	}
}
