// Stand-in for the link software's TIPREFERENCESLib COM library: the stored cable and port
// preferences come from the variables TILINK_CABLE and TILINK_PORT.
using System;

namespace TIPREFERENCESLib
{
	public class PreferClass
	{
		public void get_Cablestr(ref string cable)
		{
			cable = Stored("TILINK_CABLE");
		}

		public void get_Portstr(ref string port)
		{
			port = Stored("TILINK_PORT");
		}

		private static string Stored(string variable)
		{
			string value = Environment.GetEnvironmentVariable(variable);
			if (value == null)
				throw new InvalidOperationException(variable + " is not set");
			return value;
		}
	}
}
