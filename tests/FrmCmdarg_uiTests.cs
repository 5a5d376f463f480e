/*
 * Drives the form inside the test process: each test gets a fresh temp folder, writes small shell
 * scripts to act as the console program, shows the form, injects the script path into _FileExe and
 * reaches private controls, fields and handlers by name through reflection. Assertions read
 * txtOut, where the tests expect the program's output or exception text to appear. Dispose closes
 * the form and deletes the folder. pickFile answers the modal open dialog from a timer, because
 * clicking btnFile blocks until that dialog closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// 窗体与 xdotool 共用一个 X 显示，测试依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cmdarg_ui.Tests
{
	public class FrmCmdarg_uiTests : IDisposable
	{
		/// <summary>
		/// A GUID in "N" format makes each instance's folder unique, so leftovers from earlier runs
		/// never clash.
		/// </summary>
		private readonly string _DirTemp = Path.Combine(Path.GetTempPath(), "cmdarg_ui_" + Guid.NewGuid().ToString("N"));
		private FrmCmdarg_ui _FrmMain;

		public FrmCmdarg_uiTests()
		{
			Directory.CreateDirectory(_DirTemp);
		}

		public void Dispose()
		{
			// Null when show never ran or threw before assigning the form.
			if (_FrmMain != null) {
				_FrmMain.Close();
			}
			Directory.Delete(_DirTemp, true);
		}

		// 控制台程序：每个参数输出为 [参数]
		private string echoTool()
		{
			// With "$@", printf reuses '[%s]' once per argument, so arguments x y print [x][y].
			return script(_DirTemp, "echo_tool", "sleep 0.3\nprintf '[%s]' \"$@\"");
		}

		internal static string script(string sDir, string sName, string sBody)
		{
			string sFile = Path.Combine(sDir, sName);
			// The shebang lets Process.Start run the file directly as a program.
			File.WriteAllText(sFile, "#!/bin/sh\n" + sBody + "\n");
			// Waiting for chmod ensures the execute bit is set before any test starts the script;
			// the path is quoted because it may contain spaces.
			Process.Start("chmod", "+x \"" + sFile + "\"").WaitForExit();
			return sFile;
		}

		// 显示窗体；Load 在测试宿主的命令行中找不到控制台程序，由测试代为指定
		private void show(string sFileExe)
		{
			_FrmMain = new FrmCmdarg_ui();
			_FrmMain.Show();
			if (sFileExe != null) {
				// Assigned after Show, so it replaces whatever Load left during Show.
				field("_FileExe").SetValue(_FrmMain, sFileExe);
			}
		}

		private static FieldInfo field(string sName)
		{
			// GetField returns null for an unknown name, so a renamed member fails here as a
			// NullReferenceException in the callers.
			return typeof(FrmCmdarg_ui).GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance);
		}

		private T get<T>(string sName)
		{
			return (T)field(sName).GetValue(_FrmMain);
		}

		private void call(string sName, params object[] oArgs)
		{
			// Exceptions thrown by the handler arrive wrapped in TargetInvocationException.
			typeof(FrmCmdarg_ui).GetMethod(sName, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_FrmMain, oArgs);
		}

		private void runClick()
		{
			// Calls the handler directly rather than PerformClick, so it runs even when btnRun is
			// disabled.
			call("btnRun_Click", get<Button>("btnRun"), EventArgs.Empty);
		}

		// 打开文件对话框出现后，在文件名框中输入 sFile 并按“打开”；对话框从测试目录开始，不用 Mono 记住的上次目录
		private void pickFile(string sFile)
		{
			get<OpenFileDialog>("dlgOpen").InitialDirectory = _DirTemp;
			// A WinForms timer ticks on the UI thread, which keeps pumping messages while the
			// modal dialog is open.
			using (Timer tmrDlg = new Timer()) {
				tmrDlg.Interval = 100;
				tmrDlg.Tick += delegate {
					foreach (Form frmDlg in Application.OpenForms) {
						if (frmDlg.Modal) {
							// Stopped first so a later tick cannot type into a dialog again.
							tmrDlg.Stop();
							// Relies on the file name box having focus when the dialog opens.
							frmDlg.ActiveControl.Text = sFile;
							((Button)frmDlg.AcceptButton).PerformClick();
							return;
						}
					}
				};
				tmrDlg.Start();
				// Returns only after the dialog closes and the form has handled the chosen file,
				// so assertions can follow at once.
				get<Button>("btnFile").PerformClick();
			}
		}

		private string newFile(string sName)
		{
			string sFile = Path.Combine(_DirTemp, sName);
			// Only the path matters; without the execute bit this file cannot be started.
			File.WriteAllText(sFile, "");
			return sFile;
		}

		[Fact]
		public void Run_ShowsOutputForFileOrCustomArguments()
		{
			show(echoTool());
			// The quotes keep a b together as one argument, giving [a b]; txtCmd is ignored in the
			// default file mode.
			get<TextBox>("txtFile").Text = "\"a b\"";
			get<TextBox>("txtCmd").Text = "x y";
			runClick();
			Assert.Equal("[a b]", get<TextBox>("txtOut").Text);

			get<RadioButton>("optCmd").Checked = true;
			runClick();
			Assert.Equal("[x][y]", get<TextBox>("txtOut").Text);
		}

		[Fact]
		public void Run_ShowsExceptionWhenProgramCannotStart()
		{
			show(newFile("not_executable"));
			runClick();
			// The tests expect the start failure to be reported in txtOut rather than thrown.
			Assert.Contains("Win32Exception", get<TextBox>("txtOut").Text);
		}

		[Fact]
		public void OptionsButton_OpensRunMenu()
		{
			show(echoTool());
			get<Button>("btnRunEx").PerformClick();
			Assert.True(get<ContextMenuStrip>("mnuRun").Visible);
		}

		[Fact]
		public void PickFile_QuotesItAndRuns()
		{
			show(echoTool());
			string sFile = newFile("a b.txt");
			pickFile(sFile);
			Assert.Equal("\"" + sFile + "\"", get<TextBox>("txtFile").Text);
			Assert.Equal("[" + sFile + "]", get<TextBox>("txtOut").Text);
		}

		[Fact]
		public void PickFile_AutoRunKeepsModeAndCanBeUnticked()
		{
			show(echoTool());
			get<RadioButton>("optCmd").Checked = true;
			get<TextBox>("txtCmd").Text = "c";
			// Picking a file in custom mode still runs txtCmd's single argument, giving [c].
			pickFile(newFile("one.txt"));
			Assert.True(get<RadioButton>("optCmd").Checked);
			Assert.Equal("[c]", get<TextBox>("txtOut").Text);

			get<ToolStripMenuItem>("mnuRunAutoFile").PerformClick();
			// Cleared so that a stale output cannot satisfy the empty check below.
			get<TextBox>("txtOut").Text = "";
			string sFile = newFile("two.txt");
			pickFile(sFile);
			Assert.Equal("\"" + sFile + "\"", get<TextBox>("txtFile").Text);
			Assert.Equal("", get<TextBox>("txtOut").Text);
		}

		[Fact]
		public void DropFile_ChoosesFileModeAndRunsFirstFile()
		{
			show(echoTool());
			get<RadioButton>("optCmd").Checked = true;
			string sFile = newFile("dropped 1.txt");
			DataObject dtoFiles = new DataObject(DataFormats.FileDrop, new string[] { sFile, newFile("dropped2.txt") });
			// Two files are dropped; only the first should be passed and run.
			call("FrmCmdarg_ui_DragDrop", _FrmMain, new DragEventArgs(dtoFiles, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link));
			Assert.True(get<RadioButton>("optFile").Checked);
			Assert.Equal("\"" + sFile + "\"", get<TextBox>("txtFile").Text);
			Assert.Equal("[" + sFile + "]", get<TextBox>("txtOut").Text);
		}

		[Fact]
		public void ProgramName_CopiesPathToClipboard()
		{
			string sTool = echoTool();
			show(sTool);
			// Seeding "old" makes the assertion fail if the menu item leaves the clipboard
			// unchanged.
			Clipboard.SetText("old");
			get<ToolStripMenuItem>("mnuRunName").PerformClick();
			Assert.Equal(sTool, Clipboard.GetText());
		}

		[Fact]
		public void NoProgram_DisablesRun()
		{
			show(null);
			Assert.False(get<Button>("btnRun").Enabled);
			Assert.Equal("Invalid file path!", get<TextBox>("txtOut").Text);
		}
	}
}
