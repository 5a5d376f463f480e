/*
 * Tests the built cmdarg_ui.exe end to end: each test starts it under mono as a separate process,
 * finds its window by exact title with xdotool, clicks it and then waits for a marker file. The
 * scripts made by recordTool write their own path into that marker, so the test learns which
 * program the form chose. One test passes the program as a command-line argument; the other
 * renames the exe so the program is chosen from its name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace cmdarg_ui.Tests
{
	// 以 mono 启动生成的 exe，用 xdotool 按“运行”，控制台程序把运行记录写入文件
	public class StartTests : IDisposable
	{
		private readonly string _DirTemp = Path.Combine(Path.GetTempPath(), "cmdarg_ui_" + Guid.NewGuid().ToString("N"));
		private readonly string _FileRan;

		public StartTests()
		{
			Directory.CreateDirectory(_DirTemp);
			_FileRan = Path.Combine(_DirTemp, "ran");
		}

		public void Dispose()
		{
			Directory.Delete(_DirTemp, true);
		}

		private string recordTool(string sName)
		{
			// $0 is the path the script was started by, so different scripts leave different
			// marker contents.
			return FrmCmdarg_uiTests.script(_DirTemp, sName, "echo \"$0\" > '" + _FileRan + "'");
		}

		private static string run(string sFile, string sArguments, int iWait)
		{
			ProcessStartInfo psiRun = new ProcessStartInfo(sFile, sArguments);
			psiRun.UseShellExecute = false;
			psiRun.RedirectStandardOutput = true;
			using (Process pPcs = Process.Start(psiRun)) {
				// iWait is in milliseconds; on timeout the process is killed so a stuck xdotool
				// cannot stall the test.
				if (!pPcs.WaitForExit(iWait)) {
					pPcs.Kill();
				}
				return pPcs.StandardOutput.ReadToEnd().Trim();
			}
		}

		// 启动 sExe，等待标题为 sTitle 的窗口并按“运行”，返回控制台程序收到运行时的路径
		private string startAndRun(string sExe, string sArguments, string sTitle)
		{
			using (Process pApp = Process.Start("mono", "\"" + sExe + "\" " + sArguments)) {
				try {
					// --sync waits until a visible window appears; the ^ and $ anchors demand the
					// whole title match, and output lists window ids one per line.
					string sWindow = run("xdotool", "search --sync --onlyvisible --name '^" + sTitle + "$'", 30000);
					Assert.NotEqual("", sWindow);
					// Clicks point 40,30 inside the first matching window, where the test expects
					// the Run button.
					run("xdotool", "mousemove --window " + sWindow.Split('\n')[0] + " 40 30 click 1", 10000);
					// Polls for at most 100 × 100 ms = 10 s.
					for (int i = 0; i < 100 && !File.Exists(_FileRan); ++i) {
						Thread.Sleep(100);
					}
					return File.Exists(_FileRan) ? File.ReadAllText(_FileRan).Trim() : null;
				} finally {
					// The form stays open after running, so it is killed whether or not the test
					// passed.
					pApp.Kill();
				}
			}
		}

		[Fact]
		public void StartWithProgramArgument_TitlesWindowAndRunsIt()
		{
			string sTool = recordTool("arg_tool");
			string sExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cmdarg_ui.exe");
			Assert.Equal(sTool, startAndRun(sExe, "\"" + sTool + "\"", "cmdarg_ui"));
		}

		[Fact]
		public void StartByName_LoadsProgramNamedBeforeFirstUnderscore()
		{
			// The System.*.dll files are copied so the renamed exe can load them from the temp
			// folder.
			foreach (string sDll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "System.*.dll")) {
				File.Copy(sDll, Path.Combine(_DirTemp, Path.GetFileName(sDll)));
			}
			string sExe = Path.Combine(_DirTemp, "tool_w_r_a.exe");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cmdarg_ui.exe"), sExe);
			string sTool = recordTool("tool.exe");
			// For tool_w_r_a.exe, the text before the first underscore is tool, so tool.exe must
			// run; tool_w_r.exe would be chosen only if the name were cut at its last underscore.
			recordTool("tool_w_r.exe");
			Assert.Equal(sTool, startAndRun(sExe, "", "tool_w_r_a"));
		}
	}
}
