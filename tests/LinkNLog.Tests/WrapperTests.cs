using System.IO;
using ISeqStreamWrapper;
using TIV200TALKLib;
using Xunit;

namespace LinkNLog.Tests
{
	public class WrapperTests
	{
		/// <summary>
		/// Both serial cables use the COM3 file, while USB opens Silver0 whatever port is passed;
		/// the file then holds the byte read and the 0x7E written, such as 0x55, 0x7E for USB.
		/// </summary>
		[Theory]
		[InlineData(ti_stream_types.FFTYPE_SERPST, "COM3", 0x33)]
		[InlineData(ti_stream_types.FFTYPE_BLKPST, "COM3", 0x33)]
		[InlineData(ti_stream_types.FFTYPE_USBPST, "Silver0", 0x55)]
		public void Each_cable_type_reads_and_writes_through_its_port(ti_stream_types cable, string file, byte first)
		{
			using (var ports = new PortFolder())
			{
				ports.Send("COM3", 0x33);
				ports.Send("Silver0", 0x55);

				var link = new ISeqStream(cable, "COM3");
				link.Read(out byte pv, 1, out int read);
				link.Write(0x7E, 1, out int written);
				link.CloseStream();

				Assert.Equal(1, read);
				Assert.Equal(first, pv);
				Assert.Equal(1, written);
				Assert.Equal(new byte[] { first, 0x7E }, File.ReadAllBytes(Path.Combine(ports.Folder, file)));
			}
		}

		[Fact]
		public void OpenStream_with_another_cable_closes_the_former_port()
		{
			using (var ports = new PortFolder())
			{
				ports.Send("COM1", 1);
				ports.Send("Silver0", 2);
				var link = new ISeqStream(ti_stream_types.FFTYPE_SERPST, "COM1");
				link.OpenStream(ti_stream_types.FFTYPE_USBPST, "COM1");
				// An exclusive open succeeds only when no stream holds COM1 any more.
				File.Open(Path.Combine(ports.Folder, "COM1"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
				link.CloseStream();
			}
		}

		[Fact]
		public void A_missing_port_throws_and_a_later_open_still_works()
		{
			using (var ports = new PortFolder())
			{
				// After failed opens and a double close, the argument-less OpenStream still
				// reaches COM4 once its file exists.
				Assert.Throws<FileNotFoundException>(() => new ISeqStream(ti_stream_types.FFTYPE_BLKPST, "COM4"));
				var link = new ISeqStream();
				Assert.Throws<FileNotFoundException>(() => link.OpenStream(ti_stream_types.FFTYPE_BLKPST, "COM4"));
				link.CloseStream();
				link.CloseStream();

				ports.Send("COM4", 9);
				link.OpenStream();
				link.Read(out byte pv, 1, out int read);
				link.CloseStream();
				Assert.Equal(1, read);
				Assert.Equal(9, pv);
			}
		}
	}
}
