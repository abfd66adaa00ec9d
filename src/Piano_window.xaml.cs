using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Collections.Generic;

namespace Bleep_o_tron
{
	/// <summary>
	/// Interaction logic for piano.xaml
	/// </summary>
	public partial class Piano : Window 
	{

		// Three octaves, starting with MIDI note 48.
		private const int WHITE_WIDTH = 40;
		private const int BLACK_WIDTH = 30;
		private const int WHITE_HEIGHT = 200;
		private const int BLACK_HEIGHT = 120;
		private const int FIRST_KEY = 48;
		private const int NUM_OCTAVES = 3;

		MainWindow parent;

		// Window fully loaded or not.
		private bool loaded = false;

		private DispatcherTimer centreTimer;

		private Dictionary<Key,int> keymap;

		// To ignore repeating key presses while a key is held down.
		private Key? lastKey = null;
		
		// Mouse in a key or not.
		private bool mouse_key = false;


		public Piano( MainWindow parent )
		{
			this.parent = parent;
			InitializeComponent();

			// Each keyboard row plays one octave of white keys only; black keys are reachable by
			// mouse alone.
			keymap = new Dictionary<Key,int> {
				{ Key.Q, FIRST_KEY + 0 },

				// Remaining white keys of the first octave
				{ Key.W, FIRST_KEY + 2 },
				{ Key.E, FIRST_KEY + 4 },
				{ Key.R, FIRST_KEY + 5 },
				{ Key.T, FIRST_KEY + 7 },
				{ Key.Y, FIRST_KEY + 9 },
				{ Key.U, FIRST_KEY + 11 },

				// Repeat for the second octave
				{ Key.A, FIRST_KEY + 12 + 0 },
				{ Key.S, FIRST_KEY + 12 + 2 },
				{ Key.D, FIRST_KEY + 12 + 4 },
				{ Key.F, FIRST_KEY + 12 + 5 },
				{ Key.G, FIRST_KEY + 12 + 7 },
				{ Key.H, FIRST_KEY + 12 + 9 },
				{ Key.J, FIRST_KEY + 12 + 11 },

				// And again for the third octave
				{ Key.Z, FIRST_KEY + 24 + 0 },
				{ Key.X, FIRST_KEY + 24 + 2 },
				{ Key.C, FIRST_KEY + 24 + 4 },
				{ Key.V, FIRST_KEY + 24 + 5 },
				{ Key.B, FIRST_KEY + 24 + 7 },
				{ Key.N, FIRST_KEY + 24 + 9 },
				{ Key.M, FIRST_KEY + 24 + 11 }
			};
			
			/*	We need a timer to centre the pitch bend wheel after a while.
				Doing it when the mouse button is released is no good, because
				we need to do it even if the mouse button is held down (e.g. when
				the shift key is pressed).
			*/
			centreTimer = new DispatcherTimer( DispatcherPriority.Normal );
			// Check every 100 ms
			centreTimer.Interval = new TimeSpan( 0, 0, 0, 0, 100 );
			centreTimer.Tick += centreTimer_Tick;
			centreTimer.Start();
		} // Piano()

		/* Return true if a key is a black note (key numbers range from 0..127,
		   with MIDI key #60 being middle C... and don't get me started on the
		   Midi C numbering convention ) */
		private bool IsBlack( int key ) {
			// Sequence from 0: CCDDEFFGGAAB...
			switch ( key % 12 ) {
				case 1: // C#
				case 3: // D#
				case 6: // F#
				case 8: // G#
				case 10: // A#
					return true;
			} // switch()
			return false;
		} // IsBlack()

		private void Window_Loaded( object sender, RoutedEventArgs e )
		{
			int key = FIRST_KEY;

			// Get a textual-representation of the current key
			string get_note() 
			{
				// Sequence from C: CCDDEFFGGAAB...
				string note = "CCDDEFFGGAAB"[key % 12].ToString();
				if ( IsBlack( key ) ) {
					note += "#";
				}
				note += (key / 12 - 1).ToString();
				return note;
			} // local get_note()


			void add_white( double x, double y ) {
				Rectangle r = new Rectangle();
				r.Fill = Brushes.White;
				r.Stroke = Brushes.Black;
				r.StrokeThickness = 2;
				r.Width = WHITE_WIDTH;
				r.Height = WHITE_HEIGHT;
				r.ToolTip = get_note();
				// Key numbers are handed out in creation order, so the calls below must follow
				// chromatic order C, C#, D, D#, E, F ...
				r.Tag = key++;

				Canvas.SetLeft( r, x );
				Canvas.SetTop( r, y );
				// White keys sit below black ones so the overlapping black keys take the mouse
				// clicks.
				Panel.SetZIndex( r, -1 );
				r.MouseDown += Piano_MouseDown;
				r.MouseUp += Piano_MouseUp;
				r.MouseLeave += Piano_MouseLeave;
				Keys.Children.Add( r );
			} // add_white()

			void add_black( double x, double y ) {
				Rectangle r = new Rectangle();
				r.Fill = Brushes.Black;
				r.Stroke = Brushes.Black;
				r.StrokeThickness = 2;
				r.Width = BLACK_WIDTH;
				r.Height = BLACK_HEIGHT;
				r.ToolTip = get_note();
				r.Tag = key++;

				Canvas.SetLeft( r, x );
				Canvas.SetTop( r, y );
				Panel.SetZIndex( r, 1 );
				r.MouseDown += Piano_MouseDown;
				r.MouseUp += Piano_MouseUp;
				r.MouseLeave += Piano_MouseLeave;
				Keys.Children.Add( r );
			} // add_black()

			
			// x and y coordinates for building the piano keyboard.
			double x = 0;
			double y = 0;
			int ix;

			// Start with three octaves
			for ( int i = 0; i < NUM_OCTAVES; i++ ) {
				// c
				add_white( x, y );
				// Black key straddles the boundary: right edge of this white key minus half its
				// own width.
				add_black( x + WHITE_WIDTH - (BLACK_WIDTH / 2), y );
				x += WHITE_WIDTH;
				// d
				add_white( x, y );
				add_black( x + WHITE_WIDTH - (BLACK_WIDTH / 2), y );
				x += WHITE_WIDTH;
				// e
				add_white( x, y );
				x += WHITE_WIDTH;
				// F
				add_white( x, y );
				add_black( x + WHITE_WIDTH - (BLACK_WIDTH / 2), y );
				x += WHITE_WIDTH;
				// g
				add_white( x, y );
				add_black( x + WHITE_WIDTH - (BLACK_WIDTH / 2), y );
				x += WHITE_WIDTH;
				// a
				add_white( x, y );
				add_black( x + WHITE_WIDTH - (BLACK_WIDTH / 2), y );
				x += WHITE_WIDTH;
				// b
				add_white( x, y );
				x += WHITE_WIDTH;
			} // for ( int i = 0; i < 3; i++ )
			
			PitchBend.Value = 0;
			// 8192 is the centre of the 14-bit pitch-bend range, so this sends no bend.
			Midi.PitchBend( 8192 );
			ModulationWheel.Value = 0;
			Midi.ModulationWheel( 0 );

			ComboBoxItem ch;
			/*	The drop-down list as we curently have it is a bit user-unfriendly: 
				channels are numbered from 0 in the MIDI standard (most hardware this 
				software is likely to control only has 16 channels, numbered 0-15) but 
				from 1 in everyday usage. The same applies to MIDI Program Changes, 
				although not to the MIDI standard. Sigh... */
			for ( ix = 1; ix <= 16; ix++ ) 
			{
				ch = new ComboBoxItem();
				ch.Content = @"MIDI channel #" + Convert.ToString( ix );
				Channel.Items.Add( ch );
			} // for( int ix = 1; ix <= 16; ix++ )
			// The stored default counts 0 as "all channels" and 1..16 as channels; this list has
			// no "all" entry, so 0 falls back to the first channel.
			ix = Bleep_o_tron.Properties.Settings.Default.DefaultChannel - 1;
			if ( ix < 0 ) ix = 0;
			Channel.SelectedIndex = ix;
			Midi.SetChannel( ix );

			// Index 0 is "Current patch", so programs 1..64 sit at their own number here, unlike
			// the defaults dialog.
			for ( ix = 0; ix <= 64; ix++ )
			{
				ch = new ComboBoxItem();
				if ( ix == 0 )
				{
					ch.Content = @"Current patch";
				}
				else
				{
					ch.Content = @"MIDI program #" + Convert.ToString( ix );
				}
				Program.Items.Add( ch );
			}
			Program.SelectedIndex = 0;

			Volume.Value = ( double )Bleep_o_tron.Properties.Settings.Default.DefaultVolume;
			Midi.SendMessage( Midi.MESSAGE.SET_VOLUME, -1, 0, 0, (ushort)Volume.Value, 0 );

			// Key handlers ignore input until the keyboard and controls above exist.
			this.loaded = true;
		} // Window_Loaded()


		private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			centreTimer.Stop();
			// Resend the patch so whatever program change the piano made is replaced by the edited
			// patch.
			parent.CurrentPatch.Send( );
			parent.PianoKeyboard = null;
		} // Window_Closing()


		public void PianoKeyPressed( int key )
		{
			// Every child of Keys is assumed to be a Rectangle with an int Tag.
			foreach ( Rectangle r in Keys.Children ) {
				if ( (int)r.Tag == key ) {
					r.Fill = Brushes.Yellow;
				}
			} // foreach()
		} // PianoKeyPressed()


		public void PianoKeyReleased( int key )
		{
			foreach ( Rectangle r in Keys.Children ) {
				if ( (int)r.Tag == key ) {
					r.Fill = IsBlack( key ) ? Brushes.Black : Brushes.White;
				}
			} // foreach()
		} // PianoKeyReleased()


		private void Piano_MouseDown( object sender, MouseButtonEventArgs e )
		{
			Rectangle r = (Rectangle)sender;
			r.Fill = Brushes.Yellow;
			Midi.NoteOn( (int)r.Tag );

			mouse_key = true;
		} // Piano_MouseDown()


		private void Piano_MouseUp( object sender, MouseButtonEventArgs e )
		{
			Rectangle r = ( Rectangle )sender;
			r.Fill = IsBlack( (int)r.Tag ) ? Brushes.Black : Brushes.White;
			Midi.NoteOff( (int)r.Tag );

			mouse_key = false;
		} // Piano_MouseUp()


		private void Piano_MouseLeave( object sender, MouseEventArgs e )
		{
			if ( mouse_key == false ) {
				return;
			}

			Rectangle r = ( Rectangle )sender;
			r.Fill = IsBlack( (int)r.Tag ) ? Brushes.Black : Brushes.White;
			Midi.NoteOff( (int)r.Tag );

			mouse_key = false;
		} // Piano_MouseLeave()


		private void Window_KeyDown( object sender, KeyEventArgs e )
		{
			if ( !loaded ) {
				return;
			}

			// Marking every key handled stops the window's own handling, which is why Alt-F4 is
			// redone below.
			e.Handled = true;

			// Handle Alt-F4 because we're doing this.
			if ( Keyboard.IsKeyDown( Key.F4 ) ) {
				if ( Keyboard.IsKeyDown( Key.LeftAlt ) || Keyboard.IsKeyDown( Key.RightAlt ) ) {
					Close();
					return;
				}
			} // Alt-F4
			
			// Handle all keys getting stuck
			if ( e.Key == Key.Escape ) {
				Midi.AllNotesOff();
				return;
			}

			// Ignore repeated KeyDown events.
			if ( lastKey != null && lastKey == e.Key ) {
				return;
			} else {
				lastKey = e.Key;
			}

			// Keys not in the map just fall through without sounding.
			try {
				int midiKey = keymap[e.Key];
				this.PianoKeyPressed( midiKey );
				Midi.NoteOn( midiKey );
			} catch ( KeyNotFoundException ) {
			}
		} // Window_KeyDown()


		private void Window_KeyUp( object sender, KeyEventArgs e )
		{
			if ( !loaded ) {
				return;
			}

			try {
				int midiKey = keymap[e.Key];
				this.PianoKeyReleased( midiKey );
				Midi.NoteOff( midiKey );
			} catch ( KeyNotFoundException ) {
			}
			
			// Cleared only when the last pressed key is released, so a still-held other key's
			// repeat does not send a second note-on.
			if ( lastKey == e.Key ) {
				lastKey = null;
			}

			e.Handled = true;
		} // Window_KeyUp()


		private void PitchBend_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
		{
			// Slider range -1..1 maps to 1..16383 around centre 8192; e.g. 0.5 gives 12287.
			Midi.PitchBend( (ushort)(8192 + PitchBend.Value * 8191) );
		} // PitchBend_ValueChanged()


		private void ModulationWheel_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
		{
			// Slider range 0..1 maps to the full 14-bit range 0..16383.
			Midi.ModulationWheel( (ushort)(ModulationWheel.Value * 16383) );
		} // ModulationWheel_ValueChanged()


		private void Program_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// current patch is index 0, actual programs start at 1
			if ( Program.SelectedIndex == 0 ) 
			{
				parent.CurrentPatch.Send( );
			} 
			else 
			{
				// List index 1 means program #1, which is sent as 0-based program 0.
				Midi.ProgramChange( Program.SelectedIndex - 1 );
			}
		} // Program_SelectionChanged()


		private void Channel_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// The list has no "all channels" entry, so index 0 is channel #1.
			Midi.SetChannel( Channel.SelectedIndex );
		} // Channel_SelectionChanged()


		private void Volume_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
		{
			Volume.ToolTip = Volume.Value;
			Midi.SendMessage( Midi.MESSAGE.SET_VOLUME, -1, 0, 0, (ushort)Volume.Value, 0 );
		} // Volume_ValueChanged()


		private void centreTimer_Tick( object sender, EventArgs e )
		{
			/* Don't lock the slider if the left button is down - if we move the slider
			   the thumb vanishes and it's really hard to find, so the user doesn't
			   expect that action. If this tick happens while the pitch and mod wheels
			   are being manipulated, it will just be put off a while longer. */
			if ( Mouse.LeftButton == MouseButtonState.Pressed ) return;

			// Pitch Bend lock to centre (i.e. no bend)
			if ( PitchBend.Value != 0 ) {
				// Assigning the value also raises ValueChanged, which sends the same centre bend
				// again.
				PitchBend.Value = 0;		// so it shows in the thumb
				Midi.PitchBend( 8192 );
			}
		} // centreTimer_Tick()

	} // class Piano
} // namespace Bleep_o_tron
