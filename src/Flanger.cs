/*
 * Holds one voice's flanger settings: an enable flag, a waveform and four 16-bit parameters. Reset
 * or Set fill them, and SaveXml and LoadXml move them through a Flanger element. Send passes them
 * to Midi.SendMessage with the timbre and type slots fixed at 0.
 */
using System;
using System.Xml;

namespace Bleep_o_tron {
    public class Flanger {

        /// <summary>
        /// Waveform is kept as a byte, and neither LoadXml nor Set limits it to these values.
        /// </summary>
        public enum WAVEFORM { SINE = 0, SQUARE, TRIANGLE, SAWTOOTH1, SAWTOOTH2, NOISE, NUM };

        public byte Flags;
        /// <summary>
        /// Bit index within Flags, giving mask 0x01.
        /// </summary>
        public const int ENABLE = 0;

        public byte Waveform;
        public ushort Base;
        public ushort Amplitude;
        public ushort Frequency;
        public ushort DryWet;

        /// <summary>
        /// DEF_DRYWET is WET / 2, which is 16384, halfway between DRY and WET.
        /// </summary>
        public const ushort DRY = 0x0000;
        public const ushort WET = 0x8000;

        public const ushort DELAY_SIZE = 270;

        private const byte DEF_WAVEFORM = 0;
        private const ushort DEF_BASE = 67;
        private const ushort DEF_AMPLITUDE = 202;
        private const ushort DEF_FREQUENCY = 256;
        private const ushort DEF_DRYWET = ( WET / 2 );

        /// <summary>
        /// Writes a Flanger element under root in the same indented layout as ADSR.SaveXml. Each
        /// InnerXml += reparses the element's children to splice in whitespace. The element must
        /// therefore be finished before root.AppendChild, because root's own InnerXml append
        /// afterwards replaces it with a parsed copy.
        /// </summary>
        public void
        SaveXml( int indent, XmlDocument document, XmlElement root )
        {
            string slot;
            string indented;

            slot = new string(' ', (indent + 0) * 4);
            indented = new string(' ', (indent + 1) * 4);

            root.InnerXml += slot;

            XmlElement element = document.CreateElement( "Flanger" );
            element.InnerXml += "\n";

            element.InnerXml += indented;

            XmlElement  node;
            node = document.CreateElement( "Flags" );
            node.InnerText = Flags.ToString();
            element.AppendChild( node );
            element.InnerXml += "\n";

            element.InnerXml += indented;

            node = document.CreateElement( "Waveform" );
            node.InnerText = Waveform.ToString();
            element.AppendChild( node );
            element.InnerXml += "\n";

            element.InnerXml += indented;

            node = document.CreateElement( "Base" );
            node.InnerText = Base.ToString();
            element.AppendChild( node );
            element.InnerXml += "\n";

            element.InnerXml += indented;

            node = document.CreateElement( "Amplitude" );
            node.InnerText = Amplitude.ToString();
            element.AppendChild( node );
            element.InnerXml += "\n";

            element.InnerXml += indented;

            node = document.CreateElement( "Frequency" );
            node.InnerText = Frequency.ToString();
            element.AppendChild( node );
            element.InnerXml += "\n";

            element.InnerXml += indented;

            node = document.CreateElement( "DryWet" );
            node.InnerText = DryWet.ToString();
            element.AppendChild( node );
            element.InnerXml += "\n";

            element.InnerXml += slot;
            root.AppendChild( element );
            root.InnerXml += "\n";
        }

        /// <summary>
        /// Reads the Flanger element's children by name. Unknown names are skipped and missing ones
        /// keep their current values. Any unparsable or out-of-range number becomes 0, so a bad
        /// Flags value leaves the flanger disabled.
        /// </summary>
        public void
        LoadXml( XmlNodeList nodes )
        {
            ushort  get_UInt16( string value )
            {
                try {
                    return ushort.Parse( value );
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            byte get_UInt8( string value )
            {
                try {
                    return byte.Parse( value );
                }
                catch (Exception) {
                    return 0;
                }
            }

            foreach (XmlNode node in nodes)
            {
                switch (node.Name)
                {
                    case "Flags":      Flags      = get_UInt8(  node.InnerText );  break;
                    case "Waveform":   Waveform   = get_UInt8(  node.InnerText );  break;
                    case "Base":       Base       = get_UInt16( node.InnerText );  break;
                    case "Amplitude":  Amplitude  = get_UInt16( node.InnerText );  break;
                    case "Frequency":  Frequency  = get_UInt16( node.InnerText );  break;
                    case "DryWet":     DryWet     = get_UInt16( node.InnerText );  break;
                }
            }
        }

        /// <summary>
        /// Touches only bit ENABLE. Clearing masks with the int ~1 and casts back to byte; for
        /// example, 0x03 becomes 0x02.
        /// </summary>
        public void
        SetEnable( bool enable )
        {
            if (enable)
                Flags |= (byte)(1 << ENABLE);
            else
                Flags = (byte)(Flags & ~(1 << ENABLE));
        }

        public bool IsEnable() => (Flags & (1 << ENABLE)) != 0;

        /// <summary>
        /// Restores the DEF_ values and clears Flags, leaving the flanger disabled.
        /// </summary>
        public void
        Reset()
        {
            Flags       = 0x00;
            Waveform    = DEF_WAVEFORM;
            Base        = DEF_BASE;
            Amplitude   = DEF_AMPLITUDE;
            Frequency   = DEF_FREQUENCY;
            DryWet      = DEF_DRYWET;
        }

        /// <summary>
        /// Called with no arguments, this gives the same result as Reset. The parameters shadow the
        /// fields, hence this. on the left.
        /// </summary>
        public void
        Set( byte   Flags     = 0x00,
             byte   Waveform  = DEF_WAVEFORM,
             ushort Base      = DEF_BASE,
             ushort Amplitude = DEF_AMPLITUDE,
             ushort Frequency = DEF_FREQUENCY,
             ushort DryWet    = DEF_DRYWET
        ) {
            this.Flags     = Flags;
            this.Waveform  = Waveform;
            this.Base      = Base;
            this.Amplitude = Amplitude;
            this.Frequency = Frequency;
            this.DryWet    = DryWet;
        }

        /// <summary>
        /// Sends enable first, as 1 or 0, then the five parameters, each as a single value with the
        /// second value slot set to 0.
        /// </summary>
        public void
        Send( int voice )
        {
            Midi.SendMessage( Midi.MESSAGE.SET_FLANGER_ENABLE,  voice, 0, 0, (ushort)(IsEnable() ? 1 : 0), 0 );
            Midi.SendMessage( Midi.MESSAGE.SET_FLANGER_WAVE,    voice, 0, 0, Waveform,  0 );
            Midi.SendMessage( Midi.MESSAGE.SET_FLANGER_BASE,    voice, 0, 0, Base,      0 );
            Midi.SendMessage( Midi.MESSAGE.SET_FLANGER_AMP,     voice, 0, 0, Amplitude, 0 );
            Midi.SendMessage( Midi.MESSAGE.SET_FLANGER_FREQ,    voice, 0, 0, Frequency, 0 );
            Midi.SendMessage( Midi.MESSAGE.SET_FLANGER_DRYWET,  voice, 0, 0, DryWet,    0 );
        }
    }
}
