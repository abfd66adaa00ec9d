/*
 * Holds one timbre of a voice: waveform, mute, gain and two signed pitch fields, plus three LFOs
 * and one ADSR per ADSR.TYPE target. The constructor only allocates the sub-objects, so Reset, Set
 * or LoadXml must run before the values mean anything. SaveXml, LoadXml, Reset and Send each
 * handle the scalar fields first and then delegate to the LFOs and ADSRs. In XML the sub-objects
 * nest inside the Timbre element, and Send passes voice and timbre through to their Send calls.
 */
using System;
using System.Xml;

namespace Bleep_o_tron {
    public class Timbre {

        public byte  Waveform;
        public byte  Mute;
        public ushort Gain;
        /// <summary>
        /// Offset and Detune are signed. Send casts them to ushort, so in unchecked code -1 goes
        /// out as 65535.
        /// </summary>
        public sbyte Offset;
        public sbyte Detune;

        /// <summary>
        /// Once constructed, both arrays hold three entries. ADSRs is indexed by (int)ADSR.TYPE,
        /// while SaveXml, Reset and Send index LFOs by fixed position.
        /// </summary>
        public LFO[] LFOs;
        public ADSR[] ADSRs;


        private const byte   DEF_WAVEFORM = 0;
        private const ushort UNIT_GAIN = 32768;
        /// <summary>
        /// Computed in int and then narrowed: 32768 * 3 / 4 = 24576, which fits a ushort.
        /// </summary>
        private const ushort DEF_GAIN = ( UNIT_GAIN * 3 / 4 );


        /// <summary>
        /// Writes a Timbre element carrying its index as an attribute, then the scalar fields, then
        /// the nested LFO and ADSR elements, each one indent deeper. LoadXml matches by element
        /// name and Type attribute, so the order of children here does not affect loading. The
        /// nested calls append to element with InnerXml +=, which reparses element's existing
        /// children, and element is handed to root only after they finish.
        /// </summary>
        public void
        SaveXml( int indent, XmlDocument document, XmlElement root, int timbre )
        {
            string slot;
            string indented;

            slot = new string(' ', (indent + 0) * 4);
            indented = new string(' ', (indent + 1) * 4);

            root.InnerXml += slot;

            XmlElement element = document.CreateElement( "Timbre" );
            element.InnerXml += "\n";

            XmlAttribute    attribute;
            attribute = document.CreateAttribute( "Index" );
            attribute.Value = timbre.ToString();
            element.Attributes.Append( attribute );

            element.InnerXml += indented;


            XmlElement  node;
            node = document.CreateElement( "Waveform" );
            node.InnerText = Waveform.ToString();
            element.AppendChild( node );
            element.InnerXml += "\n";

            element.InnerXml += indented;
            node = document.CreateElement( "Mute" );
            node.InnerText = Mute.ToString();
            element.AppendChild( node );
            element.InnerXml += "\n";

            element.InnerXml += indented;
            node = document.CreateElement( "Gain" );
            node.InnerText = Gain.ToString();
            element.AppendChild( node );
            element.InnerXml += "\n";

            element.InnerXml += indented;
            node = document.CreateElement( "Offset" );
            node.InnerText = Offset.ToString();
            element.AppendChild( node );
            element.InnerXml += "\n";

            element.InnerXml += indented;
            node = document.CreateElement( "Detune" );
            node.InnerText = Detune.ToString();
            element.AppendChild( node );
            element.InnerXml += "\n";


            LFOs[0].SaveXml( indent + 1, document, element, LFO.TYPE.AMPLITUDE );
            LFOs[1].SaveXml( indent + 1, document, element, LFO.TYPE.FREQUENCY );
            LFOs[2].SaveXml( indent + 1, document, element, LFO.TYPE.FILTER    );
            ADSRs[0].SaveXml( indent + 1, document, element, ADSR.TYPE.AMPLITUDE );
            ADSRs[1].SaveXml( indent + 1, document, element, ADSR.TYPE.FREQUENCY );
            ADSRs[2].SaveXml( indent + 1, document, element, ADSR.TYPE.FILTER    );

            element.InnerXml += slot;
            root.AppendChild( element );
            root.InnerXml += "\n";
        }

        /// <summary>
        /// Overwrites the scalar fields from same-named children, reading any unparsable or
        /// out-of-range number as 0. Each LFO or ADSR child has its own children forwarded to the
        /// sub-object chosen by its Type attribute. Unknown names, missing elements and nested
        /// blocks with no recognised Type are skipped, leaving current values in place.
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
            // Signed parse for Offset and Detune: "-5" gives -5, while "200" exceeds sbyte's range
            // and gives 0.
            sbyte get_Int8( string value )
            {
                try {
                    return sbyte.Parse( value );
                }
                catch (Exception) {
                    return 0;
                }
            }

            foreach (XmlNode node in nodes)
            {
                switch (node.Name)
                {
                    case "Waveform":  Waveform = get_UInt8(  node.InnerText );  break;
                    case "Mute":      Mute     = get_UInt8(  node.InnerText );  break;
                    case "Gain":      Gain     = get_UInt16( node.InnerText );  break;
                    case "Offset":    Offset   = get_Int8(   node.InnerText );  break;
                    case "Detune":    Detune   = get_Int8(   node.InnerText );  break;

                    case "LFO":
                        // The continue statements resume the attribute loop, so a later Type
                        // attribute overwrites an earlier one. Any text other than the three names
                        // leaves type null.
                        LFO.TYPE? type = null;
                        foreach (XmlAttribute attrib in node.Attributes)
                        {
                            if (attrib.Name == "Type")
                            {
                                switch (attrib.InnerText)
                                {
                                    case "Amplitude":  type = LFO.TYPE.AMPLITUDE;  continue;
                                    case "Pitch":      type = LFO.TYPE.FREQUENCY;  continue;
                                    case "Modulation": type = LFO.TYPE.FILTER;     continue;
                                }
                            }
                        }
                        if (type == null)
                            break;
                        // The nullable is non-null here, and the explicit cast unwraps it to the
                        // array index.
                        LFOs[(int)type].LoadXml( node.ChildNodes );
                        break;

                    case "ADSR":
                        // A separate name is needed because a variable declared in one switch
                        // section is in scope across the whole switch block.
                        ADSR.TYPE? adsrType = null;
                        foreach (XmlAttribute attrib in node.Attributes)
                        {
                            if (attrib.Name == "Type")
                            {
                                switch (attrib.InnerText)
                                {
                                    case "Amplitude":  adsrType = ADSR.TYPE.AMPLITUDE;  continue;
                                    case "Pitch":      adsrType = ADSR.TYPE.FREQUENCY;  continue;
                                    case "Modulation": adsrType = ADSR.TYPE.FILTER;     continue;
                                }
                            }
                        }
                        if (adsrType == null) 
                            break;
                        ADSRs[(int)adsrType].LoadXml( node.ChildNodes );
                        break;
                }
            }
        }

        /// <summary>
        /// Allocates the sub-objects only; their fields stay zero until Reset, Set or LoadXml runs.
        /// The ADSR count comes from ADSR.TYPE.NUM, which is 3.
        /// </summary>
        public
        Timbre()
        {
            LFOs = new LFO[3];
            for (int ii = 0; ii < LFOs.Length; ii++)
                LFOs[ii] = new LFO();
            ADSRs = new ADSR[(int)ADSR.TYPE.NUM];
            for (int ii = 0; ii < ADSRs.Length; ii++)
                ADSRs[ii] = new ADSR();
        }

        /// <summary>
        /// Each ADSR is reset with its own type, so the three get different defaults; for example,
        /// the frequency envelope gets MID_LEVEL levels and a 3500 sustain period.
        /// </summary>
        public void
        Reset()
        {
            Waveform          = DEF_WAVEFORM;
            Mute              = 0;
            Gain              = DEF_GAIN;
            Offset            = 0;
            Detune            = 0;

            LFOs[0].Reset();
            LFOs[1].Reset();
            LFOs[2].Reset();
            ADSRs[(int)ADSR.TYPE.AMPLITUDE].Reset( ADSR.TYPE.AMPLITUDE );
            ADSRs[(int)ADSR.TYPE.FREQUENCY].Reset( ADSR.TYPE.FREQUENCY );
            ADSRs[(int)ADSR.TYPE.FILTER   ].Reset( ADSR.TYPE.FILTER );
        }

        /// <summary>
        /// Sets or clears the hold bit on all three envelopes together and leaves the LFOs
        /// untouched.
        /// </summary>
        public void
        SetHold( bool enable )
        {
            ADSRs[(int)ADSR.TYPE.AMPLITUDE].SetHold( enable );
            ADSRs[(int)ADSR.TYPE.FREQUENCY].SetHold( enable );
            ADSRs[(int)ADSR.TYPE.FILTER   ].SetHold( enable );
        }

        /// <summary>
        /// Changes only the five scalar fields, and omitted arguments take the same values Reset
        /// uses. LFOs and ADSRs keep their current values.
        /// </summary>
        public void
        Set( byte   Waveform = DEF_WAVEFORM,
             byte   Mute     = 0,
             ushort Gain     = DEF_GAIN,
             sbyte  Offset   = 0,
             sbyte  Detune   = 0
        ) {
            this.Waveform = Waveform;
            this.Mute     = Mute;
            this.Gain     = Gain;
            this.Offset   = Offset;
            this.Detune   = Detune;
        }

        /// <summary>
        /// Sends the five scalar settings, then each LFO, then each ADSR. Mute is sent as stored,
        /// not reduced to 0 or 1.
        /// </summary>
        public void
        Send( int voice, int timbre )
        {
            Midi.SendMessage( Midi.MESSAGE.SET_TIMBRE_WAVE,   voice, timbre, 0, Waveform,        0         );
            Midi.SendMessage( Midi.MESSAGE.SET_TIMBRE_MUTE,   voice, timbre, 0, Mute,            0         );
            Midi.SendMessage( Midi.MESSAGE.SET_TIMBRE_GAIN,   voice, timbre, 0, Gain,            0         );
            Midi.SendMessage( Midi.MESSAGE.SET_TIMBRE_OFFSET, voice, timbre, 0, (ushort)Offset,  0         );
            Midi.SendMessage( Midi.MESSAGE.SET_TIMBRE_DETUNE, voice, timbre, 0, (ushort)Detune,  0         );

            LFOs[0].Send( voice, timbre, LFO.TYPE.AMPLITUDE );
            LFOs[1].Send( voice, timbre, LFO.TYPE.FREQUENCY );
            LFOs[2].Send( voice, timbre, LFO.TYPE.FILTER    );
            ADSRs[(int)ADSR.TYPE.AMPLITUDE].Send( voice, timbre, ADSR.TYPE.AMPLITUDE );
            ADSRs[(int)ADSR.TYPE.FREQUENCY].Send( voice, timbre, ADSR.TYPE.FREQUENCY );
            ADSRs[(int)ADSR.TYPE.FILTER   ].Send( voice, timbre, ADSR.TYPE.FILTER    );
        }
    }
}
