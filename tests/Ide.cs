/*
 * Opens MainForm as the program does and gives tests access to its parts: its private controller,
 * controls and menu or toolbar items found by name, a Click that fails on a disabled item and then
 * pumps messages, and Pump, which runs the message loop until a condition holds or a timeout
 * passes. UseFile and Dispose reach into the controller's private project by reflection, one to
 * give the editor's source a file path, the other to clear its changed flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MiniRisc_IDE;

namespace MiniRiscIDE.Tests
{
    /// <summary>
    /// Opens the main window as the program does and reaches its parts by name.
    /// </summary>
    sealed class Ide : IDisposable
    {
        public MainForm Form;
        public Controller Controller;

        public Ide()
        {
            // The program runs from its output folder, with the Assembler and templates folders
            // beside the executable, which under the test host is the host's own.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Application.ExecutablePath is the test host's executable, so the folders are created
            // there and the SVF template is copied over any copy from an earlier run.
            string exeDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            Directory.CreateDirectory(Path.Combine(exeDirectory, "Assembler"));
            Directory.CreateDirectory(Path.Combine(exeDirectory, "templates"));
            File.Copy(Path.Combine("templates", "minirisc_system.svf"), Path.Combine(exeDirectory, "templates", "minirisc_system.svf"), true);
            Form = new MainForm();
            Form.Show();
            Controller = (Controller)Field(Form, "controller");
            // A short pump lets the shown form handle its pending messages before the test starts.
            Pump(() => false, 100);
        }

        public static object Field(object target, string name)
        {
            // Only private instance fields declared on the object's own type are found; an unknown
            // name makes GetField return null and the call throw.
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public T Find<T>(string name) where T : Control
        {
            // The search covers nested controls; indexing [0] throws if no control has the name.
            return (T)Form.Controls.Find(name, true)[0];
        }

        public RichTextBox Editor { get { return Find<RichTextBox>("editor"); } }

        public ToolStripItem Item(string name)
        {
            // Menu items are searched before toolbar items, so a name found in both returns the
            // menu item; no match makes First throw.
            return All(Form.MainMenuStrip.Items).Concat(All(Find<ToolStrip>("toolStrip").Items)).First(i => i.Name == name);
        }

        static System.Collections.Generic.IEnumerable<ToolStripItem> All(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                yield return item;
                // Only menu items are searched for drop-down children, to any depth.
                if (item is ToolStripMenuItem)
                    foreach (ToolStripItem child in All(((ToolStripMenuItem)item).DropDownItems))
                        yield return child;
            }
        }

        public void Click(string name)
        {
            ToolStripItem item = Item(name);
            // A disabled item fails the test with its name instead of being clicked.
            Xunit.Assert.True(item.Enabled, name + " is disabled");
            item.PerformClick();
            // A modal dialog opened by the click runs its own loop inside PerformClick, so this
            // pump only runs after it closes; tests answer such dialogs with a timer set up
            // beforehand.
            Pump(() => false, 50);
        }

        /// <summary>
        /// Gives the source a path, as Save As does, with the given text in the editor.
        /// </summary>
        public string UseFile(string source)
        {
            string path = Path.Combine(AssemblerTests.NewDirectory(), "prog.s");
            object project = Field(Controller, "project");
            // Setting the project's private filePath stands in for Save As, so a later save writes
            // to path without a dialog.
            project.GetType().GetField("filePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(project, path);
            Editor.Text = source;
            return path;
        }

        public static void Pump(Func<bool> until, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // The condition is checked before every wait; on timeout the loop just ends, so
            // callers assert the state themselves.
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            // One more pass handles messages posted even when the condition already held.
            Application.DoEvents();
        }

        public void Dispose()
        {
            // Clearing the changed flag before Close keeps an unsaved-changes prompt from opening
            // on close.
            Field(Controller, "project").GetType().GetProperty("Changed").SetValue(Field(Controller, "project"), false);
            Form.Close();
            Form.Dispose();
        }
    }
}
