using System;
using MiniRisc_IDE.Peripherals.Controlling;

namespace MiniRisc_IDE.LogsysPanel.Serial
{
    /// <summary>
    /// Komunikator je odgovoran za slanje i primanje podataka serijskom vezom.
    /// </summary>
    interface UsrtCommunicator
    {
        #region Methods

        /// <summary>
        /// Stvara vezu između USRT portova. 
        /// </summary>
        void Open();

        /// <summary>
        /// Slanje niza znakova serijskom vezom. 
        /// </summary>
        void Send(Byte[] bytes);

        /// <summary>
        /// Prekida serijsku vezu.  
        /// </summary>
        void Close();

        /// <summary>
        /// Dodaje delegat za upis primljene poruke na odredište s kojega se šalje. 
        /// </summary>
        void AddUpdateDelegate(Usrt.UpdateDelegate d);

        /// <summary>
        /// Dodaje delegat za omogučavanje periferalnog prikaza - komunicator prikaza. 
        /// </summary>
        void AddViewEnableDelegate(Usrt.ViewEnableDelegate d);
        #endregion
    }
}
