/*
 * Holds three delay-effect settings (period, dry/wet mix and feedback) as 16-bit values and moves
 * them between an XML preset, default constants and a series of Midi.SendMessage calls. SaveXml
 * and LoadXml use the same element names, Period, DryWet and Feedback, and Reset and Set use the
 * same defaults.
 */
using System;
using System.Xml;

namespace Bleep_o_tron
{
    public class Delay
    {
        /// <summary>
        /// Bounds of Period; neither LoadXml nor Set clamps to them, so a loaded 200 is kept as is.
        /// </summary>
        public const ushort MIN_PERIOD = 0;
        public const ushort MAX_PERIOD = 150;
        /// <summary>
        /// Ends of the DryWet scale; the default 16384 is half of WET, midway between the two.
        /// </summary>
        public const ushort DRY = 0;
        public const ushort WET = 32768;

        private const ushort DEF_PERIOD = 0;
        private const ushort DEF_DRYWET = 16384;
        private const ushort DEF_FEEDBACK = 0;

        public ushort Period;
        public ushort DryWet;
        public ushort Feedback;

        /// <summary>
        /// Writes a Delay element under root and indents it by hand with spaces: at indent 1 the
        /// element starts after 4 spaces, each child after 8 with a newline following it, and the
        /// closing tag returns to 4. The whitespace goes in through InnerXml around each
        /// AppendChild so that it lands in order.
        /// </summary>
        public void SaveXml(int indent, XmlDocument document, XmlElement root)
        {
            string tabs = new String(' ', indent * 4);
            string tabs1 = new String(' ', (indent + 1) * 4);

            root.InnerXml += tabs;

            XmlElement delayElem = document.CreateElement("Delay");
            delayElem.InnerXml += "\n";
            delayElem.InnerXml += tabs1;

            XmlElement valueElem = document.CreateElement("Period");
            valueElem.InnerText = Period.ToString();
            delayElem.AppendChild(valueElem);
            delayElem.InnerXml += "\n";

            delayElem.InnerXml += tabs1;
            valueElem = document.CreateElement("DryWet");
            valueElem.InnerText = DryWet.ToString();
            delayElem.AppendChild(valueElem);
            delayElem.InnerXml += "\n";

            delayElem.InnerXml += tabs1;
            valueElem = document.CreateElement("Feedback");
            valueElem.InnerText = Feedback.ToString();
            delayElem.AppendChild(valueElem);
            delayElem.InnerXml += "\n";

            delayElem.InnerXml += tabs;
            root.AppendChild(delayElem);
            root.InnerXml += "\n";
        }

        /// <summary>
        /// Unknown element names are skipped, and a field with no element keeps its current value,
        /// so calling Reset beforehand gives defaults for absent fields.
        /// </summary>
        public void LoadXml(XmlNodeList nodes)
        {
            // Empty text, text that is not a number and values outside 0..65535 all yield 0
            // instead of throwing.
            ushort get_UInt16(string value)
            {
                try
                {
                    return UInt16.Parse(value);
                }
                catch (Exception)
                {
                }
                return 0;
            }

            foreach (XmlNode valueElem in nodes)
            {
                switch (valueElem.Name)
                {
                    case "Period":
                        Period = get_UInt16(valueElem.InnerText);
                        break;

                    case "DryWet":
                        DryWet = get_UInt16(valueElem.InnerText);
                        break;

                    case "Feedback":
                        Feedback = get_UInt16(valueElem.InnerText);
                        break;
                }
            }
        }

        public void Reset()
        {
            Period = DEF_PERIOD;
            DryWet = DEF_DRYWET;
            Feedback = DEF_FEEDBACK;
        }

        public void Set(
            ushort Period = DEF_PERIOD,
            ushort DryWet = DEF_DRYWET,
            ushort Feedback = DEF_FEEDBACK
            )
        {
            this.Period = Period;
            this.DryWet = DryWet;
            this.Feedback = Feedback;
        }

        /// <summary>
        /// Passes -1 where Voice.Send passes its voice index; -1 is also the value of Voice.ALL.
        /// </summary>
        public void Send()
        {
            Midi.SendMessage(Midi.MESSAGE.SET_DELAY_PERIOD, -1, 0, 0, Period, 0);
            Midi.SendMessage(Midi.MESSAGE.SET_DELAY_DRYWET, -1, 0, 0, DryWet, 0);
            Midi.SendMessage(Midi.MESSAGE.SET_DELAY_FEEDBACK, -1, 0, 0, Feedback, 0);
        }
    }
}
