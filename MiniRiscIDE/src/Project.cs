using System;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace MiniRisc_IDE
{
    /// <summary>
    /// Holds the open source file's path and text, and whether the editor has changes that are not
    /// yet saved. An empty path means the project has never been saved.
    /// </summary>
    class Project
    {
        /*
         * changed: Indikacija aufgetratene promjene u aktivnom projektu
         * filePath: Putanja do aktivnog projekta na disku
         * source: Izvorni kod u cijelosti
         */
        private Boolean changed;
        private String filePath;
        private String source;

        public Boolean Changed
        {
            get { return changed; }
            set { changed = value; }
        }
        public String FilePath
        {
            get { return filePath; }
        }
        public String Source
        {
            get { return source; }
        }

        /*
         * Inicijalizaciju vrijednosti.
         */
        public Project()
        {
            changed = false;
            filePath = "";
            source = "";
        }

        /*
         * Upisivanje teksta u datoteku.
         * 
         * text: Tekst koji treba upisati.
         */
        private void SaveToFile(String text)
        {
            // The cached source is updated before the write, so it already holds the new text if
            // the write throws.
            source = text;

            // The file is overwritten, not appended, and uses the system's default ANSI code page.
            // Reading uses the same encoding, so non-ASCII text round-trips on the same machine.
            TextWriter tw = new StreamWriter(filePath, false, System.Text.Encoding.Default);
            try { tw.Write(source); }
            finally { tw.Close(); }
            // This is reached only after a successful write. If the write throws, the change flag
            // stays set.
            Changed = false;
        }

        /*
         * Citanje teksta iz datoteke.
         */
        private void ReadFromFile()
        {
            TextReader tr = new StreamReader(filePath, System.Text.Encoding.Default);
            source = tr.ReadToEnd();
            tr.Close();
            Changed = false;
        }

        /*
         * Spremanje datoteke na ucitanu lokaciju. Ukoliko nije nije definirana
         * putanja poziva se SaveAs funkcija.
         * 
         * text: Tekst koji treba spremiti
         */
        public Boolean Save(String text)
        {
            // When nothing has changed, no file is written and the call reports success.
            if (changed)
            {
                if (filePath == "")
                {
                    return SaveAs(text);
                }
                else
                {
                    SaveToFile(text);
                    return true;
                }
            }
            else return true;
        }

        /*
         * Spremanje na novu lokaciju.
         * 
         * text: Tekst koji treba spremiti
         */
        public Boolean SaveAs(String text)
        {
            SaveFileDialog savDial = new SaveFileDialog();
            savDial.Filter = "Assembly source|*.s";
            savDial.Title = "Save Project";            
            savDial.ShowDialog();
            // A cancelled dialog leaves FileName empty, so the path stays as it was and false is
            // returned.
            if (savDial.FileName != "")
            {
                filePath = savDial.FileName;
                SaveToFile(text);
                return true;
            }
            else return false;
        }

        /*
         * Stvaranje novog projekta. Program otvara okvir za spremanje datoteke.
         * Nema nikakvog efekta ukoliko okvir za spremanje nije bio potvrden.
         */
        public Boolean New()
        {
            // A new project is an empty file written right away. This gives the project a path
            // before any editing happens.
            return SaveAs("");
        }

        /*
         * Otvaranje projekta s diska. Nema nikakvog efekta ukoliko okvir za
         * otvaranje datoteke nije bio potvrden.
         */
        public Boolean Open()
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = "Assembly source (*.s)|*.s";
            openDialog.Title = "Open Project";
            openDialog.ShowDialog();
            // On cancel, the current path and source stay as they were.
            if (openDialog.FileName != "")
            {
                filePath = openDialog.FileName;
                ReadFromFile();
                return true;
            }
            else return false;
        }
    }
}
