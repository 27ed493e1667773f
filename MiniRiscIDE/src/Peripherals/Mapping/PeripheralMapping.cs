/*
 * XML-serializable register map grouped by peripheral, which ToString renders as one DEF line per
 * register. It makes two passes over the registers. The first finds the longest constant name, at
 * least 3, and the longest comment. The second hands those widths and a fixed address width of 17
 * to each register's BuildString so that the columns line up.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace MiniRisc_IDE.Peripherals.Mapping
{
    [XmlRoot("PeripheralMappings")]
    public class PeripheralMapping
    {
        private List<PeripheralRegisterMapping> peripherals;

        [XmlArray("Peripherals")]
        [XmlArrayItem("Peripheral")]
        public List<PeripheralRegisterMapping> Peripherals
        {
            get { return peripherals; }
            set { peripherals = value; }
        }

        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            int constNameLength = 3;
            int addressLength = 17;
            // Starts at zero; a null Comment is skipped rather than measured.
            int commentLength = "".Length;
            foreach(PeripheralRegisterMapping peripheral in peripherals)
            {
                foreach(PeripheralRegister reg in peripheral.Registers)
                {
                    if (constNameLength < reg.ConstantName.Length)
                        constNameLength = reg.ConstantName.Length;
                    if (reg.Comment != null && commentLength < reg.Comment.Length)
                        commentLength = reg.Comment.Length;
                }
            }
            foreach (PeripheralRegisterMapping peripheral in peripherals)
            {
                foreach (PeripheralRegister reg in peripheral.Registers)
                {
                    reg.BuildString(strBuilder, constNameLength, addressLength, commentLength);
                    strBuilder.Append("\n");
                }
            }

            return strBuilder.ToString();
        }
    }

    [XmlRoot("Peripheral")]
    public class PeripheralRegisterMapping
    {
        private string peripheralName;
        private List<PeripheralRegister> registers;

        /// <summary>
        /// Carries no XML attribute, so it serializes under the element name PeripheralName.
        /// </summary>
        public string PeripheralName
        {
            get { return peripheralName; }
            set { peripheralName = value; }
        }

        [XmlArray("Registers")]
        [XmlArrayItem("Register")]
        public List<PeripheralRegister> Registers
        {
            get { return registers; }
            set { registers = value; }
        }
    }
}
