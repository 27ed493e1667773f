/*
 * Loads the register map once in the background. Init creates the single instance and starts a
 * thread that deserializes templates\register-mapping.xml, relative to the working directory.
 */
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace MiniRisc_IDE.Peripherals.Mapping
{
    class PeripheralMappingSerializer
    {
        private static PeripheralMappingSerializer instance;

        private PeripheralMapping mapping;
        private bool initialized;

        public PeripheralMapping Mapping { get { return mapping; } }
        public bool IsInitialized { get { return initialized; } }

        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public static PeripheralMappingSerializer Instance { get { return instance; } }

        private void Run()
        {
            try
            {
                using (StreamReader reader = new StreamReader("templates\\register-mapping.xml"))
                {
                    XmlSerializer parser = new XmlSerializer(typeof(PeripheralMapping));
                    mapping = parser.Deserialize(reader) as PeripheralMapping;
                    // Set only after a successful parse. Any failure is swallowed, which leaves
                    // Mapping null and IsInitialized false.
                    initialized = true;
                }
            }
            catch { }
        }

        public static void Init()
        {
            instance = new PeripheralMappingSerializer();
            new Thread(instance.Run).Start();
        }
    }
}
