/*
 * Describes one synthesizer voice: byte-sized performance settings, a Flags byte whose bits mark
 * enabled, monophonic and polyphonic, two Timbre objects and one Flanger, all created in the
 * constructor. SaveXml, LoadXml, Reset and Send each handle the voice's own fields first and then
 * delegate to every Timbre and to the Flanger, so one call writes, reads, clears or transmits the
 * whole voice. LoadXml reads the element names that SaveXml writes and finds each timbre by its
 * Index attribute.
 */
using System;
using System.Linq;
using System.Xml;

namespace Bleep_o_tron
{
    public class Voice
    {
        /// <summary>
        /// Value -1, the same index that Delay.Send passes to Midi.SendMessage.
        /// </summary>
        public const int ALL = -1;

        /// <summary>
        /// Bit positions within Flags, not masks: ENABLE gives 1&lt;&lt;0 = 1, MONOPHONIC
        /// 1&lt;&lt;1 = 2 and POLYPHONIC 1&lt;&lt;2 = 4.
        /// </summary>
        public const int ENABLE = 0;
        public const int MONOPHONIC = 1;
        public const int POLYPHONIC = 2;

        public byte Flags;
        public byte KeyboardVel;
        public byte KeyboardSplit;
        public sbyte Transpose;
        public byte Retrigger;
        public byte OscSynch;
        public byte RingMod;
        public byte Portamento;

        /// <summary>
        /// Has two entries after construction; LoadXml indexes it directly with the saved Index.
        /// </summary>
        public Timbre[] Timbres;

        public Flanger flanger;

        /// <summary>
        /// Writes a Voice element with voice as its Index attribute. The eight setting children
        /// come next, then each timbre with its array position, then the flanger, all one indent
        /// level deeper. The closing whitespace is appended last so that the end tag sits at the
        /// voice's own indent.
        /// </summary>
        public void SaveXml(int indent, XmlDocument document, XmlElement root, int voice)
        {
            string tabs = new String(' ', indent * 4);
            string tabs1 = new String(' ', (indent + 1) * 4);

            root.InnerXml += tabs;
            XmlElement voiceElem = document.CreateElement("Voice");
            voiceElem.InnerXml += "\n";

            XmlAttribute voiceAttr = document.CreateAttribute("Index");
            voiceAttr.Value = voice.ToString();
            voiceElem.Attributes.Append(voiceAttr);
            voiceElem.InnerXml += tabs1;

            XmlElement valueElem;

            valueElem = document.CreateElement("Flags");
            valueElem.InnerText = Flags.ToString();
            voiceElem.AppendChild(valueElem);
            voiceElem.InnerXml += "\n";

            voiceElem.InnerXml += tabs1;
            valueElem = document.CreateElement("KeyboardVel");
            valueElem.InnerText = KeyboardVel.ToString();
            voiceElem.AppendChild(valueElem);
            voiceElem.InnerXml += "\n";

            voiceElem.InnerXml += tabs1;
            valueElem = document.CreateElement("KeyboardSplit");
            valueElem.InnerText = KeyboardSplit.ToString();
            voiceElem.AppendChild(valueElem);
            voiceElem.InnerXml += "\n";

            voiceElem.InnerXml += tabs1;
            valueElem = document.CreateElement("Transpose");
            valueElem.InnerText = Transpose.ToString();
            voiceElem.AppendChild(valueElem);
            voiceElem.InnerXml += "\n";

            voiceElem.InnerXml += tabs1;
            valueElem = document.CreateElement("Retrigger");
            valueElem.InnerText = Retrigger.ToString();
            voiceElem.AppendChild(valueElem);
            voiceElem.InnerXml += "\n";

            voiceElem.InnerXml += tabs1;
            valueElem = document.CreateElement("OscSynch");
            valueElem.InnerText = OscSynch.ToString();
            voiceElem.AppendChild(valueElem);
            voiceElem.InnerXml += "\n";

            voiceElem.InnerXml += tabs1;
            valueElem = document.CreateElement("RingMod");
            valueElem.InnerText = RingMod.ToString();
            voiceElem.AppendChild(valueElem);
            voiceElem.InnerXml += "\n";

            voiceElem.InnerXml += tabs1;
            valueElem = document.CreateElement("Portamento");
            valueElem.InnerText = Portamento.ToString();
            voiceElem.AppendChild(valueElem);
            voiceElem.InnerXml += "\n";

            // The children write themselves into voiceElem, so they follow the settings and come
            // before the closing whitespace.
            for (int i = 0; i < Timbres.Length; ++i)
            {
                Timbres[i].SaveXml(indent + 1, document, voiceElem, i);
            }

            flanger.SaveXml(indent + 1, document, voiceElem);

            voiceElem.InnerXml += tabs;
            root.AppendChild(voiceElem);
            root.InnerXml += "\n";
        }

        /// <summary>
        /// Unrecognised element names are skipped and missing ones leave their fields unchanged.
        /// Timbre and Flanger elements go, through their child nodes, to those objects' own
        /// LoadXml.
        /// </summary>
        public void LoadXml(XmlNodeList nodes)
        {
            // Malformed or out-of-range text becomes 0, for example "300" for a byte, or "-129" in
            // the sbyte helper below.
            byte get_UInt8(string value)
            {
                try
                {
                    return Byte.Parse(value);
                }
                catch (Exception)
                {
                }
                return 0;
            }

            sbyte get_Int8(string value)
            {
                try
                {
                    return SByte.Parse(value);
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
                    case "Flags":
                        Flags = get_UInt8(valueElem.InnerText);
                        break;

                    case "KeyboardVel":
                        KeyboardVel = get_UInt8(valueElem.InnerText);
                        break;

                    case "KeyboardSplit":
                        KeyboardSplit = get_UInt8(valueElem.InnerText);
                        break;

                    case "Transpose":
                        Transpose = get_Int8(valueElem.InnerText);
                        break;

                    case "Retrigger":
                        Retrigger = get_UInt8(valueElem.InnerText);
                        break;

                    case "OscSynch":
                        OscSynch = get_UInt8(valueElem.InnerText);
                        break;

                    case "RingMod":
                        RingMod = get_UInt8(valueElem.InnerText);
                        break;

                    case "Portamento":
                        Portamento = get_UInt8(valueElem.InnerText);
                        break;

                    // A Timbre element without an Index attribute is skipped, while an Index that
                    // cannot be parsed falls back to timbre 0. A parsed index outside 0..1 throws
                    // IndexOutOfRangeException, because Timbres has two entries.
                    case "Timbre":
                        int? timbreIndex = null;
                        foreach (XmlAttribute attr in valueElem.Attributes)
                        {
                            if (attr.Name == "Index")
                            {
                                try
                                {
                                    timbreIndex = Int32.Parse(attr.InnerText);
                                }
                                catch (Exception)
                                {
                                    timbreIndex = 0;
                                }
                            }
                        }

                        if (timbreIndex == null)
                            break;

                        Timbres[(int)timbreIndex].LoadXml(valueElem.ChildNodes);
                        break;

                    case "Flanger":
                        flanger.LoadXml(valueElem.ChildNodes);
                        break;
                }
            }
        }

        /// <summary>
        /// Creates the child objects that SaveXml, LoadXml, Reset and Send reach into. The voice's
        /// own fields start at zero, not at the defaults of Set.
        /// </summary>
        public Voice()
        {
            Timbres = new Timbre[2];
            for (int i = 0; i < Timbres.Length; ++i)
            {
                Timbres[i] = new Timbre();
            }

            flanger = new Flanger();
        }

        /// <summary>
        /// Only bit 0 changes. The unchecked cast turns the inverted mask ~1, an int of -2, into
        /// byte 254, so every other bit survives the AND.
        /// </summary>
        public void SetEnable(bool enable)
        {
            if (enable)
                Flags |= (byte)(1 << ENABLE);
            else
                Flags &= unchecked((byte)~(1 << ENABLE));
        }

        public bool IsEnable()
        {
            return (Flags & (1 << ENABLE)) != 0;
        }

        /// <summary>
        /// Sets the monophonic bit and clears the polyphonic one, which keeps the two modes
        /// exclusive through these setters: Flags 5 (enabled, polyphonic) becomes 3 (enabled,
        /// monophonic).
        /// </summary>
        public void SetMonophonic()
        {
            Flags |= (byte)(1 << MONOPHONIC);
            Flags &= unchecked((byte)~(1 << POLYPHONIC));
        }

        public bool IsMonophonic()
        {
            return (Flags & (1 << MONOPHONIC)) != 0;
        }

        /// <summary>
        /// Mirror of SetMonophonic, so Flags 3 becomes 5. Set and LoadXml write Flags as a whole,
        /// so they can leave both mode bits set or both clear.
        /// </summary>
        public void SetPolyphonic()
        {
            Flags |= (byte)(1 << POLYPHONIC);
            Flags &= unchecked((byte)~(1 << MONOPHONIC));
        }

        public bool IsPolyphonic()
        {
            return (Flags & (1 << POLYPHONIC)) != 0;
        }

        /// <summary>
        /// Zeroes every setting, including Flags, which leaves the voice disabled with neither mode
        /// bit set; it then resets each timbre and the flanger.
        /// </summary>
        public void Reset()
        {
            Flags = 0;
            KeyboardVel = 0;
            KeyboardSplit = 0;
            Transpose = 0;
            Retrigger = 0;
            OscSynch = 0;
            RingMod = 0;
            Portamento = 0;

            for (int i = 0; i < Timbres.Length; ++i)
            {
                Timbres[i].Reset();
            }

            flanger.Reset();
        }

        /// <summary>
        /// Assigns only the voice's own fields and leaves Timbres and flanger as they are. Called
        /// with no arguments it differs from Reset in KeyboardVel, which becomes 1 instead of 0.
        /// </summary>
        public void Set(
            byte Flags = 0,
            byte KeyboardVel = 1,
            byte KeyboardSplit = 0,
            sbyte Transpose = 0,
            byte Retrigger = 0,
            byte OscSynch = 0,
            byte RingMod = 0,
            byte Portamento = 0
            )
        {
            this.Flags = Flags;
            this.KeyboardVel = KeyboardVel;
            this.KeyboardSplit = KeyboardSplit;
            this.Transpose = Transpose;
            this.Retrigger = Retrigger;
            this.OscSynch = OscSynch;
            this.RingMod = RingMod;
            this.Portamento = Portamento;
        }

        /// <summary>
        /// Sends the two mode bits as separate 1-or-0 values, then each setting, then each timbre
        /// with its index, then the flanger, all addressed to the given voice index.
        /// </summary>
        public void Send(int voice)
        {
            Midi.SendMessage(Midi.MESSAGE.SET_MONOPHONIC, voice, 0, 0, (IsMonophonic() ? (ushort)1 : (ushort)0), 0);
            Midi.SendMessage(Midi.MESSAGE.SET_POLYPHONIC, voice, 0, 0, (IsPolyphonic() ? (ushort)1 : (ushort)0), 0);
            Midi.SendMessage(Midi.MESSAGE.SET_KEYBOARD_VEL, voice, 0, 0, KeyboardVel, 0);
            Midi.SendMessage(Midi.MESSAGE.SET_KEYBOARD_SPLIT, voice, 0, 0, KeyboardSplit, 0);
            // The sbyte is widened to ushort, so a Transpose of -2 goes out as 65534, its 16-bit
            // two's-complement form.
            Midi.SendMessage(Midi.MESSAGE.SET_TRANSPOSE, voice, 0, 0, (ushort)Transpose, 0);
            Midi.SendMessage(Midi.MESSAGE.SET_RETRIGGER, voice, 0, 0, Retrigger, 0);
            Midi.SendMessage(Midi.MESSAGE.SET_OSC_SYNCH, voice, 0, 0, OscSynch, 0);
            Midi.SendMessage(Midi.MESSAGE.SET_RING_MOD, voice, 0, 0, RingMod, 0);
            Midi.SendMessage(Midi.MESSAGE.SET_PORTAMENTO, voice, 0, 0, Portamento, 0);

            for (int i = 0; i < Timbres.Length; ++i)
            {
                Timbres[i].Send(voice, i);
            }

            flanger.Send(voice);
        }
    }
}
