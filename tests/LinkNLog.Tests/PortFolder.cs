using System;
using System.IO;
using Xunit;

// The variables the stand-ins read are process-wide, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LinkNLog.Tests
{
	/// <summary>
	/// A temporary port folder named by TILINK_PORTS, with no stored preferences.
	/// </summary>
	public sealed class PortFolder : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public PortFolder()
		{
			Directory.CreateDirectory(Folder);
			Environment.SetEnvironmentVariable("TILINK_PORTS", Folder);
			Prefer(null, null);
		}

		public static void Prefer(string cable, string port)
		{
			Environment.SetEnvironmentVariable("TILINK_CABLE", cable);
			Environment.SetEnvironmentVariable("TILINK_PORT", port);
		}

		/// <summary>
		/// Appends bytes to a port's file, as the cable does when they arrive.
		/// </summary>
		public void Send(string port, params byte[] data)
		{
			using (var file = new FileStream(Path.Combine(Folder, port), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
				file.Write(data, 0, data.Length);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("TILINK_PORTS", null);
			Prefer(null, null);
			Directory.Delete(Folder, true);
		}
	}
}
