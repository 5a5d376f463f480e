/*
 * Runs a console program from a window and shows what it prints. On load, the program to run is
 * found in one of two ways. The first is this executable's own name, up to its first underscore,
 * plus ".exe", in the same folder. Failing that, it is taken from the first command-line argument.
 * If neither file exists, Run is disabled. Run passes either the file-path text or the
 * custom-command text as arguments, then captures the program's standard output into the output
 * box. The _FileExe field is set only during load and gates running and copying the name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace cmdarg_ui
{
	public class FrmCmdarg_ui : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private SplitContainer spcMain;
		private TextBox txtOut;
		private Button btnRun;
		private RadioButton optCmd;
		private RadioButton optFile;
		private Button btnFile;
		private TextBox txtFile;
		private TextBox txtCmd;
		private ToolTip ttpMain;
		private Button btnRunEx;
		private ContextMenuStrip mnuRun;
		private ToolStripMenuItem mnuRunRealTime;
		private ToolStripMenuItem mnuRunNoWindow;
		private OpenFileDialog dlgOpen;
		private ToolStripMenuItem mnuRunAutoFile;
		private ToolStripSeparator mnuRunSeparator;
		private ToolStripMenuItem mnuRunName;

		/// <summary>
		/// Empty means no valid program was found, and the run and copy handlers then return early.
		/// </summary>
		private string _FileExe;

		#region Windows 窗体设计器生成的代码

		/// <summary>
		/// 清理所有正在使用的资源。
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

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmCmdarg_ui));
			this.spcMain = new System.Windows.Forms.SplitContainer();
			this.btnRunEx = new System.Windows.Forms.Button();
			this.btnFile = new System.Windows.Forms.Button();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.txtCmd = new System.Windows.Forms.TextBox();
			this.optCmd = new System.Windows.Forms.RadioButton();
			this.optFile = new System.Windows.Forms.RadioButton();
			this.btnRun = new System.Windows.Forms.Button();
			this.mnuRun = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mnuRunRealTime = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuRunNoWindow = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuRunAutoFile = new System.Windows.Forms.ToolStripMenuItem();
			this.txtOut = new System.Windows.Forms.TextBox();
			this.ttpMain = new System.Windows.Forms.ToolTip(this.components);
			this.dlgOpen = new System.Windows.Forms.OpenFileDialog();
			this.mnuRunSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.mnuRunName = new System.Windows.Forms.ToolStripMenuItem();
			this.spcMain.Panel1.SuspendLayout();
			this.spcMain.Panel2.SuspendLayout();
			this.spcMain.SuspendLayout();
			this.mnuRun.SuspendLayout();
			this.SuspendLayout();
			// 
			// spcMain
			// 
			this.spcMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.spcMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.spcMain.IsSplitterFixed = true;
			this.spcMain.Location = new System.Drawing.Point(0, 0);
			this.spcMain.Name = "spcMain";
			this.spcMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// spcMain.Panel1
			// 
			this.spcMain.Panel1.Controls.Add(this.btnRunEx);
			this.spcMain.Panel1.Controls.Add(this.btnFile);
			this.spcMain.Panel1.Controls.Add(this.txtFile);
			this.spcMain.Panel1.Controls.Add(this.txtCmd);
			this.spcMain.Panel1.Controls.Add(this.optCmd);
			this.spcMain.Panel1.Controls.Add(this.optFile);
			this.spcMain.Panel1.Controls.Add(this.btnRun);
			// 
			// spcMain.Panel2
			// 
			this.spcMain.Panel2.Controls.Add(this.txtOut);
			this.spcMain.Size = new System.Drawing.Size(592, 366);
			this.spcMain.SplitterDistance = 64;
			this.spcMain.TabIndex = 0;
			// 
			// btnRunEx
			// 
			this.btnRunEx.Location = new System.Drawing.Point(76, 12);
			this.btnRunEx.Name = "btnRunEx";
			this.btnRunEx.Size = new System.Drawing.Size(17, 40);
			this.btnRunEx.TabIndex = 1;
			this.btnRunEx.TabStop = false;
			this.btnRunEx.Text = "V";
			this.btnRunEx.UseVisualStyleBackColor = true;
			this.btnRunEx.Click += new System.EventHandler(this.btnRunEx_Click);
			// 
			// btnFile
			// 
			this.btnFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnFile.Location = new System.Drawing.Point(556, 9);
			this.btnFile.Name = "btnFile";
			this.btnFile.Size = new System.Drawing.Size(32, 23);
			this.btnFile.TabIndex = 4;
			this.btnFile.Text = "...";
			this.btnFile.UseVisualStyleBackColor = true;
			this.btnFile.Click += new System.EventHandler(this.btnFile_Click);
			// 
			// txtFile
			// 
			this.txtFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtFile.Location = new System.Drawing.Point(188, 11);
			this.txtFile.Name = "txtFile";
			this.txtFile.Size = new System.Drawing.Size(362, 21);
			this.txtFile.TabIndex = 3;
			// 
			// txtCmd
			// 
			this.txtCmd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtCmd.Location = new System.Drawing.Point(188, 38);
			this.txtCmd.Name = "txtCmd";
			this.txtCmd.Size = new System.Drawing.Size(362, 21);
			this.txtCmd.TabIndex = 6;
			// 
			// optCmd
			// 
			this.optCmd.AutoSize = true;
			this.optCmd.Location = new System.Drawing.Point(105, 39);
			this.optCmd.Name = "optCmd";
			this.optCmd.Size = new System.Drawing.Size(77, 16);
			this.optCmd.TabIndex = 5;
			this.optCmd.Text = "自定义(&C)";
			this.optCmd.UseVisualStyleBackColor = true;
			// 
			// optFile
			// 
			this.optFile.AutoSize = true;
			this.optFile.Checked = true;
			this.optFile.Location = new System.Drawing.Point(105, 12);
			this.optFile.Name = "optFile";
			this.optFile.Size = new System.Drawing.Size(65, 16);
			this.optFile.TabIndex = 2;
			this.optFile.TabStop = true;
			this.optFile.Text = "文件(&F)";
			this.optFile.UseVisualStyleBackColor = true;
			// 
			// btnRun
			// 
			this.btnRun.ContextMenuStrip = this.mnuRun;
			this.btnRun.Location = new System.Drawing.Point(12, 12);
			this.btnRun.Name = "btnRun";
			this.btnRun.Size = new System.Drawing.Size(64, 40);
			this.btnRun.TabIndex = 0;
			this.btnRun.Text = "运行";
			this.btnRun.UseVisualStyleBackColor = true;
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// mnuRun
			// 
			this.mnuRun.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRunRealTime,
            this.mnuRunNoWindow,
            this.mnuRunAutoFile,
            this.mnuRunSeparator,
            this.mnuRunName});
			this.mnuRun.Name = "mnuRun";
			this.mnuRun.Size = new System.Drawing.Size(153, 120);
			// 
			// mnuRunRealTime
			// 
			this.mnuRunRealTime.Checked = true;
			this.mnuRunRealTime.CheckOnClick = true;
			this.mnuRunRealTime.CheckState = System.Windows.Forms.CheckState.Checked;
			this.mnuRunRealTime.Name = "mnuRunRealTime";
			this.mnuRunRealTime.Size = new System.Drawing.Size(152, 22);
			this.mnuRunRealTime.Text = "实时(&T)";
			this.mnuRunRealTime.ToolTipText = "进程的优先级为实时。";
			// 
			// mnuRunNoWindow
			// 
			this.mnuRunNoWindow.Checked = true;
			this.mnuRunNoWindow.CheckOnClick = true;
			this.mnuRunNoWindow.CheckState = System.Windows.Forms.CheckState.Checked;
			this.mnuRunNoWindow.Name = "mnuRunNoWindow";
			this.mnuRunNoWindow.Size = new System.Drawing.Size(152, 22);
			this.mnuRunNoWindow.Text = "无窗口(&W)";
			this.mnuRunNoWindow.ToolTipText = "不显示命令行窗口。";
			// 
			// mnuRunAutoFile
			// 
			this.mnuRunAutoFile.Checked = true;
			this.mnuRunAutoFile.CheckOnClick = true;
			this.mnuRunAutoFile.CheckState = System.Windows.Forms.CheckState.Checked;
			this.mnuRunAutoFile.Name = "mnuRunAutoFile";
			this.mnuRunAutoFile.Size = new System.Drawing.Size(152, 22);
			this.mnuRunAutoFile.Text = "自动运行(&F)";
			this.mnuRunAutoFile.ToolTipText = "选择文件后自动运行";
			// 
			// txtOut
			// 
			this.txtOut.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtOut.Location = new System.Drawing.Point(0, 0);
			this.txtOut.Multiline = true;
			this.txtOut.Name = "txtOut";
			this.txtOut.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtOut.Size = new System.Drawing.Size(592, 298);
			this.txtOut.TabIndex = 0;
			this.txtOut.WordWrap = false;
			// 
			// mnuRunSeparator
			// 
			this.mnuRunSeparator.Name = "mnuRunSeparator";
			this.mnuRunSeparator.Size = new System.Drawing.Size(149, 6);
			// 
			// mnuRunName
			// 
			this.mnuRunName.Name = "mnuRunName";
			this.mnuRunName.Size = new System.Drawing.Size(152, 22);
			this.mnuRunName.Text = "控制台程序名";
			this.mnuRunName.Click += new System.EventHandler(this.mnuRunName_Click);
			// 
			// FrmCmdarg_ui
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(592, 366);
			this.Controls.Add(this.spcMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FrmCmdarg_ui";
			this.Text = "cmdarg_ui";
			this.Load += new System.EventHandler(this.FrmCmdarg_ui_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FrmCmdarg_ui_DragDrop);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmCmdarg_ui_FormClosed);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.FrmCmdarg_ui_DragEnter);
			this.spcMain.Panel1.ResumeLayout(false);
			this.spcMain.Panel1.PerformLayout();
			this.spcMain.Panel2.ResumeLayout(false);
			this.spcMain.Panel2.PerformLayout();
			this.spcMain.ResumeLayout(false);
			this.mnuRun.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public FrmCmdarg_ui()
		{
			InitializeComponent();
		}

		private void FrmCmdarg_ui_Load(object sender, System.EventArgs e)
		{
			_FileExe = string.Empty;
			string sExePath = Application.ExecutablePath;
			string sName = Path.GetFileNameWithoutExtension(sExePath);
			this.Text = sName;
			// Letters after the underscore are switches, and only W has an effect here. For
			// example, "cli2s.com_w.exe" unchecks no-window, so the console window is shown.
			int iPos = sName.IndexOf('_');
			if (iPos > 0) {
				for(int i = iPos + 1; i < sName.Length; ++i) {
					char cUp = char.ToUpper(sName[i]);
					switch(cUp) {
						case 'W':
							mnuRunNoWindow.Checked = false;
							break;
					}
				}
				// 加载同文件名称的程序(cli2s.com_w_r_a.exe cli2s.com.exe)
				_FileExe = sExePath.Substring(0, sExePath.LastIndexOf(Path.DirectorySeparatorChar) + 1 + iPos) + ".exe";
				// The substring keeps the folder plus the first iPos name characters, so
				// "cli2s.com_w.exe" maps to "cli2s.com.exe". A missing file resets the field so
				// the argument fallback is tried.
				if (!File.Exists(_FileExe)) {
					_FileExe = string.Empty;
				}
			}
			if (string.IsNullOrEmpty(_FileExe)) {
				// 如果为空，参数中查找下有效的控制台程序
				string[] sArgv = Environment.GetCommandLineArgs();
				// Index 0 holds this program's own path, so the target is the first real argument.
				if (sArgv.Length >= 2) {
					_FileExe = sArgv[1];
					if (!File.Exists(_FileExe)) {
						_FileExe = string.Empty;
					}
				}
			}
			if (string.IsNullOrEmpty(_FileExe)) {
				btnRun.Enabled = false;
				txtOut.Text = "Invalid file path!";
			}
			ttpMain.SetToolTip(btnRun, _FileExe);
			mnuRunName.ToolTipText = _FileExe;
		}
		
		private void FrmCmdarg_ui_FormClosed(object sender, FormClosedEventArgs e)
		{

		}

		private void btnRun_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(_FileExe)) {
				return;
			}
			string sResult;
			string sArgument = txtFile.Text;
			if (optCmd.Checked) {
				sArgument = txtCmd.Text;
			}
			// ReadToEnd blocks the UI thread until the child closes its output. Output redirection
			// requires UseShellExecute to be false.
			using(Process pPcs = new Process()) {
				pPcs.StartInfo.FileName = _FileExe;
				pPcs.StartInfo.Arguments = sArgument;
				pPcs.StartInfo.UseShellExecute = false;
				pPcs.StartInfo.RedirectStandardOutput = true;
				pPcs.StartInfo.CreateNoWindow = mnuRunNoWindow.Checked;
				this.Cursor = Cursors.WaitCursor;
				try {
					pPcs.Start();
					// The priority can only be set once the process has started. If setting it
					// throws, the catch shows the exception text instead of any output.
					if (mnuRunRealTime.Checked) {
						pPcs.PriorityClass = ProcessPriorityClass.RealTime;
					}
					try {
						sResult = pPcs.StandardOutput.ReadToEnd();
					} finally {
						pPcs.Close();
					}
				} catch (Exception ex) {
					sResult = ex.ToString();
				} finally {
					this.Cursor = Cursors.Default;
				};
			}
			txtOut.Text = sResult;
		}

		private void btnRunEx_Click(object sender, EventArgs e)
		{
			mnuRun.Show(btnRunEx, new Point(0, btnRunEx.Height));
		}

		private void updateFile(string sFile)
		{
			if (string.IsNullOrEmpty(sFile)) {
				return;
			}
			// Wrapping the path in quotes keeps a path with spaces as one argument.
			if ('\"' != sFile[0]) {
				sFile = "\"" + sFile + "\"";
			}
			txtFile.Text = sFile;
			txtFile.SelectionStart = txtFile.Text.Length;
			if (mnuRunAutoFile.Checked) {
				// With auto-run on, this runs with whichever option is selected. A dialog pick
				// leaves a checked custom-command option in place, while a drop forces the file
				// option first.
				btnRun_Click(btnRun, null);
			}
		}
		
		private void btnFile_Click(object sender, EventArgs e)
		{
			if (DialogResult.OK == dlgOpen.ShowDialog(this)) {
				updateFile(dlgOpen.FileName);
			}
		}

		private void FrmCmdarg_ui_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				// Without an effect set here, the form refuses the drop.
				e.Effect = DragDropEffects.Link;
			}
		}

		private void FrmCmdarg_ui_DragDrop(object sender, DragEventArgs e)
		{
			string[] sFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
			// Only the first dropped file is used.
			if (sFiles.Length > 0) {
             	optFile.Checked = true;
             	updateFile(sFiles[0]);
            }
		}

		private void mnuRunName_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(_FileExe)) {
				return;
			}
			Clipboard.SetText(_FileExe);
		}
	}
}
