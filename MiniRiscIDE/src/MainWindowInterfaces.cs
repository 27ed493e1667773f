using System;
using MiniRISCv2Assembler.Assembler;
using JTAG.SVF;
using MiniRisc_IDE.LogsysPanel.Serial;
using MiniRisc_IDE.Peripherals.Controlling;
using MiniRisc_IDE;

namespace MiniRisc_IDE
{
    /// <summary>
    /// Receives plain text messages from the assembler.
    /// </summary>
    public delegate void CompilerMessageEventDelegate(String message);
    /// <summary>
    /// Receives structured assembler messages, as opposed to the plain strings above.
    /// </summary>
    public delegate void CompilitionErrorOccuredDelegate(AssemblerMessage message);

    /// <summary>
    /// Definira metode jednog prevoditelja. 
    /// </summary>
    interface Compiler
    {
        #region Methods
        /// <summary>
        /// Vrsi prevodenje asemblerske datoteke i njezino smjestanje u svoj 
        /// interni bufer. 
        /// </summary>
        Boolean Compile(String path);

        /// <summary>
        /// Dohvaca tekstualni prikaz poruke o prevodenju. 
        /// </summary>
        String GetMessages();

        /// <summary>
        /// Vraca putanju do SVF datoteke. 
        /// </summary>
        String GetSVFFilePath();

        /// <summary>
        /// Vraca putanju do .lst datoteke.
        /// </summary>
        String GetLSTFilePath();

        /// <summary>
        /// Dodaj delegat za primanje obavijest o dogadaju paljenja poruke. 
        /// </summary>
        void AddMessageEventHandler(CompilerMessageEventDelegate eventMessageDelegate);

        /// <summary>
        /// Dodaje delegat za primanje obavijesti o dogadaju paljenja poruke o 
        /// prevodenju. 
        /// </summary>
        void AddMessageEventHandler(CompilitionErrorOccuredDelegate eventMessageDelegate);

        /// <summary>
        /// Cisti privremene datoteke vezane uz prevodenje. 
        /// </summary>
        void CleanWorkingDirectory();

        /// <summary>
        /// Gives the debug information produced by the last compilation.
        /// </summary>
        Compilation.DebugInfo GetDebugInfo();

        #endregion
    }

    /// <summary>
    /// Definira metode za upravljanje programskim sklopljem. 
    /// </summary>
    interface Programmer
    {
        #region Methods
        /// <summary>
        /// Upit o povezanosti s razvojnom plocom. 
        /// </summary>
        /// <returns>Vraca true ako ima aktivne veze s razvojnom plocom. </returns>
        Boolean IsConnected();

        /// <summary>
        /// Postavlja odredeni reset.
        /// </summary>
        Boolean Reset(Boolean state);

        /// <summary>
        /// Postavlja na vrijednost 1 pa opet na 0. 
        /// </summary>
        Boolean Reset();

        /// <summary>
        /// Programira FPGA matricu SVF datotekom. 
        /// </summary>
        void ProgramDevice(SVFProgressEventDelegate d,Controller c);

        /// <summary>
        /// Postavlja upravljac, preko kojeg onda upravljac moze upravljati 
        /// stanjima i reakcijama razvojne ploce. 
        /// </summary>
        void SetController(Controller c);

        /// <summary>
        /// Omogucava dodavanje metode za primanje obavijesti o dogadaju paljenja poruke. 
        /// </summary>
        void AddMessageEventHandler(CompilerMessageEventDelegate eventMessageDelegate);
        #endregion
    }
}
