/*
 * Runs the editor window of a small assembler IDE, routing file, build and debug commands to a
 * Controller built around this form. The flags compiled, downloaded and running record how far the
 * program has got, and UpdateCommands turns them into the enabled state of each menu item and
 * toolbar button; most handlers call it last. Edits mark the controller's source as changed; Build
 * saves and then compiles; Download programs the chosen target. Break events from the controller
 * come to BreakHandler, which maps the PC to an editor line through DebugInfo and repaints
 * highlights with MarkLines. StopTarget runs before a target switch, a download or closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JTAG.SVF;
using LogsysUSB;
using MiniRisc_IDE.Compilation;
using MiniRisc_IDE.Peripherals.Mapping;
using MiniRISCv2Assembler.Assembler;

namespace MiniRisc_IDE
{
    /// <summary>
    /// The main window: the source editor and the assembler output, the peripheral panels, the
    /// target chooser, and the file, edit, build and debug commands, which it passes to the
    /// controller.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Created in the constructor; editor_TextChanged tests it for null to cover events raised
        /// before it is assigned.
        /// </summary>
        private Controller controller;
        /// <summary>
        /// True while the form itself rewrites the editor's text or colours, so editor_TextChanged
        /// does not mark the source as changed.
        /// </summary>
        private bool loadingText;
        /// <summary>
        /// Set from the result of Compile and cleared when a new source is loaded; it alone enables
        /// Download.
        /// </summary>
        private bool compiled;
        /// <summary>
        /// True after a successful download until StopTarget or device removal; Run, Step, Reset
        /// and Stop need it.
        /// </summary>
        private bool downloaded;
        private bool running;
        /// <summary>
        /// True while the form sets the device combo box itself, so SelectedIndexChanged does not
        /// reinitialise the target.
        /// </summary>
        private bool selectingDevice;
        /// <summary>
        /// The 0-based editor line of the program counter at the last break, or -1.
        /// </summary>
        private int currentLine = -1;

        /// <summary>
        /// These properties expose the peripheral panels and text boxes to code outside the form,
        /// such as the controller that receives this form.
        /// </summary>
        public Control PeripheralsContainer { get { return peripheralsPanel; } }
        public Control GpioPage { get { return gpioPage; } }
        public Control MemoryPage { get { return memoryPage; } }
        public Control MemoryTextBox { get { return memoryTextBox; } }
        public Control DisplayPage { get { return displayPage; } }
        public Control UsrtPage { get { return usrtPage; } }
        public Control UsrtTextBox { get { return usrtTextBox; } }

        public MainForm()
        {
            InitializeComponent();
            Icon = Properties.Resources.MiniRISC;

            // Both message events print to outputBox; the breakpoint switch starts from the menu
            // item's initial check.
            controller = new Controller(this);
            controller.AddCompilerMessageEvent(new CompilerMessageEventDelegate(PrintMessage));
            controller.AddCompilerMessageEvent(new CompilitionErrorOccuredDelegate(PrintAssemblerMessage));
            controller.AddBreakEvent(BreakHandler);
            controller.SetBreakPointEnabled(breakPointsEnabledMenuItem.Checked);
            // Must run before insertRegisters_Click, which reads
            // PeripheralMappingSerializer.Instance.
            PeripheralMappingSerializer.Init();

            UpdateTitle();
            UpdateCommands();
        }

        /// <summary>
        /// Entry 0 is the simulator, then one entry per connected cable.
        /// </summary>
        public void UpdateDeviceList(LogsysUSBDeviceList deviceList)
        {
            // Suppresses SelectTarget while the list is rebuilt. A previous cable index is kept
            // only if it still exists: with cable 2 selected and one cable left, Items.Count is 2,
            // so index 0, the simulator, is shown.
            selectingDevice = true;
            int selected = deviceComboBox.SelectedIndex;
            deviceComboBox.Items.Clear();
            deviceComboBox.Items.Add("Simulator");
            foreach (LogsysUSBDeviceListItem device in deviceList.ConnectedDevices)
                deviceComboBox.Items.Add(device.ProductName);
            deviceComboBox.SelectedIndex = (selected > 0 && selected < deviceComboBox.Items.Count) ? selected : 0;
            selectingDevice = false;
        }

        #region Target
        private void deviceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!selectingDevice)
                SelectTarget(deviceComboBox.SelectedIndex);
        }

        private void SelectTarget(int deviceNumber)
        {
            // Stops any downloaded program on the old target before the controller switches.
            StopTarget();
            try
            {
                controller.InitTarget(deviceNumber);
                // Only cables (index above 0) can be removed, so only they get the removal
                // handler.
                if (deviceNumber > 0)
                    controller.AddDeviceRemovedHandler(DeviceRemoved);
            }
            catch (ConnectionErrorException err)
            {
                MessageBox.Show(err.Message, "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On a failed connection the simulator is chosen, so a target is always
                // initialised.
                SelectSimulator();
            }
            UpdateCommands();
        }

        private void SelectSimulator()
        {
            // Setting the index here would otherwise call SelectTarget through the change event.
            selectingDevice = true;
            deviceComboBox.SelectedIndex = 0;
            selectingDevice = false;
            controller.InitTarget(0);
        }

        private void DeviceRemoved()
        {
            // BeginInvoke queues the work on the UI thread. The flags are reset directly rather
            // than through StopTarget, which would call controller.Stop on the removed device.
            BeginInvoke(new MethodInvoker(delegate
            {
                downloaded = false;
                running = false;
                MessageBox.Show("The device has been removed. The simulator is selected.", "Device removed",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                SelectSimulator();
                UpdateCommands();
            }));
        }
        #endregion

        #region File
        private void UpdateTitle()
        {
            string path = controller.GetFilePath();
            // With no path and unsaved edits the title reads "MiniRISC IDE - untitled *".
            Text = "MiniRISC IDE - " + (path == "" ? "untitled" : path) + (controller.SourceChanged ? " *" : "");
        }

        private void LoadSource()
        {
            // ClearUndo keeps undo from restoring the previous file; compiled is cleared so the
            // new source must be built before Download.
            loadingText = true;
            editor.Text = controller.GetSource();
            editor.ClearUndo();
            loadingText = false;
            compiled = false;
            currentLine = -1;
            UpdateTitle();
            UpdateCommands();
        }

        /// <summary>
        /// Offers to save unsaved changes; false when the user cancels or the save fails.
        /// </summary>
        private bool ConfirmDiscard()
        {
            // Unchanged source needs no prompt.
            if (!controller.SourceChanged)
                return true;
            switch (MessageBox.Show("Save changes to the source file?", "MiniRISC IDE",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
            {
                case DialogResult.Yes: return Save();
                case DialogResult.No: return true;
                default: return false;
            }
        }

        private bool Save()
        {
            // Without a path the save goes through SaveAs; the result tells callers whether the
            // source was stored.
            bool saved = controller.GetFilePath() == "" ? controller.SaveAs(editor.Text) : controller.Save(editor.Text);
            UpdateTitle();
            return saved;
        }

        private void new_Click(object sender, EventArgs e)
        {
            // The editor is reloaded only if the discard is confirmed and the controller reports
            // success.
            if (ConfirmDiscard() && controller.New())
                LoadSource();
        }

        private void open_Click(object sender, EventArgs e)
        {
            if (ConfirmDiscard() && controller.Open())
                LoadSource();
        }

        private void save_Click(object sender, EventArgs e) { Save(); }

        private void saveAs_Click(object sender, EventArgs e)
        {
            controller.SaveAs(editor.Text);
            UpdateTitle();
        }

        private void exit_Click(object sender, EventArgs e) { Close(); }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!ConfirmDiscard())
            {
                // Cancelling the save prompt keeps the window open.
                e.Cancel = true;
                return;
            }
            StopTarget();
            controller.Disconnect();
        }

        private void editor_TextChanged(object sender, EventArgs e)
        {
            if (loadingText || controller == null)
                return;
            controller.SourceChanged = true;
            UpdateTitle();
        }
        #endregion

        #region Edit
        private void undo_Click(object sender, EventArgs e) { editor.Undo(); }
        private void redo_Click(object sender, EventArgs e) { editor.Redo(); }
        private void cut_Click(object sender, EventArgs e) { editor.Cut(); }
        private void copy_Click(object sender, EventArgs e) { editor.Copy(); }
        private void paste_Click(object sender, EventArgs e) { editor.Paste(DataFormats.GetFormat(DataFormats.Text)); }
        private void comment_Click(object sender, EventArgs e) { CommentSelectedLines(true); }
        private void uncomment_Click(object sender, EventArgs e) { CommentSelectedLines(false); }

        /// <summary>
        /// Puts ';' before each line of the selection, or removes the ';' that starts it.
        /// </summary>
        private void CommentSelectedLines(bool comment)
        {
            string text = editor.Text;
            int selectionStart = editor.SelectionStart;
            // start is the index after the last '\n' before the selection, the start of its first
            // line. end searches from the last selected character, so a selection ending right
            // after a newline does not take in the next line. Example: in "a\nbc\nd", selecting
            // "bc\n" (start 2, length 3) searches from 4, finds '\n' at 4, and only "bc" is
            // changed.
            int start = selectionStart == 0 ? 0 : text.LastIndexOf('\n', selectionStart - 1) + 1;
            int end = text.IndexOf('\n', Math.Min(selectionStart + Math.Max(editor.SelectedText.Length - 1, 0), text.Length));
            if (end < 0)
                end = text.Length;

            string[] lines = text.Substring(start, end - start).Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                // Commenting adds one ';' per line, blank lines included; uncommenting removes one
                // leading ';' only.
                if (comment)
                    lines[i] = ";" + lines[i];
                else if (lines[i].StartsWith(";"))
                    lines[i] = lines[i].Substring(1);
            }

            string result = string.Join("\n", lines);
            // The rewritten block is selected afterwards, so a repeated command acts on the same
            // lines.
            editor.Select(start, end - start);
            editor.SelectedText = result;
            editor.Select(start, result.Length);
        }

        private void insertRegisters_Click(object sender, EventArgs e)
        {
            // The mapping must have been loaded by Init in the constructor.
            if (PeripheralMappingSerializer.Instance == null || !PeripheralMappingSerializer.Instance.IsInitialized)
            {
                MessageBox.Show("The register mapping could not be loaded.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            RegisterAddressForm form = new RegisterAddressForm();
            // The form hides itself to return; under Mono only a dialog result ends ShowDialog.
            form.VisibleChanged += delegate { if (!form.Visible) form.DialogResult = DialogResult.OK; };
            // Each chosen mapping replaces the current selection with its text.
            form.Show(delegate(PeripheralMapping mapping) { editor.SelectedText = mapping.ToString(); });
        }
        #endregion

        #region Build
        private void PrintMessage(string message)
        {
            // CRLF is reduced to LF before LF is expanded, so existing CRLF pairs do not gain a
            // second CR.
            outputBox.AppendText(message.Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
        }

        private void PrintAssemblerMessage(AssemblerMessage message)
        {
            PrintMessage(message.CompleteMsg + "\n");
        }

        private void compile_Click(object sender, EventArgs e)
        {
            // Building needs a saved file with a path; a cancelled save dialog stops it.
            if (!Save() || controller.GetFilePath() == "")
                return;
            outputBox.Clear();
            // A failed build leaves compiled false and disables Download.
            compiled = controller.Compile();
            UpdateCommands();
        }

        private void download_Click(object sender, EventArgs e)
        {
            StopTarget();
            // The bar restarts at zero; DownloadProgress updates it.
            downloadProgressBar.Value = 0;
            if (controller.Download(DownloadProgress))
            {
                downloaded = true;
                // The board runs once it is programmed; the simulator waits at the first
                // instruction, where the download cleared its breakpoints.
                running = !controller.IsSimulator();
                if (controller.IsSimulator())
                {
                    // Re-applies the enable switch and then each breakpoint whose flag is set,
                    // using the array index as the PC.
                    controller.SetBreakPointEnabled(controller.BreakPointsEnabled);
                    for (int pc = 0; pc < controller.BreakPoints.Length; pc++)
                        if (controller.BreakPoints[pc])
                            controller.SetBreakPoint((byte)pc, true);
                }
            }
            UpdateCommands();
        }

        private void DownloadProgress(object sender, SVFProgressEventArgs e)
        {
            // Progress may arrive on another thread; the call is queued to the UI thread and the
            // percentage is clamped to 0..100.
            if (InvokeRequired)
            {
                BeginInvoke(new SVFProgressEventDelegate(DownloadProgress), sender, e);
                return;
            }
            downloadProgressBar.Value = Math.Max(0, Math.Min(100, e.Percent));
        }
        #endregion

        #region Debug
        private void run_Click(object sender, EventArgs e)
        {
            // Flags and highlights are updated before Run, so the commands are disabled while the
            // target runs.
            running = true;
            currentLine = -1;
            MarkLines();
            UpdateCommands();
            controller.Run();
        }

        /// <summary>
        /// The UI updates later, when the break event reaches BreakHandler.
        /// </summary>
        private void break_Click(object sender, EventArgs e) { controller.Break(); }

        private void step_Click(object sender, EventArgs e) { controller.Step(); }

        private void reset_Click(object sender, EventArgs e) { controller.Reset(); }

        private void stop_Click(object sender, EventArgs e)
        {
            StopTarget();
            UpdateCommands();
        }

        /// <summary>
        /// Stops a downloaded program; the controller clears the breakpoints.
        /// </summary>
        private void StopTarget()
        {
            // Auto-step is turned off first, even with nothing downloaded. The handler gets this
            // form as sender, not autoStepButton, so it does not toggle the check back.
            if (autoStepMenuItem.Checked)
            {
                autoStepMenuItem.Checked = false;
                autoStep_Click(this, EventArgs.Empty);
            }
            if (!downloaded)
                return;
            controller.Stop();
            downloaded = false;
            running = false;
            currentLine = -1;
            MarkLines();
        }

        private void autoStep_Click(object sender, EventArgs e)
        {
            // Only the toolbar button flips the menu check here; other senders use the menu item's
            // current check as is.
            if (sender == autoStepButton)
                autoStepMenuItem.Checked = !autoStepMenuItem.Checked;
            controller.AutoStepping = autoStepMenuItem.Checked;
            if (autoStepMenuItem.Checked)
                autoStepTimer.Start();
            else
                autoStepTimer.Stop();
            autoStepButton.Checked = autoStepMenuItem.Checked;
            UpdateCommands();
        }

        /// <summary>
        /// Each timer tick performs one step while auto-step is on.
        /// </summary>
        private void autoStepTimer_Tick(object sender, EventArgs e) { controller.Step(); }

        /// <summary>
        /// Called on the UI thread whenever the target stops: shows the line of the PC.
        /// </summary>
        private void BreakHandler()
        {
            running = false;
            DebugInfo info = controller.GetDebugInfo();
            byte pc = controller.GetPCValue();
            if (info != null && info.sourceRows != null && pc < info.sourceRows.Length)
            {
                currentLine = info.sourceRows[pc] - 1;
            }
            MarkLines();
            if (currentLine >= 0 && currentLine < editor.Lines.Length)
            {
                // Selects the PC line and scrolls it into view.
                editor.Select(editor.GetFirstCharIndexFromLine(currentLine), editor.Lines[currentLine].Length);
                editor.ScrollToCaret();
            }
            UpdateCommands();
        }

        private void toggleBreakPoint_Click(object sender, EventArgs e)
        {
            DebugInfo info = controller.GetDebugInfo();
            if (info == null || info.sourceRows == null)
                return;
            // GetPc takes a 1-based line; a negative result means no instruction was assembled
            // from that line.
            int pc = info.GetPc(editor.GetLineFromCharIndex(editor.SelectionStart) + 1);
            if (pc < 0)
                return;
            controller.SetBreakPoint((byte)pc, !controller.BreakPoints[pc]);
            MarkLines();
        }

        private void breakPointsEnabled_Click(object sender, EventArgs e)
        {
            // The controller's state is read back into the menu check, so the two stay in step.
            controller.SetBreakPointEnabled(breakPointsEnabledMenuItem.Checked);
            breakPointsEnabledMenuItem.Checked = controller.BreakPointsEnabled;
        }

        /// <summary>
        /// Colours the lines that hold a breakpoint, and the line of the PC.
        /// </summary>
        private void MarkLines()
        {
            // The current selection and loadingText are saved and restored, since colouring works
            // by moving the selection. All colours are reset first, breakpoint lines are painted,
            // and the PC line is painted last so its colours win on a shared line.
            bool wasLoading = loadingText;
            int start = editor.SelectionStart;
            int length = editor.SelectionLength;
            loadingText = true;
            editor.SelectAll();
            editor.SelectionBackColor = editor.BackColor;
            editor.SelectionColor = editor.ForeColor;
            DebugInfo info = controller.GetDebugInfo();
            if (info != null && info.sourceRows != null)
                for (int pc = 0; pc < info.sourceRows.Length && pc < controller.BreakPoints.Length; pc++)
                    if (controller.BreakPoints[pc])
                        MarkLine(info.sourceRows[pc] - 1, Color.LightCoral, Color.Red);
            MarkLine(currentLine, Color.Yellow, editor.ForeColor);
            editor.Select(start, length);
            loadingText = wasLoading;
        }

        private void MarkLine(int line, Color backColor, Color foreColor)
        {
            // currentLine is -1 when there is no PC line, so nothing is painted.
            if (line < 0 || line >= editor.Lines.Length)
                return;
            editor.Select(editor.GetFirstCharIndexFromLine(line), editor.Lines[line].Length);
            editor.SelectionBackColor = backColor;
            editor.SelectionColor = foreColor;
        }

        private void UpdateCommands()
        {
            bool autoStepping = autoStepMenuItem.Checked;
            // Run and Step need a stopped, downloaded program with auto-step off; Auto-step stays
            // enabled while on so it can be switched off; Reset and Stop need only a download.
            downloadMenuItem.Enabled = downloadButton.Enabled = compiled;
            runMenuItem.Enabled = runButton.Enabled = downloaded && !running && !autoStepping;
            breakMenuItem.Enabled = breakButton.Enabled = downloaded && running;
            stepMenuItem.Enabled = stepButton.Enabled = downloaded && !running && !autoStepping;
            autoStepMenuItem.Enabled = autoStepButton.Enabled = downloaded && !running;
            resetMenuItem.Enabled = resetButton.Enabled = downloaded;
            stopMenuItem.Enabled = stopButton.Enabled = downloaded;
        }
        #endregion

        private void about_Click(object sender, EventArgs e)
        {
            // Shown modally; the main window waits until it closes.
            new AboutForm().ShowDialog();
        }
    }
}
