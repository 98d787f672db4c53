using System;
using System.Diagnostics;
using System.IO;

namespace Lansara.Tests
{
	/// <summary>
	/// Finds the checkout's folders from the test assembly and runs a built program under Mono.
	/// </summary>
	static class Repo
	{
		public static string Root
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists(Path.Combine(dir, "Lansara.sln")))
					dir = Path.GetDirectoryName(dir);
				return dir;
			}
		}

		public static int RunMono(string exe, string workingDirectory)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"");
			info.WorkingDirectory = workingDirectory;
			info.UseShellExecute = false;
			using (Process process = Process.Start(info))
			{
				process.WaitForExit(60000);
				return process.ExitCode;
			}
		}
	}
}
