/*
 * Runs the assembler library for the IDE's compile step. Compile assembles one source file into an
 * "Assembler" folder next to the executable. On success it records the listing and SVF paths and
 * loads debug data from the matching .dbgdat file. Progress and summary text goes to the
 * CompilerMessageEventDelegate handlers. Each message the assembler raises is passed unchanged to
 * the CompilitionErrorOccuredDelegate handlers. Both kinds should be registered through
 * AddMessageEventHandler before Compile, because Assemble invokes them directly.
 */
using System;
using System.IO;
using MiniRISCv2Assembler.Assembler;
using System.Windows.Forms;

namespace MiniRisc_IDE.Compilation
{
    class MiniRiscAsm : Compiler
    {
        /// <summary>
        /// Set on each successful Compile and reset to an empty string when it fails; SVFFilePath
        /// follows the same rule.
        /// </summary>
        private string LSTFilePath;
        private string SVFFilePath;
        /// <summary>
        /// Output folder for the assembler and the folder both cleanup methods delete from; paths
        /// under it are joined with a backslash.
        /// </summary>
        private string workingDirectory;
        private string templateDirectory;
        private CompilerMessageEventDelegate eventMessageDelegate;
        private Assembler assembler;
        private string output = "";
        private DebugInfo debugInfo;
        private CompilitionErrorOccuredDelegate compilerErrorMessageDelegate;

        public MiniRiscAsm()
        {
            workingDirectory = Path.GetDirectoryName(Application.ExecutablePath) + "\\Assembler";
            templateDirectory = Path.GetDirectoryName(Application.ExecutablePath) + "\\Templates";
        }

        /// <summary>
        /// Deletes the .hex, .lst, .s and .svf files that carry the given base name. Absent files
        /// are skipped, so repeated calls do no harm.
        /// </summary>
        private void Cleanup(string fileName)
        {
            FileInfo fi;
            string[] todelete = { ".hex", ".lst", ".s", ".svf" };

            foreach (string ext in todelete)
            {
                fi = new FileInfo(workingDirectory + "\\" + fileName + ext);
                if (fi.Exists)
                {
                    fi.Delete();
                }
            }
        }

        /// <summary>
        /// A file that cannot be deleted is skipped so the rest are still removed;
        /// Directory.GetFiles itself throws if the folder is missing.
        /// </summary>
        public void CleanWorkingDirectory()
        {
            string[] files = Directory.GetFiles(workingDirectory);
            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }

        public bool Compile(string path)
        {
            // For "C:\src\blink.asm" this gives "blink", so the results are looked up as
            // blink.lst, blink.svf and blink.dbgdat in the working directory.
            string fileName = Path.GetFileNameWithoutExtension(path);

            if (Assemble(path))
            {
                LSTFilePath = workingDirectory + "\\" + fileName + ".lst";
                SVFFilePath = workingDirectory + "\\" + fileName + ".svf";

                // Only reached on success, so a failed build keeps the DebugInfo of the last
                // successful one.
                ReadDebugInfo(workingDirectory + "\\" + fileName + ".dbgdat");

                return true;
            }

            LSTFilePath = "";
            SVFFilePath = "";
            return false;
        }

        private void ReadDebugInfo(string p)
        {
            debugInfo = new DebugInfo(p);
        }

        private bool Assemble(string path)
        {
            // A new Assembler on each call, so no error count or handler subscription carries over
            // from the previous build.
            assembler = new Assembler();
            eventMessageDelegate(assembler.Title + "\r\n");
            eventMessageDelegate(assembler.Copyright + "\r\n\r\n");

            try
            {
                // Subscribed before Open so that messages raised while opening also reach the
                // handlers.
                assembler.Message += new Assembler.AssemblerMsgEventHandler(MessageEventHandler);
                assembler.SvfReleaseFromBreak = false;
                assembler.Open(path);
                assembler.OutputFilesDir = workingDirectory;
                assembler.Assemble();
                eventMessageDelegate("\r\nLOGSYS MiniRISC assembler completed with " + assembler.NumOfErrors + " error(s).\n");
                // Success means zero errors; the summary line above is sent in both cases.
                return assembler.NumOfErrors == 0;
            }
            catch (Exception e)
            {
                eventMessageDelegate("Error: " + e.Message + "\n");
                return false;
            }
            finally
            {
                // Runs after success, after a nonzero error count and after an exception alike.
                assembler.Close();
            }
        }

        public string GetMessages()
        {
            return output;
        }

        public string GetSVFFilePath()
        {
            return SVFFilePath;
        }

        public string GetLSTFilePath()
        {
            return LSTFilePath;
        }

        public void AddMessageEventHandler(CompilerMessageEventDelegate eventMessageDelegate)
        {
            this.eventMessageDelegate += eventMessageDelegate;
        }

        public void AddMessageEventHandler(CompilitionErrorOccuredDelegate eventMessageDelegate)
        {
            compilerErrorMessageDelegate += eventMessageDelegate;
        }

        /// <summary>
        /// Relays each assembler message, unchanged, to every registered error handler.
        /// </summary>
        private void MessageEventHandler(Object sender, AssemblerMessage msg)
        {
            compilerErrorMessageDelegate(msg);
        }

        public DebugInfo GetDebugInfo()
        {
            return debugInfo;
        }
    }
}
