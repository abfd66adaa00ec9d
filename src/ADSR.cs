/*
 * Holds one envelope's levels, periods and hold flag for one of three targets, with defaults that
 * differ per target. Reset or Set fill the fields from the private Default* tables. LoadXml
 * overwrites them from the child elements that SaveXml writes. GetTimes turns the four periods
 * into cumulative start times, and Send passes the current values to Midi.SendMessage. The Type
 * attribute text that SaveXml writes is the same text Timbre.LoadXml matches to choose which
 * envelope a saved block loads into.
 */
using System;
using System.Xml;

namespace Bleep_o_tron {
    public class ADSR {

        /// <summary>
        /// The first three values index the envelope arrays and the default tables. NUM (3) is the
        /// count used to size Timbre.ADSRs, and every Default* method returns UNDEFINED for it.
        /// </summary>
        public enum TYPE { AMPLITUDE = 0, FREQUENCY, FILTER, NUM };

        /// <summary>
        /// This is a bit index, not a mask: IsHold and SetHold shift 1 left by it, giving mask
        /// 0x01.
        /// </summary>
        public const int HOLD = 0;

        /// <summary>
        /// Only bit HOLD is read or written here, but SaveXml and LoadXml carry the whole byte as a
        /// decimal number.
        /// </summary>
        public byte   Flags;
        public ushort BaseLevel;
        public ushort AttackLevel;
        public ushort DecayLevel;
        public ushort SustainLevel;
        /// <summary>
        /// Only ever set from DefaultLevel, which equals the base-level default; SaveXml, LoadXml
        /// and Copy do not carry it.
        /// </summary>
        public ushort GroupLevel;
        public ushort AttackPeriod;
        public ushort DecayPeriod;
        public ushort SustainPeriod;
        public ushort ReleasePeriod;
        /// <summary>
        /// The five fields from here on are derived by GetTimes and stay unchanged until it is
        /// called.
        /// </summary>
        public ushort AttackTime;
        public ushort DecayTime;
        public ushort SustainTime;
        public ushort ReleaseTime;
        public ushort Time;

        /// <summary>
        /// MID_LEVEL is half of MAX_LEVEL. For every type, the default attack, decay, sustain and
        /// release periods add up to MAX_PERIOD, e.g. amplitude 50 + 50 + 4800 + 100 = 5000.
        /// </summary>
        public const ushort MAX_LEVEL  = 32768;
        public const ushort MID_LEVEL  = 16384;
        public const ushort MAX_PERIOD = 5000;

        /// <summary>
        /// Sentinel meaning no value. The Default* tables return it for unknown types, and it is
        /// the default of Set's optional arguments, so an explicit 65535 passed to Set is replaced
        /// by the type's default.
        /// </summary>
        private const ushort UNDEFINED = ushort.MaxValue;

        private const ushort DEF_AMPLITUDE_ATTACK_PERIOD = 50;
        private const ushort DEF_AMPLITUDE_DECAY_PERIOD = 50;
        private const ushort DEF_AMPLITUDE_RELEASE_PERIOD = 100;
        private const ushort DEF_FREQUENCY_ATTACK_PERIOD = 500;
        private const ushort DEF_FREQUENCY_DECAY_PERIOD = 500;
        private const ushort DEF_FREQUENCY_RELEASE_PERIOD = 500;
        private const ushort DEF_FILTER_ATTACK_PERIOD = 500;
        private const ushort DEF_FILTER_DECAY_PERIOD = 500;
        private const ushort DEF_FILTER_RELEASE_PERIOD = 500;

        /// <summary>
        /// Appends an ADSR element to root, indented by indent steps of four spaces, with one
        /// decimal child element per stored field. Each InnerXml += serializes the element's
        /// current children, appends the text and reparses the result, which is how the newline and
        /// indent whitespace land between the children. Because root.InnerXml += rebuilds root's
        /// children from text as well, adsr must be complete before it is appended; after that line
        /// the adsr variable no longer refers to the node inside root.
        /// </summary>
        public void
        SaveXml( int indent, XmlDocument document, XmlElement root, TYPE type )
        {
            string slot;
            string indented;

            slot = new string(' ', (indent + 0) * 4);
            indented = new string(' ', (indent + 1) * 4);

            root.InnerXml += slot;

            XmlElement adsr = document.CreateElement( "ADSR" );
            adsr.InnerXml += "\n";

            XmlAttribute    attribute;
            attribute = document.CreateAttribute( "Type" );
            // These three strings are exactly the ones Timbre.LoadXml matches when it picks an
            // envelope.
            switch (type)
            {
                case TYPE.AMPLITUDE: attribute.Value = "Amplitude";  break;
                case TYPE.FREQUENCY: attribute.Value = "Pitch";      break;
                case TYPE.FILTER:    attribute.Value = "Modulation"; break;
            }
            adsr.Attributes.Append( attribute );

            adsr.InnerXml += indented;

            XmlElement  node;
            node = document.CreateElement( "Flags" );
            node.InnerText = Flags.ToString();
            adsr.AppendChild( node );
            adsr.InnerXml += "\n";

            adsr.InnerXml += indented;

            node = document.CreateElement( "BaseLevel" );
            node.InnerText = BaseLevel.ToString();
            adsr.AppendChild( node );
            adsr.InnerXml += "\n";

            adsr.InnerXml += indented;

            node = document.CreateElement( "AttackLevel" );
            node.InnerText = AttackLevel.ToString();
            adsr.AppendChild( node );
            adsr.InnerXml += "\n";

            adsr.InnerXml += indented;
            node = document.CreateElement( "DecayLevel" );
            node.InnerText = DecayLevel.ToString();
            adsr.AppendChild( node );
            adsr.InnerXml += "\n";

            adsr.InnerXml += indented;
            node = document.CreateElement( "SustainLevel" );
            node.InnerText = SustainLevel.ToString();
            adsr.AppendChild( node );
            adsr.InnerXml += "\n";

            adsr.InnerXml += indented;
            node = document.CreateElement( "AttackPeriod" );
            node.InnerText = AttackPeriod.ToString();
            adsr.AppendChild( node );
            adsr.InnerXml += "\n";

            adsr.InnerXml += indented;
            node = document.CreateElement( "DecayPeriod" );
            node.InnerText = DecayPeriod.ToString();
            adsr.AppendChild( node );
            adsr.InnerXml += "\n";

            adsr.InnerXml += indented;
            node = document.CreateElement( "SustainPeriod" );
            node.InnerText = SustainPeriod.ToString();
            adsr.AppendChild( node );
            adsr.InnerXml += "\n";

            adsr.InnerXml += indented;
            node = document.CreateElement( "ReleasePeriod" );
            node.InnerText = ReleasePeriod.ToString();
            adsr.AppendChild( node );
            adsr.InnerXml += "\n";

            adsr.InnerXml += slot;
            root.AppendChild( adsr );
            root.InnerXml += "\n";
        }

        /// <summary>
        /// Overwrites fields from the matching children of one ADSR element. Names it does not
        /// know, including whitespace and text nodes, fall through the switch. A field whose
        /// element is absent keeps its current value, so calling Reset first gives defaults for
        /// anything missing. Child order does not matter, and for a repeated name the last one
        /// wins.
        /// </summary>
        public void
        LoadXml( XmlNodeList nodes )
        {
            // Any parse failure, such as non-digits or a value over 65535 like 70000, yields 0
            // instead of throwing.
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
            // Uses the same fallback for the flags byte: "300" or "-1" yields 0, which clears the
            // hold bit.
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
                    case "Flags":        Flags        = get_UInt8(  node.InnerText );  break;
                    case "BaseLevel":    BaseLevel    = get_UInt16( node.InnerText );  break;
                    case "AttackLevel":  AttackLevel  = get_UInt16( node.InnerText );  break;
                    case "DecayLevel":   DecayLevel   = get_UInt16( node.InnerText );  break;
                    case "SustainLevel": SustainLevel = get_UInt16( node.InnerText );  break;

                    case "AttackPeriod":  AttackPeriod  = get_UInt16( node.InnerText );  break;
                    case "DecayPeriod":   DecayPeriod   = get_UInt16( node.InnerText );  break;
                    case "SustainPeriod": SustainPeriod = get_UInt16( node.InnerText );  break;
                    case "ReleasePeriod": ReleasePeriod = get_UInt16( node.InnerText );  break;
                }
            }
        }

        /// <summary>
        /// True when bit 0 of Flags is set; all other bits are ignored.
        /// </summary>
        public bool IsHold() => (Flags & (1 << HOLD)) != 0;

        /// <summary>
        /// Changes only the hold bit. Clearing masks with ~1, which is an int, so the result is
        /// cast back to byte; for example, Flags 0x03 becomes 0x02.
        /// </summary>
        public void
        SetHold( bool enable )
        {
            if (enable)
                Flags |= (byte)(1 << HOLD);
            else
                Flags = (byte)(Flags & ~(1 << HOLD));
        }

        /// <summary>
        /// Each per-type default table below returns UNDEFINED for a type outside the three
        /// targets, such as NUM.
        /// </summary>
        private ushort DefaultBaseLevel( TYPE type )
        {
            switch (type)
            {
                case TYPE.AMPLITUDE: return 0;
                case TYPE.FREQUENCY: return MID_LEVEL;
                case TYPE.FILTER:    return 0;
            }
            return UNDEFINED;
        }
        private ushort DefaultAttackLevel( TYPE type )
        {
            switch (type)
            {
                case TYPE.AMPLITUDE: return MAX_LEVEL;
                case TYPE.FREQUENCY: return MID_LEVEL;
                case TYPE.FILTER:    return 0;
            }
            return UNDEFINED;
        }
        private ushort DefaultDecayLevel( TYPE type )
        {
            switch (type)
            {
                case TYPE.AMPLITUDE: return 28672;
                case TYPE.FREQUENCY: return MID_LEVEL;
                case TYPE.FILTER:    return 0;
            }
            return UNDEFINED;
        }
        private ushort DefaultSustainLevel( TYPE type )
        {
            switch (type)
            {
                case TYPE.AMPLITUDE: return 28672;
                case TYPE.FREQUENCY: return MID_LEVEL;
                case TYPE.FILTER:    return 0;
            }
            return UNDEFINED;
        }

        /// <summary>
        /// Exposes the base-level default publicly; Reset and Set copy it into GroupLevel.
        /// </summary>
        public ushort DefaultLevel( TYPE type ) => DefaultBaseLevel( type );

        private ushort DefaultAttackPeriod( TYPE type )
        {
            switch (type)
            {
                case TYPE.AMPLITUDE: return DEF_AMPLITUDE_ATTACK_PERIOD;
                case TYPE.FREQUENCY: return DEF_FREQUENCY_ATTACK_PERIOD;
                case TYPE.FILTER:    return DEF_FILTER_ATTACK_PERIOD;
            }
            return UNDEFINED;
        }
        private ushort DefaultDecayPeriod( TYPE type )
        {
            switch (type)
            {
                case TYPE.AMPLITUDE: return DEF_AMPLITUDE_DECAY_PERIOD;
                case TYPE.FREQUENCY: return DEF_FREQUENCY_DECAY_PERIOD;
                case TYPE.FILTER:    return DEF_FILTER_DECAY_PERIOD;
            }
            return UNDEFINED;
        }
        private ushort DefaultSustainPeriod( TYPE type )
        {
            switch (type)
            {
                case TYPE.AMPLITUDE: return 4800;
                case TYPE.FREQUENCY: return 3500;
                case TYPE.FILTER:    return 3500;
            }
            return UNDEFINED;
        }
        private ushort DefaultReleasePeriod( TYPE type )
        {
            switch (type)
            {
                case TYPE.AMPLITUDE: return DEF_AMPLITUDE_RELEASE_PERIOD;
                case TYPE.FREQUENCY: return DEF_FREQUENCY_RELEASE_PERIOD;
                case TYPE.FILTER:    return DEF_FILTER_RELEASE_PERIOD;
            }
            return UNDEFINED;
        }

        /// <summary>
        /// Lays the four stages end to end: each stage starts where the previous one ends, and Time
        /// is the total length. With the amplitude defaults the start times are 0, 50, 100 and
        /// 4900, and Time is 5000. The sums are truncated to 16 bits, so periods adding past 65535
        /// wrap; a total of 80000 gives 14464. Call this again after any period changes, because
        /// nothing else here updates the times.
        /// </summary>
        public void
        GetTimes()
        {
            AttackTime  = 0;
            DecayTime   = (ushort)(AttackTime  + AttackPeriod);
            SustainTime = (ushort)(DecayTime   + DecayPeriod);
            ReleaseTime = (ushort)(SustainTime + SustainPeriod);

            Time        = (ushort)(ReleaseTime + ReleasePeriod);
        }

        /// <summary>
        /// Restores every stored field to the given type's defaults and clears Flags, so hold is
        /// off afterwards. The derived times are not recomputed.
        /// </summary>
        public void
        Reset( TYPE type )
        {
            Flags          = 0x0000;
            BaseLevel      = DefaultBaseLevel(   type );
            AttackLevel    = DefaultAttackLevel( type );
            DecayLevel     = DefaultDecayLevel(  type );
            SustainLevel   = DefaultSustainLevel(type );
            GroupLevel     = DefaultLevel(       type );
            AttackPeriod   = DefaultAttackPeriod( type );
            DecayPeriod    = DefaultDecayPeriod(  type );
            SustainPeriod  = DefaultSustainPeriod(type );
            ReleasePeriod  = DefaultReleasePeriod(type );
        }

        /// <summary>
        /// The parameters shadow the fields, hence this. on the left. Any level or period left at
        /// UNDEFINED takes the type's default, and the others are stored as given. Flags has no
        /// sentinel, so omitting it clears hold. GroupLevel is always set to the type's default.
        /// </summary>
        public void
        Set( TYPE   type,
             byte   Flags         = 0x00,
             ushort BaseLevel     = UNDEFINED,
             ushort AttackLevel   = UNDEFINED,
             ushort DecayLevel    = UNDEFINED,
             ushort SustainLevel  = UNDEFINED,
             ushort AttackPeriod  = UNDEFINED,
             ushort DecayPeriod   = UNDEFINED,
             ushort SustainPeriod = UNDEFINED,
             ushort ReleasePeriod = UNDEFINED
        ) {
            this.Flags         =                 Flags;
            this.BaseLevel     = ( BaseLevel     == UNDEFINED ) ? DefaultBaseLevel(   type ) : BaseLevel;
            this.AttackLevel   = ( AttackLevel   == UNDEFINED ) ? DefaultAttackLevel( type ) : AttackLevel;
            this.DecayLevel    = ( DecayLevel    == UNDEFINED ) ? DefaultDecayLevel(  type ) : DecayLevel;
            this.SustainLevel  = ( SustainLevel  == UNDEFINED ) ? DefaultSustainLevel(type ) : SustainLevel;
            this.GroupLevel    =                                 DefaultLevel(       type );

            this.AttackPeriod  = ( AttackPeriod  == UNDEFINED ) ? DefaultAttackPeriod( type ) : AttackPeriod;
            this.DecayPeriod   = ( DecayPeriod   == UNDEFINED ) ? DefaultDecayPeriod(  type ) : DecayPeriod;
            this.SustainPeriod = ( SustainPeriod == UNDEFINED ) ? DefaultSustainPeriod(type ) : SustainPeriod;
            this.ReleasePeriod = ( ReleasePeriod == UNDEFINED ) ? DefaultReleasePeriod(type ) : ReleasePeriod;
        }

        /// <summary>
        /// Sends six messages, one per stage plus one for hold, each tagged with voice, timbre and
        /// the target index. Base carries no period and release carries no level, so 0 fills those
        /// slots. Hold goes out as 1 or 0 from bit 0 of Flags.
        /// </summary>
        public void
        Send( int voice, int timbre, TYPE type )
        {
            Midi.SendMessage(Midi.MESSAGE.SET_ADSR_BASE,    voice, timbre, (int)type, (ushort)BaseLevel,   0x0000             );
            Midi.SendMessage(Midi.MESSAGE.SET_ADSR_ATTACK,  voice, timbre, (int)type, (ushort)AttackLevel, (ushort)AttackPeriod);
            Midi.SendMessage(Midi.MESSAGE.SET_ADSR_DECAY,   voice, timbre, (int)type, (ushort)DecayLevel,  (ushort)DecayPeriod );
            Midi.SendMessage(Midi.MESSAGE.SET_ADSR_SUSTAIN, voice, timbre, (int)type, (ushort)SustainLevel,(ushort)SustainPeriod);
            Midi.SendMessage(Midi.MESSAGE.SET_ADSR_RELEASE, voice, timbre, (int)type, 0x0000, (ushort)ReleasePeriod);
            Midi.SendMessage(Midi.MESSAGE.SET_ADSR_HOLD,    voice, timbre, (int)type, (ushort)(IsHold() ? 1 : 0), 0x0000);
        }

        /// <summary>
        /// Copies this envelope's stored fields into to, not the other way round. GroupLevel and
        /// the derived times of to keep their current values.
        /// </summary>
        public void
        Copy( ADSR to )
        {
            to.Flags          = Flags;
            to.BaseLevel      = BaseLevel;
            to.AttackLevel    = AttackLevel;
            to.DecayLevel     = DecayLevel;
            to.SustainLevel   = SustainLevel;
            to.AttackPeriod   = AttackPeriod;
            to.DecayPeriod    = DecayPeriod;
            to.SustainPeriod  = SustainPeriod;
            to.ReleasePeriod  = ReleasePeriod;
        }
    }
}
