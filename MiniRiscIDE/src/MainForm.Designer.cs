namespace MiniRisc_IDE
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.newMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.undoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.redoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.commentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uncommentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.insertRegistersMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.projectMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.compileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debugMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.runMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.breakMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stepMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoStepMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toggleBreakPointMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.breakPointsEnabledMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.undoButton = new System.Windows.Forms.ToolStripButton();
            this.redoButton = new System.Windows.Forms.ToolStripButton();
            this.cutButton = new System.Windows.Forms.ToolStripButton();
            this.copyButton = new System.Windows.Forms.ToolStripButton();
            this.pasteButton = new System.Windows.Forms.ToolStripButton();
            this.commentButton = new System.Windows.Forms.ToolStripButton();
            this.uncommentButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.compileButton = new System.Windows.Forms.ToolStripButton();
            this.downloadButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.runButton = new System.Windows.Forms.ToolStripButton();
            this.breakButton = new System.Windows.Forms.ToolStripButton();
            this.stepButton = new System.Windows.Forms.ToolStripButton();
            this.autoStepButton = new System.Windows.Forms.ToolStripButton();
            this.resetButton = new System.Windows.Forms.ToolStripButton();
            this.stopButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.deviceComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.downloadProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.peripheralsPanel = new System.Windows.Forms.Panel();
            this.peripheralTabs = new System.Windows.Forms.TabControl();
            this.gpioPage = new System.Windows.Forms.TabPage();
            this.memoryPage = new System.Windows.Forms.TabPage();
            this.memoryTextBox = new BrameTra.RamTextBox();
            this.displayPage = new System.Windows.Forms.TabPage();
            this.usrtPage = new System.Windows.Forms.TabPage();
            this.usrtTextBox = new System.Windows.Forms.TextBox();
            this.editorSplit = new System.Windows.Forms.SplitContainer();
            this.editor = new System.Windows.Forms.RichTextBox();
            this.outputBox = new System.Windows.Forms.TextBox();
            this.autoStepTimer = new System.Windows.Forms.Timer(this.components);
            this.menuStrip.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.peripheralTabs.SuspendLayout();
            this.memoryPage.SuspendLayout();
            this.usrtPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.editorSplit)).BeginInit();
            this.editorSplit.Panel1.SuspendLayout();
            this.editorSplit.Panel2.SuspendLayout();
            this.editorSplit.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenu,
            this.editMenu,
            this.projectMenu,
            this.debugMenu,
            this.helpMenu});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(1000, 24);
            this.menuStrip.TabIndex = 0;
            // 
            // fileMenu
            // 
            this.fileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newMenuItem,
            this.openMenuItem,
            this.saveMenuItem,
            this.saveAsMenuItem,
            this.toolStripSeparator1,
            this.exitMenuItem});
            this.fileMenu.Name = "fileMenu";
            this.fileMenu.Text = "&File";
            // 
            // newMenuItem
            // 
            this.newMenuItem.Name = "newMenuItem";
            this.newMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.newMenuItem.Text = "&New...";
            this.newMenuItem.Click += new System.EventHandler(this.new_Click);
            // 
            // openMenuItem
            // 
            this.openMenuItem.Name = "openMenuItem";
            this.openMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openMenuItem.Text = "&Open...";
            this.openMenuItem.Click += new System.EventHandler(this.open_Click);
            // 
            // saveMenuItem
            // 
            this.saveMenuItem.Name = "saveMenuItem";
            this.saveMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.saveMenuItem.Text = "&Save";
            this.saveMenuItem.Click += new System.EventHandler(this.save_Click);
            // 
            // saveAsMenuItem
            // 
            this.saveAsMenuItem.Name = "saveAsMenuItem";
            this.saveAsMenuItem.Text = "Save &As...";
            this.saveAsMenuItem.Click += new System.EventHandler(this.saveAs_Click);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            this.exitMenuItem.Text = "E&xit";
            this.exitMenuItem.Click += new System.EventHandler(this.exit_Click);
            // 
            // editMenu
            // 
            this.editMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.undoMenuItem,
            this.redoMenuItem,
            this.toolStripSeparator2,
            this.cutMenuItem,
            this.copyMenuItem,
            this.pasteMenuItem,
            this.toolStripSeparator3,
            this.commentMenuItem,
            this.uncommentMenuItem,
            this.toolStripSeparator4,
            this.insertRegistersMenuItem});
            this.editMenu.Name = "editMenu";
            this.editMenu.Text = "&Edit";
            // 
            // undoMenuItem
            // 
            this.undoMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Edit_Undo;
            this.undoMenuItem.Name = "undoMenuItem";
            this.undoMenuItem.Text = "&Undo";
            this.undoMenuItem.Click += new System.EventHandler(this.undo_Click);
            // 
            // redoMenuItem
            // 
            this.redoMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Edit_Redo;
            this.redoMenuItem.Name = "redoMenuItem";
            this.redoMenuItem.Text = "&Redo";
            this.redoMenuItem.Click += new System.EventHandler(this.redo_Click);
            // 
            // cutMenuItem
            // 
            this.cutMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Cut;
            this.cutMenuItem.Name = "cutMenuItem";
            this.cutMenuItem.Text = "Cu&t";
            this.cutMenuItem.Click += new System.EventHandler(this.cut_Click);
            // 
            // copyMenuItem
            // 
            this.copyMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Copy;
            this.copyMenuItem.Name = "copyMenuItem";
            this.copyMenuItem.Text = "&Copy";
            this.copyMenuItem.Click += new System.EventHandler(this.copy_Click);
            // 
            // pasteMenuItem
            // 
            this.pasteMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Paste;
            this.pasteMenuItem.Name = "pasteMenuItem";
            this.pasteMenuItem.Text = "&Paste";
            this.pasteMenuItem.Click += new System.EventHandler(this.paste_Click);
            // 
            // commentMenuItem
            // 
            this.commentMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Comment;
            this.commentMenuItem.Name = "commentMenuItem";
            this.commentMenuItem.Text = "Co&mment";
            this.commentMenuItem.Click += new System.EventHandler(this.comment_Click);
            // 
            // uncommentMenuItem
            // 
            this.uncommentMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Uncomment;
            this.uncommentMenuItem.Name = "uncommentMenuItem";
            this.uncommentMenuItem.Text = "U&ncomment";
            this.uncommentMenuItem.Click += new System.EventHandler(this.uncomment_Click);
            // 
            // insertRegistersMenuItem
            // 
            this.insertRegistersMenuItem.Name = "insertRegistersMenuItem";
            this.insertRegistersMenuItem.Text = "&Insert register addresses...";
            this.insertRegistersMenuItem.Click += new System.EventHandler(this.insertRegisters_Click);
            // 
            // projectMenu
            // 
            this.projectMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.compileMenuItem,
            this.downloadMenuItem});
            this.projectMenu.Name = "projectMenu";
            this.projectMenu.Text = "&Project";
            // 
            // compileMenuItem
            // 
            this.compileMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Compile;
            this.compileMenuItem.Name = "compileMenuItem";
            this.compileMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F7)));
            this.compileMenuItem.Text = "&Compile";
            this.compileMenuItem.Click += new System.EventHandler(this.compile_Click);
            // 
            // downloadMenuItem
            // 
            this.downloadMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Download;
            this.downloadMenuItem.Name = "downloadMenuItem";
            this.downloadMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F8)));
            this.downloadMenuItem.Text = "&Download";
            this.downloadMenuItem.Click += new System.EventHandler(this.download_Click);
            // 
            // debugMenu
            // 
            this.debugMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runMenuItem,
            this.breakMenuItem,
            this.stepMenuItem,
            this.autoStepMenuItem,
            this.resetMenuItem,
            this.stopMenuItem,
            this.toolStripSeparator5,
            this.toggleBreakPointMenuItem,
            this.breakPointsEnabledMenuItem});
            this.debugMenu.Name = "debugMenu";
            this.debugMenu.Text = "&Debug";
            // 
            // runMenuItem
            // 
            this.runMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Play;
            this.runMenuItem.Name = "runMenuItem";
            this.runMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F5)));
            this.runMenuItem.Text = "&Run";
            this.runMenuItem.Click += new System.EventHandler(this.run_Click);
            // 
            // breakMenuItem
            // 
            this.breakMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Pause;
            this.breakMenuItem.Name = "breakMenuItem";
            this.breakMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F6)));
            this.breakMenuItem.Text = "&Break";
            this.breakMenuItem.Click += new System.EventHandler(this.break_Click);
            // 
            // stepMenuItem
            // 
            this.stepMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Step;
            this.stepMenuItem.Name = "stepMenuItem";
            this.stepMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F10)));
            this.stepMenuItem.Text = "&Step";
            this.stepMenuItem.Click += new System.EventHandler(this.step_Click);
            // 
            // autoStepMenuItem
            // 
            this.autoStepMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Auto_Step;
            this.autoStepMenuItem.Name = "autoStepMenuItem";
            this.autoStepMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F11)));
            this.autoStepMenuItem.Text = "&Auto step";
            this.autoStepMenuItem.Click += new System.EventHandler(this.autoStep_Click);
            // 
            // resetMenuItem
            // 
            this.resetMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Restart;
            this.resetMenuItem.Name = "resetMenuItem";
            this.resetMenuItem.Text = "R&eset";
            this.resetMenuItem.Click += new System.EventHandler(this.reset_Click);
            // 
            // stopMenuItem
            // 
            this.stopMenuItem.Image = global::MiniRisc_IDE.Properties.Resources.Stop;
            this.stopMenuItem.Name = "stopMenuItem";
            this.stopMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F5)));
            this.stopMenuItem.Text = "S&top";
            this.stopMenuItem.Click += new System.EventHandler(this.stop_Click);
            // 
            // toggleBreakPointMenuItem
            // 
            this.toggleBreakPointMenuItem.Name = "toggleBreakPointMenuItem";
            this.toggleBreakPointMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F9)));
            this.toggleBreakPointMenuItem.Text = "Toggle break&point";
            this.toggleBreakPointMenuItem.Click += new System.EventHandler(this.toggleBreakPoint_Click);
            // 
            // breakPointsEnabledMenuItem
            // 
            this.breakPointsEnabledMenuItem.Name = "breakPointsEnabledMenuItem";
            this.breakPointsEnabledMenuItem.Text = "Breakpoints e&nabled";
            this.breakPointsEnabledMenuItem.Click += new System.EventHandler(this.breakPointsEnabled_Click);
            // 
            // helpMenu
            // 
            this.helpMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutMenuItem});
            this.helpMenu.Name = "helpMenu";
            this.helpMenu.Text = "&Help";
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Name = "aboutMenuItem";
            this.aboutMenuItem.Text = "&About...";
            this.aboutMenuItem.Click += new System.EventHandler(this.about_Click);
            this.breakPointsEnabledMenuItem.Checked = true;
            this.breakPointsEnabledMenuItem.CheckOnClick = true;
            this.autoStepMenuItem.CheckOnClick = true;
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.undoButton,
            this.redoButton,
            this.cutButton,
            this.copyButton,
            this.pasteButton,
            this.commentButton,
            this.uncommentButton,
            this.toolStripSeparator6,
            this.compileButton,
            this.downloadButton,
            this.toolStripSeparator7,
            this.runButton,
            this.breakButton,
            this.stepButton,
            this.autoStepButton,
            this.resetButton,
            this.stopButton,
            this.toolStripSeparator8,
            this.deviceComboBox,
            this.downloadProgressBar});
            this.toolStrip.Location = new System.Drawing.Point(0, 24);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(1000, 25);
            this.toolStrip.TabIndex = 1;
            // 
            // undoButton
            // 
            this.undoButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.undoButton.Image = global::MiniRisc_IDE.Properties.Resources.Edit_Undo;
            this.undoButton.Name = "undoButton";
            this.undoButton.Text = "Undo";
            this.undoButton.Click += new System.EventHandler(this.undo_Click);
            // 
            // redoButton
            // 
            this.redoButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.redoButton.Image = global::MiniRisc_IDE.Properties.Resources.Edit_Redo;
            this.redoButton.Name = "redoButton";
            this.redoButton.Text = "Redo";
            this.redoButton.Click += new System.EventHandler(this.redo_Click);
            // 
            // cutButton
            // 
            this.cutButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cutButton.Image = global::MiniRisc_IDE.Properties.Resources.Cut;
            this.cutButton.Name = "cutButton";
            this.cutButton.Text = "Cut";
            this.cutButton.Click += new System.EventHandler(this.cut_Click);
            // 
            // copyButton
            // 
            this.copyButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.copyButton.Image = global::MiniRisc_IDE.Properties.Resources.Copy;
            this.copyButton.Name = "copyButton";
            this.copyButton.Text = "Copy";
            this.copyButton.Click += new System.EventHandler(this.copy_Click);
            // 
            // pasteButton
            // 
            this.pasteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pasteButton.Image = global::MiniRisc_IDE.Properties.Resources.Paste;
            this.pasteButton.Name = "pasteButton";
            this.pasteButton.Text = "Paste";
            this.pasteButton.Click += new System.EventHandler(this.paste_Click);
            // 
            // commentButton
            // 
            this.commentButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.commentButton.Image = global::MiniRisc_IDE.Properties.Resources.Comment;
            this.commentButton.Name = "commentButton";
            this.commentButton.Text = "Comment";
            this.commentButton.Click += new System.EventHandler(this.comment_Click);
            // 
            // uncommentButton
            // 
            this.uncommentButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.uncommentButton.Image = global::MiniRisc_IDE.Properties.Resources.Uncomment;
            this.uncommentButton.Name = "uncommentButton";
            this.uncommentButton.Text = "Uncomment";
            this.uncommentButton.Click += new System.EventHandler(this.uncomment_Click);
            // 
            // compileButton
            // 
            this.compileButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.compileButton.Image = global::MiniRisc_IDE.Properties.Resources.Compile;
            this.compileButton.Name = "compileButton";
            this.compileButton.Text = "Compile";
            this.compileButton.Click += new System.EventHandler(this.compile_Click);
            // 
            // downloadButton
            // 
            this.downloadButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.downloadButton.Image = global::MiniRisc_IDE.Properties.Resources.Download;
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.Text = "Download";
            this.downloadButton.Click += new System.EventHandler(this.download_Click);
            // 
            // runButton
            // 
            this.runButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.runButton.Image = global::MiniRisc_IDE.Properties.Resources.Play;
            this.runButton.Name = "runButton";
            this.runButton.Text = "Run";
            this.runButton.Click += new System.EventHandler(this.run_Click);
            // 
            // breakButton
            // 
            this.breakButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.breakButton.Image = global::MiniRisc_IDE.Properties.Resources.Pause;
            this.breakButton.Name = "breakButton";
            this.breakButton.Text = "Break";
            this.breakButton.Click += new System.EventHandler(this.break_Click);
            // 
            // stepButton
            // 
            this.stepButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.stepButton.Image = global::MiniRisc_IDE.Properties.Resources.Step;
            this.stepButton.Name = "stepButton";
            this.stepButton.Text = "Step";
            this.stepButton.Click += new System.EventHandler(this.step_Click);
            // 
            // autoStepButton
            // 
            this.autoStepButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.autoStepButton.Image = global::MiniRisc_IDE.Properties.Resources.Auto_Step;
            this.autoStepButton.Name = "autoStepButton";
            this.autoStepButton.Text = "Auto step";
            this.autoStepButton.Click += new System.EventHandler(this.autoStep_Click);
            // 
            // resetButton
            // 
            this.resetButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.resetButton.Image = global::MiniRisc_IDE.Properties.Resources.Restart;
            this.resetButton.Name = "resetButton";
            this.resetButton.Text = "Reset";
            this.resetButton.Click += new System.EventHandler(this.reset_Click);
            // 
            // stopButton
            // 
            this.stopButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.stopButton.Image = global::MiniRisc_IDE.Properties.Resources.Stop;
            this.stopButton.Name = "stopButton";
            this.stopButton.Text = "Stop";
            this.stopButton.Click += new System.EventHandler(this.stop_Click);
            // 
            // deviceComboBox
            // 
            this.deviceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.deviceComboBox.Name = "deviceComboBox";
            this.deviceComboBox.Size = new System.Drawing.Size(220, 25);
            this.deviceComboBox.SelectedIndexChanged += new System.EventHandler(this.deviceComboBox_SelectedIndexChanged);
            // 
            // downloadProgressBar
            // 
            this.downloadProgressBar.Name = "downloadProgressBar";
            this.downloadProgressBar.Size = new System.Drawing.Size(120, 22);
            // 
            // peripheralsPanel
            // 
            this.peripheralsPanel.AutoScroll = true;
            this.peripheralsPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.peripheralsPanel.Location = new System.Drawing.Point(0, 49);
            this.peripheralsPanel.Name = "peripheralsPanel";
            this.peripheralsPanel.Size = new System.Drawing.Size(240, 651);
            this.peripheralsPanel.TabIndex = 2;
            // 
            // peripheralTabs
            // 
            this.peripheralTabs.Controls.Add(this.gpioPage);
            this.peripheralTabs.Controls.Add(this.memoryPage);
            this.peripheralTabs.Controls.Add(this.displayPage);
            this.peripheralTabs.Controls.Add(this.usrtPage);
            this.peripheralTabs.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.peripheralTabs.Location = new System.Drawing.Point(240, 470);
            this.peripheralTabs.Name = "peripheralTabs";
            this.peripheralTabs.SelectedIndex = 0;
            this.peripheralTabs.Size = new System.Drawing.Size(760, 230);
            this.peripheralTabs.TabIndex = 3;
            // 
            // gpioPage
            // 
            this.gpioPage.Name = "gpioPage";
            this.gpioPage.Padding = new System.Windows.Forms.Padding(3);
            this.gpioPage.Size = new System.Drawing.Size(752, 204);
            this.gpioPage.Text = "GPIO";
            this.gpioPage.UseVisualStyleBackColor = true;
            // 
            // memoryPage
            // 
            this.memoryPage.Controls.Add(this.memoryTextBox);
            this.memoryPage.Name = "memoryPage";
            this.memoryPage.Padding = new System.Windows.Forms.Padding(3);
            this.memoryPage.Size = new System.Drawing.Size(752, 204);
            this.memoryPage.Text = "Data memory";
            this.memoryPage.UseVisualStyleBackColor = true;
            // 
            // displayPage
            // 
            this.displayPage.Name = "displayPage";
            this.displayPage.Padding = new System.Windows.Forms.Padding(3);
            this.displayPage.Size = new System.Drawing.Size(752, 204);
            this.displayPage.Text = "Display";
            this.displayPage.UseVisualStyleBackColor = true;
            // 
            // usrtPage
            // 
            this.usrtPage.Controls.Add(this.usrtTextBox);
            this.usrtPage.Name = "usrtPage";
            this.usrtPage.Padding = new System.Windows.Forms.Padding(3);
            this.usrtPage.Size = new System.Drawing.Size(752, 204);
            this.usrtPage.Text = "USRT";
            this.usrtPage.UseVisualStyleBackColor = true;
            // 
            // memoryTextBox
            // 
            this.memoryTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.memoryTextBox.Font = new System.Drawing.Font("Courier New", 9F);
            this.memoryTextBox.Location = new System.Drawing.Point(100, 2);
            this.memoryTextBox.Name = "memoryTextBox";
            this.memoryTextBox.Size = new System.Drawing.Size(420, 198);
            // 
            // usrtTextBox
            // 
            this.usrtTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.usrtTextBox.Font = new System.Drawing.Font("Courier New", 9F);
            this.usrtTextBox.Location = new System.Drawing.Point(104, 3);
            this.usrtTextBox.Multiline = true;
            this.usrtTextBox.Name = "usrtTextBox";
            this.usrtTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.usrtTextBox.Size = new System.Drawing.Size(644, 198);
            // 
            // editorSplit
            // 
            this.editorSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.editorSplit.Location = new System.Drawing.Point(240, 49);
            this.editorSplit.Name = "editorSplit";
            this.editorSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.editorSplit.Panel1.Controls.Add(this.editor);
            this.editorSplit.Panel2.Controls.Add(this.outputBox);
            this.editorSplit.Size = new System.Drawing.Size(760, 421);
            this.editorSplit.SplitterDistance = 300;
            this.editorSplit.TabIndex = 4;
            // 
            // editor
            // 
            this.editor.AcceptsTab = true;
            this.editor.DetectUrls = false;
            this.editor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.editor.Font = new System.Drawing.Font("Courier New", 10F);
            this.editor.HideSelection = false;
            this.editor.Name = "editor";
            this.editor.WordWrap = false;
            this.editor.TextChanged += new System.EventHandler(this.editor_TextChanged);
            // 
            // outputBox
            // 
            this.outputBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.outputBox.Font = new System.Drawing.Font("Courier New", 9F);
            this.outputBox.Multiline = true;
            this.outputBox.Name = "outputBox";
            this.outputBox.ReadOnly = true;
            this.outputBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.outputBox.WordWrap = false;
            // 
            // autoStepTimer
            // 
            this.autoStepTimer.Interval = 300;
            this.autoStepTimer.Tick += new System.EventHandler(this.autoStepTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.Controls.Add(this.editorSplit);
            this.Controls.Add(this.peripheralTabs);
            this.Controls.Add(this.peripheralsPanel);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MainForm";
            this.Text = "MiniRISC IDE";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.peripheralTabs.ResumeLayout(false);
            this.memoryPage.ResumeLayout(false);
            this.usrtPage.ResumeLayout(false);
            this.usrtPage.PerformLayout();
            this.editorSplit.Panel1.ResumeLayout(false);
            this.editorSplit.Panel2.ResumeLayout(false);
            this.editorSplit.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.editorSplit)).EndInit();
            this.editorSplit.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileMenu;
        private System.Windows.Forms.ToolStripMenuItem newMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editMenu;
        private System.Windows.Forms.ToolStripMenuItem undoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem redoMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem cutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem commentMenuItem;
        private System.Windows.Forms.ToolStripMenuItem uncommentMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem insertRegistersMenuItem;
        private System.Windows.Forms.ToolStripMenuItem projectMenu;
        private System.Windows.Forms.ToolStripMenuItem compileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downloadMenuItem;
        private System.Windows.Forms.ToolStripMenuItem debugMenu;
        private System.Windows.Forms.ToolStripMenuItem runMenuItem;
        private System.Windows.Forms.ToolStripMenuItem breakMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stepMenuItem;
        private System.Windows.Forms.ToolStripMenuItem autoStepMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resetMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stopMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem toggleBreakPointMenuItem;
        private System.Windows.Forms.ToolStripMenuItem breakPointsEnabledMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpMenu;
        private System.Windows.Forms.ToolStripMenuItem aboutMenuItem;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton undoButton;
        private System.Windows.Forms.ToolStripButton redoButton;
        private System.Windows.Forms.ToolStripButton cutButton;
        private System.Windows.Forms.ToolStripButton copyButton;
        private System.Windows.Forms.ToolStripButton pasteButton;
        private System.Windows.Forms.ToolStripButton commentButton;
        private System.Windows.Forms.ToolStripButton uncommentButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton compileButton;
        private System.Windows.Forms.ToolStripButton downloadButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripButton runButton;
        private System.Windows.Forms.ToolStripButton breakButton;
        private System.Windows.Forms.ToolStripButton stepButton;
        private System.Windows.Forms.ToolStripButton autoStepButton;
        private System.Windows.Forms.ToolStripButton resetButton;
        private System.Windows.Forms.ToolStripButton stopButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripComboBox deviceComboBox;
        private System.Windows.Forms.ToolStripProgressBar downloadProgressBar;
        private System.Windows.Forms.Panel peripheralsPanel;
        private System.Windows.Forms.TabControl peripheralTabs;
        private System.Windows.Forms.TabPage gpioPage;
        private System.Windows.Forms.TabPage memoryPage;
        private BrameTra.RamTextBox memoryTextBox;
        private System.Windows.Forms.TabPage displayPage;
        private System.Windows.Forms.TabPage usrtPage;
        private System.Windows.Forms.TextBox usrtTextBox;
        private System.Windows.Forms.SplitContainer editorSplit;
        private System.Windows.Forms.RichTextBox editor;
        private System.Windows.Forms.TextBox outputBox;
        private System.Windows.Forms.Timer autoStepTimer;
    }
}
