using System;

namespace Bleep_o_tron
{
	/// <summary>
	/// Settings for one low-frequency oscillator of a patch, with XML storage and sending to the
	/// device.
	/// </summary>
	public class LFO 
	{
		public enum TYPE
		{
			AMPLITUDE = 0,
			FREQUENCY = 1,
			FILTER    = 2,
			/// <summary>
			/// Count of types, not a real LFO type.
			/// </summary>
			NUM       = 3
		}; // TYPE


		public enum WAVEFORM
		{
			SINE     = 0,
			SQUARE   = 1,
			TRIANGLE = 2,
			SAWTOOTH1 = 3,
			SAWTOOTH2 = 4,
			NOISE    = 5, 
			/// <summary>
			/// Count of waveforms, not a real waveform.
			/// </summary>
			NUM      = 6
		}; // WAVEFORM


		public byte Flags = 0;
		/// <summary>
		/// These are bit positions within Flags, not masks; e.g. DELAY selects mask 1 &lt;&lt; 1 =
		/// 2.
		/// </summary>
		public const int ENABLE = 0;
		public const int DELAY  = 1;


		/* NOTE: WAVEFORM is stored as byte. This limits it to 256 max. As 
		   things stand, the enum would have to grow a lot before that becomes 
		   an issue, so nobody's going to panic over it. */

		/// <summary>
		/// The waveform defines the form of oscillation that is performed on the
		/// output parameter.
		/// </summary>
		public byte Waveform;

		/// <summary>
		/// Amplitude controls the strength of the LFO effect - whether the 
		/// frequency wobbles a little or a lot.
		/// </summary>
		public ushort Amplitude;

		/// <summary>
		/// Frequency sets the rate of oscillation.
		/// </summary>
		public ushort Frequency;

		private const byte 	DEF_WAVEFORM   = 0;		// sine
		private const ushort DEF_AMPLITUDE  = 16384;
		private const ushort DEF_FREQUENCY  = 1024;
		

		/*	Write the current LFO settings to the given XmlDocument as a child of 
			root, indented by indent levels of four spaces. */
		public void SaveXml( int indent, System.Xml.XmlDocument document,
							 System.Xml.XmlElement root, LFO.TYPE type )
		{
			string ind  = new String( ' ', indent * 4 );
			string subind = new String( ' ', ( indent + 1 ) * 4 );

			// Whitespace is written as text nodes so the saved file comes out indented; e.g.
			// indent 2 gives 8 spaces before the element and 12 before each child.
			root.InnerXml += ind;

			System.Xml.XmlElement node = document.CreateElement( "LFO" );
			node.InnerXml += "\n";
			System.Xml.XmlAttribute attribute = document.CreateAttribute( "Type" );
			// The Type attribute names differ from the enum: FREQUENCY saves as "Pitch", FILTER as
			// "Modulation". Any other value leaves the attribute empty.
			switch ( type ) 
			{
				case LFO.TYPE.AMPLITUDE: attribute.Value = "Amplitude"; break;
				case LFO.TYPE.FREQUENCY: attribute.Value = "Pitch"; break;
				case LFO.TYPE.FILTER: attribute.Value = "Modulation"; break;
			} // switch()
			node.Attributes.Append( attribute );

			node.InnerXml += subind;
			System.Xml.XmlElement child = document.CreateElement( "Flags" );
			child.InnerText = this.Flags.ToString( );
			node.AppendChild( child );
			node.InnerXml += "\n";

			node.InnerXml += subind;
			child = document.CreateElement( "Waveform" );
			child.InnerText = this.Waveform.ToString( );
			node.AppendChild( child );
			node.InnerXml += "\n";

			node.InnerXml += subind;
			child = document.CreateElement( "Amplitude" );
			child.InnerText = this.Amplitude.ToString( );
			node.AppendChild( child );
			node.InnerXml += "\n";

			node.InnerXml += subind;
			child = document.CreateElement( "Frequency" );
			child.InnerText = this.Frequency.ToString( );
			node.AppendChild( child );
			node.InnerXml += "\n";

			node.InnerXml += ind;
			root.AppendChild( node );

			root.InnerXml += "\n";
		} // SaveXml()


		/* Load from the given child nodes. See Voice::LoadXml for why we can't
		   just use an XmlElement or XmlNode here. */
		public void LoadXml( System.Xml.XmlNodeList nodes )
		{
			// Unparsable, empty or out-of-range text loads as 0 rather than failing the whole
			// load.
			UInt16 get_UInt16( string value ) 
			{	
				try {
					return UInt16.Parse( value );
				} catch ( Exception ) {
					return (UInt16)(0);
				}
			}

			byte get_UInt8( string value ) 
			{	
				try {
					return byte.Parse( value );
				} catch ( Exception ) {
					return (byte)(0);
				}
			}


			// Unknown element names are skipped and missing ones keep their current value, so call
			// Reset first for defaults.
			foreach ( System.Xml.XmlNode node in nodes ) 
			{
				switch ( node.Name ) 
				{
					case "Flags":
						Flags = get_UInt8( node.InnerText );
					break;

					case "Waveform":
						Waveform = get_UInt8( node.InnerText );
					break;

					case "Amplitude":
						Amplitude = get_UInt16( node.InnerText );
					break;

					case "Frequency":
						Frequency = get_UInt16( node.InnerText );
					break;
				} // switch()
			} // foreach ( XmlNode child )
		} // LoadXml()


		/// <summary>
		/// Set whether or not the LFO is in use.
		/// </summary>
		/// <param name="enable">true to use the LFO</param>
		public void SetEnable( bool enable ) 
		{
			if ( enable ) {
				this.Flags |= ( 1 << ENABLE );
			} else { 
				// unchecked is needed because ~ on an int gives a negative value that does not fit
				// a byte constant.
				this.Flags &= unchecked( (byte)~( 1 << ENABLE ) ); 
			}
		} // SetEnable()
		
		
		/// <summary>
		/// Is the LFO in use?
		/// </summary>
		public bool IsEnable() 
		{
			return ( 0 != ( this.Flags & ( 1 << ENABLE ) ) );
		} // IsEnable()


		/// <summary>
		/// Is the LFO in delayed at the start of each note i.e. does it start
		/// its cycle at 0 and build up?
		/// </summary>
		public bool IsDelay() 
		{
			return ( 0 != ( this.Flags & ( 1 << DELAY ) ) );
		} // IsDelay()

		
		/// <summary>
		/// Enable/disable delay.
		/// </summary>
		/// <param name="enable">true to delay the LFO</param>
		public void SetDelay( bool enable ) 
		{
			if ( enable ) {
				this.Flags |= ( 1 << DELAY );
			} else { 
				this.Flags &= unchecked( (byte)~( 1 << DELAY ) ); 
			}
		} // SetDelay()


		public void Reset() 
		{
			this.Flags		= 0;
			this.Waveform  	= LFO.DEF_WAVEFORM;
			this.Amplitude 	= LFO.DEF_AMPLITUDE;
			this.Frequency	= LFO.DEF_FREQUENCY;
		} // Reset()


		/// <summary>
		/// Defaults differ from Reset only in writing the literal 0 for the waveform, which equals
		/// DEF_WAVEFORM.
		/// </summary>
		public void Set( byte Flags = 0, byte Waveform = 0, 
						 ushort Amplitude = LFO.DEF_AMPLITUDE, ushort Frequency = LFO.DEF_FREQUENCY ) 
		{
			this.Flags		= Flags;
			this.Waveform   = Waveform;
			this.Amplitude  = Amplitude;
			this.Frequency  = Frequency;
		} // Set()


		public void Send( int voice, int timbre, TYPE type ) 
		{
			// One message per setting, all addressed by the same voice, timbre and LFO type.
			Midi.SendMessage( Midi.MESSAGE.SET_LFO_ENABLE, voice, timbre, (int)type, 
							  this.IsEnable() ? (ushort)1 : (ushort)0, 0 );
			Midi.SendMessage( Midi.MESSAGE.SET_LFO_WAVE, voice, timbre, (int)type, 
							  (ushort)this.Waveform, 0 );
			Midi.SendMessage( Midi.MESSAGE.SET_LFO_AMP, voice, timbre, (int)type, 
							  this.Amplitude, 0 );
			Midi.SendMessage( Midi.MESSAGE.SET_LFO_FREQ, voice, timbre, (int)type, 
							  this.Frequency, 0 );
			Midi.SendMessage( Midi.MESSAGE.SET_LFO_DELAY, voice, timbre, (int)type, 
							  this.IsDelay() ? (ushort)1 : (ushort)0, 0 );
		} // Send()


		/// <summary>
		/// Copies from this object into the argument.
		/// </summary>
		public void Copy( LFO to ) {
			to.Flags = this.Flags;
			to.Waveform = this.Waveform;
			to.Amplitude = this.Amplitude;
			to.Frequency = this.Frequency;
		} // Copy()


		internal static SByte ParseSByte( string value ) 
		{	
			try {
				// Invalid, empty or out-of-range text gives 0.
				return SByte.Parse( value );
			} catch ( Exception ) {
				return (SByte)(0);
			}
		} // ParseSByte()
	}
}
