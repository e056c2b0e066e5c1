// Stand-in for the link software's cable stream COM libraries TISERIALLib (gray cable),
// TISERIALBLib (black cable) and TISERIALULib (USB cable). Each port is a file named as the port
// in the folder that TILINK_PORTS names; what is appended to it is what arrives on the cable.
using System;
using System.IO;

namespace TILinkStubs
{
	/// <summary>
	/// The members the three cable libraries' ISeqStream interfaces share.
	/// </summary>
	public interface ISeqStream
	{
		void AdvisePort(string port);
		void Read(ref byte pv, int cb, ref int pcbRead);
		void Write(ref byte pv, int cb, ref int pcbWritten);
		void Close();
	}

	/// <summary>
	/// The one implementation behind the three cable streams.
	/// </summary>
	public class PortFileStream
	{
		private FileStream port_file;
		private long read_position;

		/// <summary>
		/// Opens the file of the port: "COM2" is the file COM2, a device path such as
		/// \\.\Silver0 is the file Silver0.
		/// </summary>
		public void AdvisePort(string port)
		{
			string folder = Environment.GetEnvironmentVariable("TILINK_PORTS");
			if (folder == null)
				throw new InvalidOperationException("TILINK_PORTS is not set");
			string[] parts = port.Split('\\');
			port_file = new FileStream(Path.Combine(folder, parts[parts.Length - 1]), FileMode.Open,
				FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			read_position = 0;
		}

		/// <summary>
		/// Hands out the next byte that has arrived, at most one a call; a count of 0 when none has.
		/// Throws once the stream is closed.
		/// </summary>
		public void Read(ref byte pv, int cb, ref int pcbRead)
		{
			port_file.Position = read_position;
			int value = cb > 0 ? port_file.ReadByte() : -1;
			pcbRead = 0;
			if (value >= 0)
			{
				pv = (byte)value;
				pcbRead = 1;
				read_position++;
			}
		}

		/// <summary>
		/// Appends the byte to the port's file.
		/// </summary>
		public void Write(ref byte pv, int cb, ref int pcbWritten)
		{
			pcbWritten = 0;
			if (cb > 0)
			{
				port_file.Seek(0, SeekOrigin.End);
				port_file.WriteByte(pv);
				port_file.Flush();
				pcbWritten = 1;
			}
		}

		/// <summary>
		/// Does nothing when the port was never opened or is closed already.
		/// </summary>
		public void Close()
		{
			if (port_file != null)
				port_file.Close();
		}
	}
}

namespace TISERIALLib
{
	public interface ISeqStream : TILinkStubs.ISeqStream { }

	public class TISerialStreamClass : TILinkStubs.PortFileStream, ISeqStream { }
}

namespace TISERIALBLib
{
	public interface ISeqStream : TILinkStubs.ISeqStream { }

	public class TIBlackSerialStreamClass : TILinkStubs.PortFileStream, ISeqStream { }
}

namespace TISERIALULib
{
	public interface ISeqStream : TILinkStubs.ISeqStream { }

	public class TIUSBStreamClass : TILinkStubs.PortFileStream, ISeqStream { }
}
