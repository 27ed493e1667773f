/*
 * Exercises the IDE window through Ide: its initial panels and targets, commenting, clipboard and
 * undo editing, opening, creating and saving files, inserting peripheral register definitions, the
 * about box and the unsaved-changes prompt. A dialog opened by a click is modal, so the test first
 * calls Answer, which starts a WinForms timer that finds the dialog once it is shown and acts on
 * it while the click is still waiting. ChooseFile builds on Answer to type a path into a file
 * dialog and press its button.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MiniRisc_IDE;
using MiniRisc_IDE.Peripherals.Mapping;
using Xunit;

namespace MiniRiscIDE.Tests
{
    public class IdeTests
    {
        [Fact]
        public void OpensWithItsPanelsAndTargets()
        {
            using (Ide ide = new Ide())
            {
                ToolStripComboBox devices = (ToolStripComboBox)ide.Item("deviceComboBox");
                Assert.Equal(new object[] { "Simulator", "LOGSYS Development Cable (stand-in)" }, devices.Items.Cast<object>());
                Assert.Equal(0, devices.SelectedIndex);
                Assert.Equal(4, ide.Form.PeripheralsContainer.Controls.Count);
                Assert.Equal(4, ide.Form.GpioPage.Controls.Count);
                Assert.Equal(3, ide.Form.MemoryPage.Controls.Count);
                Assert.NotEmpty(ide.Form.DisplayPage.Controls);
                Assert.True(ide.Form.UsrtPage.Controls.Count > 5);
                // Download and run stay disabled until a compile succeeds.
                Assert.False(ide.Item("downloadMenuItem").Enabled);
                Assert.False(ide.Item("runMenuItem").Enabled);
            }
        }

        [Fact]
        public void CommentsAndUncommentsTheSelectedLines()
        {
            using (Ide ide = new Ide())
            {
                ide.Editor.Text = "a\nb\nc\nd";
                // In "a\nb\nc\nd" this selects indices 3 to 5, from the line break after b to the
                // one after c, so lines b and c are commented and d is not.
                ide.Editor.Select(3, 3);
                ide.Click("commentMenuItem");
                Assert.Equal("a\n;b\n;c\nd", ide.Editor.Text);

                // Indices 0 to 5 reach into the ;c line, so b and c lose their semicolons while a,
                // which has none, stays as it is.
                ide.Editor.Select(0, 6);
                ide.Click("uncommentButton");
                Assert.Equal("a\nb\nc\nd", ide.Editor.Text);
            }
        }

        [Fact]
        public void EditsWithUndoRedoAndTheClipboard()
        {
            using (Ide ide = new Ide())
            {
                ide.Editor.Text = "MOV r0, #1";
                // Characters 4 and 5 are "r0", which the cut removes and the paste at the end puts
                // back.
                ide.Editor.Select(4, 2);
                ide.Click("cutMenuItem");
                Assert.Equal("MOV , #1", ide.Editor.Text);
                ide.Editor.Select(ide.Editor.TextLength, 0);
                ide.Click("pasteButton");
                Assert.Equal("MOV , #1r0", ide.Editor.Text);
                ide.Click("undoMenuItem");
                Assert.Equal("MOV , #1", ide.Editor.Text);
                ide.Click("redoMenuItem");
                Assert.Equal("MOV , #1r0", ide.Editor.Text);
                ide.Editor.Select(0, 3);
                ide.Click("copyButton");
                ide.Editor.Select(0, 0);
                ide.Click("pasteMenuItem");
                // "MOV" copied from the start is pasted at the start, giving it twice.
                Assert.Equal("MOVMOV , #1r0", ide.Editor.Text);
            }
        }

        /// <summary>
        /// Answers the next file dialog with the path and its OK button ("Open" or "Save").
        /// </summary>
        internal static void ChooseFile(string path, string button)
        {
            Answer<Form>(dialog =>
            {
                // The path box is taken as the first plain ComboBox with empty text, and the
                // button is found by its English caption.
                dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = path;
                dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
            });
        }

        [Fact]
        public void UndoKeepsToTheOpenedOrNewFile()
        {
            using (Ide ide = new Ide())
            {
                string other = Path.Combine(AssemblerTests.NewDirectory(), "other.s");
                File.WriteAllText(other, "    CODE\n    NOP\n");
                // Text typed and saved in the first file must not be restored by undo after
                // another file is opened.
                ide.UseFile("    CODE\n");
                ide.Editor.Select(ide.Editor.TextLength, 0);
                ide.Editor.SelectedText = "typed in A";
                ide.Click("saveMenuItem");

                ChooseFile(other, "Open");
                ide.Click("openMenuItem");
                ide.Click("undoMenuItem");
                ide.Click("redoMenuItem");
                // Undo and redo after opening leave exactly the opened file's text.
                Assert.Equal("    CODE\n    NOP\n", ide.Editor.Text);

                // New asks for a path through a save dialog, and undo afterwards leaves the new
                // file empty.
                ChooseFile(Path.Combine(AssemblerTests.NewDirectory(), "new.s"), "Save");
                ide.Click("newMenuItem");
                ide.Click("undoMenuItem");
                Assert.Equal("", ide.Editor.Text);
            }
        }

        [Fact]
        public void SavesTheSourceAndShowsItsPath()
        {
            using (Ide ide = new Ide())
            {
                string path = ide.UseFile("    CODE\n    NOP\n");
                Assert.True(ide.Controller.SourceChanged);
                // Giving the source a path with new text marks it changed, shown by " *" after the
                // path in the title.
                Assert.EndsWith("prog.s *", ide.Form.Text);

                ide.Click("saveMenuItem");
                Assert.Equal("    CODE\n    NOP\n", File.ReadAllText(path));
                Assert.False(ide.Controller.SourceChanged);
                Assert.Equal("MiniRISC IDE - " + path, ide.Form.Text);
            }
        }

        [Fact]
        public void InsertsTheChosenPeripheralsRegisterDefinitions()
        {
            using (Ide ide = new Ide())
            {
                // Register definitions come from the shared mapping serializer, so the test waits
                // up to 5 seconds for it to be loaded.
                Ide.Pump(() => PeripheralMappingSerializer.Instance.IsInitialized);
                ide.Editor.Text = "start\nend";
                ide.Editor.Select(6, 0);
                bool laidOut = false;
                Answer<RegisterAddressForm>(dialog =>
                {
                    Control list = dialog.Controls.Find("registersPanel", true)[0];
                    int buttonsTop = dialog.Controls.Find("buttonsPanel", true)[0].Top;
                    // Each checkbox's position is moved into dialog coordinates by adding the
                    // list's offset, and must lie above the buttons panel and inside the client
                    // area.
                    laidOut = list.Controls.OfType<CheckBox>().All(c => list.Top + c.Bottom <= buttonsTop
                        && dialog.ClientRectangle.Contains(new System.Drawing.Rectangle(list.Left + c.Left, list.Top + c.Top, c.Width, c.Height)));
                    list.Controls.OfType<CheckBox>().First().Checked = true;
                    ((Button)dialog.Controls.Find("btnOk", true)[0]).PerformClick();
                });
                ide.Click("insertRegistersMenuItem");

                Assert.True(laidOut);

                // The caret at index 6 is the start of the "end" line, so the definitions go
                // between the two lines.
                Assert.StartsWith("start\nDEF LD  0x80", ide.Editor.Text);
                Assert.EndsWith("(írható/olvasható)\nend", ide.Editor.Text);
            }
        }

        [Fact]
        public void EveryShippedRegisterDefinitionAssembles()
        {
            using (Ide ide = new Ide())
            {
                Ide.Pump(() => PeripheralMappingSerializer.Instance.IsInitialized);
                PeripheralMapping mapping = PeripheralMappingSerializer.Instance.Mapping;
                // The shipped mapping holds 32 registers in all, and its text must assemble
                // together with code that uses two of its names.
                Assert.Equal(32, mapping.Peripherals.Sum(p => p.Registers.Count));
                ide.UseFile(mapping.ToString() + "    CODE\n    MOV r0, GPIOD_DIR\n    MOV UD, r0\n");

                ide.Click("compileMenuItem");

                Assert.Contains("completed with 0 error(s)", ide.Find<TextBox>("outputBox").Text);
            }
        }

        /// <summary>
        /// Runs answer on the first open form of type T once it is shown, while the main window
        /// waits in a dialog.
        /// </summary>
        static void Answer<T>(Action<Form> answer) where T : Form
        {
            // A WinForms timer ticks on the UI thread, including inside the modal loop of a dialog
            // opened by Click.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // MainForm is excluded because Answer<Form> would otherwise match the main window,
                // and the dialog must already be visible.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is T && !(f is MainForm) && f.Visible);
                if (dialog == null)
                    return;
                // The timer stops before the answer runs, so each Answer acts on one dialog only.
                timer.Stop();
                answer(dialog);
            };
            timer.Start();
        }

        [Fact]
        public void AboutBoxOpensAndCloses()
        {
            using (Ide ide = new Ide())
            {
                string text = null;
                Answer<AboutForm>(about =>
                {
                    // The about box must have exactly one label and one button.
                    text = about.Controls.OfType<Label>().Single().Text;
                    about.Controls.OfType<Button>().Single().PerformClick();
                });
                ide.Click("aboutMenuItem");
                Assert.StartsWith("MiniRISC IDE", text);
            }
        }

        [Fact]
        public void UnsavedChangesAreOfferedForSavingAndCancelKeepsThem()
        {
            using (Ide ide = new Ide())
            {
                string path = ide.UseFile("    CODE\n");
                Answer<Form>(prompt =>
                {
                    Assert.Contains(prompt.Controls.OfType<Control>(), c => c.Text == "Cancel");
                    // Cancel on the prompt aborts the open: the source stays changed and nothing
                    // is written to its path.
                    prompt.Controls.OfType<Button>().First(b => b.Text == "Cancel").PerformClick();
                });
                ide.Click("openMenuItem");
                Assert.True(ide.Controller.SourceChanged);
                Assert.False(File.Exists(path));

                // Answering Yes on close saves the source to the path that UseFile gave it.
                Answer<Form>(prompt => prompt.Controls.OfType<Button>().First(b => b.Text == "Yes").PerformClick());
                ide.Form.Close();
                Assert.Equal("    CODE\n", File.ReadAllText(path));
            }
        }
    }
}
