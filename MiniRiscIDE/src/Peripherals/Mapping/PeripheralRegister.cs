/*
 * One register entry in the map, serialized as hex address, constant name, comment and direction.
 * BuildString renders it as a padded assembler DEF line that ends in a direction label.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace MiniRisc_IDE.Peripherals.Mapping
{
    [XmlRoot("Register")]
    public class PeripheralRegister
    {
        public enum RegisterDirection
        {
            R,
            W,
            RW,
            RW1C
        };

        private byte address;
        private string constantName;
        private string comment;
        private RegisterDirection direction;

        [XmlIgnore()]
        public byte Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// Serialized form of Address as two uppercase hex digits; for example, 138 becomes "8A".
        /// The setter parses base 16 back to a byte, so values above FF fail.
        /// </summary>
        [XmlElement("Address")]
        public string HexAddress
        {
            get { return address.ToString("X2"); }
            set { address = Convert.ToByte(value, 16); }
        }

        [XmlElement("ConstantName")]
        public string ConstantName
        {
            get { return constantName; }
            set { constantName = value; }
        }

        [XmlElement("Comment")]
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        [XmlElement("Direction")]
        public RegisterDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        /// <summary>
        /// Each column is padded with one more space than the gap to its width. A name of length 2
        /// with nameLength 5 gets 4 spaces, and longer names get none. After the two hex digits,
        /// addressLength 17 yields 16 spaces. The comment column gets commentLength minus the
        /// comment's length, plus one, counting only the comment and not its "; " prefix.
        /// </summary>
        public void BuildString(StringBuilder builder, int nameLength, int addressLength, int commentLength)
        {
            builder.Append("DEF ");
            builder.Append(constantName);
            for (int i = constantName.Length; i <= nameLength; i++)
            {
                builder.Append(" ");
            }
            builder.Append("0x");
            builder.Append(address.ToString("X2"));
            for (int i = 2; i <= addressLength; i++)
            {
                builder.Append(" ");
            }
            int commentLen = 0;
            if (comment != null && comment != "")
            {
                builder.Append("; ");
                builder.Append(comment);
                commentLen = comment.Length;
            }
            for (int i = commentLen; i <= commentLength; i++)
            {
                builder.Append(" ");
            }
            builder.Append(GetDirectionString());
        }
        
        /// <summary>
        /// Maps the direction to a fixed label text; values outside the four members give an empty
        /// string.
        /// </summary>
        private string GetDirectionString()
        {
            switch (direction)
            {
                case RegisterDirection.R: return "(csak olvasható)";
                case RegisterDirection.W: return "(csak írható)";
                case RegisterDirection.RW: return "(írható/olvasható)";
                case RegisterDirection.RW1C: return "(olvasható és a bit 1 beírásával törölhető)";
                default: return "";
            }
        }
    }
}
