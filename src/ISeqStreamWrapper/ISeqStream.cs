using System;
using System.Windows.Forms;
using TISERIALLib;
using TISERIALBLib;
using TISERIALULib;
using TIV200TALKLib;

// USB Port for Sliver Drivers   \\.\Silver0

namespace ISeqStreamWrapper
{
    /// <summary>
    /// Wraps the three cable stream types behind one interface and dispatches on CableType. Only
    /// the stream matching CableType is open at a time.
    /// </summary>
    public class ISeqStream
    {
		#region Properties
	
		/// <summary>
		/// Property's internal variables.
		/// </summary>
		private TIV200TALKLib.ti_stream_types cable_type;
		private string port_name;

		/// <summary>
		/// "Gray Cable" Serial Connector-to-Connector for CBL 2 Com.
		/// </summary>
		private TISERIALLib.ISeqStream stream_gray;
		/// <summary>
		/// The x Series / TII / SilverLink (TM) Stream.
		/// </summary>
		private TISERIALBLib.ISeqStream stream_black;
		/// <summary>
		/// USB Port for Sliver Drivers
		/// </summary>
		private TISERIALULib.ISeqStream stream_usb;
		
		/// <summary>
		/// Port Name of the connected cable.  Only fully used in context of Serial cables.
		/// </summary>
		public string PortName
		{
			get
			{
				return port_name;
			}
			set
			{
				port_name = value;
			}
		} 

		/// <summary>
		/// Returns an enum TIV200TALKLib.ti_stream_types that contains the cable type indicated by the last OpenStream call.
		/// </summary>
		public TIV200TALKLib.ti_stream_types CableType
		{
			get
			{
				return cable_type;
			}
			set
			{
				cable_type = value;
			}
		}

		#endregion Properties

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ISeqStream()
		{
			// The parameterless constructor selects USB but opens nothing; OpenStream must be
			// called first.
			CableType = TIV200TALKLib.ti_stream_types.FFTYPE_USBPST;
		}
		
		/// <summary>
		/// Default constructor overload. Passes setup variables to be used with OpenStream()
		/// </summary>
		/// <param name="cable_type">Type of cable to be used with the connection</param>
		/// <param name="port_name">Name of the port the cable would be linked to</param>
		public ISeqStream(TIV200TALKLib.ti_stream_types cable_type, string port_name)
		{
			CableType = cable_type;
			PortName = port_name;
			// This overload opens the stream at once, so a bad port or missing cable throws from
			// the constructor.
			OpenStream();
		}
		
		/// <summary>
		/// Handles closing cable ports.
		/// </summary>
		~ISeqStream()
		{
			CloseStream();
		}

		/// <summary>
		/// Initializes a serial stream for the cable and the port specified
		/// </summary>
		/// <param name="port_name">port name or index</param>
		public void OpenStream(TIV200TALKLib.ti_stream_types cable_type, string port_name)
		{
			CableType = cable_type;
			PortName = port_name;
			OpenStream();
		}
		
		/// <summary>
		/// Initializes a serial stream for the cable and port specified with public setting.
		/// </summary>
		public void OpenStream()
		{
			// Closes any earlier stream first, so reopening with another cable type leaves no
			// other stream open.
			CloseStream();
			switch (CableType)
			{
				case ti_stream_types.FFTYPE_SERPST:
					stream_gray = new TISerialStreamClass();
					stream_gray.AdvisePort(PortName);
					break;

				case ti_stream_types.FFTYPE_BLKPST:
					stream_black = new TIBlackSerialStreamClass();
					stream_black.AdvisePort(PortName);
					break;
					
				case ti_stream_types.FFTYPE_USBPST:
					stream_usb = new TIUSBStreamClass();
					// The USB stream ignores PortName and always uses this fixed device path.
					stream_usb.AdvisePort(@"\\.\Silver0");
					break;
			}
		}
		
		/// <summary>
		/// Closes serial stream and releases resources, nulls stream objects.
		/// </summary>
		public void CloseStream()
		{
			// Closes every stream that is set and then nulls all three, so calling it twice or
			// with none open does nothing.
			if (stream_gray != null)
				stream_gray.Close();

			if (stream_black != null)
				stream_black.Close();

			if (stream_usb != null)
				stream_usb.Close();

			stream_gray = null;
			stream_black = null;
			stream_usb = null;
		}       

		/// <summary>
		/// Reads a byte value from serial port.
		/// </summary>
		public void Read(out byte pv, int cb, out int pcbRead)
		{
			pcbRead = 0;
			pv = 0;
			// Read and Write call the stream for CableType without a null check; they must follow
			// a successful OpenStream.
			switch (CableType)
			{
				case ti_stream_types.FFTYPE_SERPST:
					stream_gray.Read(ref pv, cb, ref pcbRead);
					break;

				case ti_stream_types.FFTYPE_BLKPST:
					stream_black.Read(ref pv, cb, ref pcbRead);
					break;

				case ti_stream_types.FFTYPE_USBPST:
					stream_usb.Read(ref pv, cb, ref pcbRead);
					break;
			}
		}

		/// <summary>
		/// Writes a byte value to serial port.
		/// </summary>
		public void Write(byte pv, int cb, out int pcbWritten)
		{
			pcbWritten = 0;
			switch (CableType)
			{
				case ti_stream_types.FFTYPE_SERPST:
					stream_gray.Write(ref pv, cb, ref pcbWritten);
					break;

				case ti_stream_types.FFTYPE_BLKPST:
					stream_black.Write(ref pv, cb, ref pcbWritten);
					break;

				case ti_stream_types.FFTYPE_USBPST:
					stream_usb.Write(ref pv, cb, ref pcbWritten);
					break;
			}
		}
    }
}
