using System;
using System.Windows;
using System.Windows.Controls;

namespace Bleep_o_tron
{
	/// <summary>
	/// Interaction logic for defaults.xaml
	/// </summary>
	public partial class DefaultsDialog : Window
	{
		public DefaultsDialog()
		{
			InitializeComponent();
		}

		private void Window_Loaded( object sender, RoutedEventArgs e ) 
		{
			ComboBoxItem ch;

			/*	The drop-down list as we curently have it is a bit user-unfriendly: 
				channels are numbered from 0 in the MIDI standard (most hardware this 
				software is likely to control only has 16 channels, numbered 0-15) but 
				from 1 in everyday usage. The same applies to MIDI Program Changes, 
				although not to the MIDI standard. Sigh... */
			for ( int ix = 0; ix <= 16; ix++ ) 
			{
				ch = new ComboBoxItem();
				if ( ix == 0 ) 
				{
					ch.Content = @"all MIDI channels";
				} 
				else 
				{
					ch.Content = @"MIDI channel #" + Convert.ToString( ix );
				} // if ( ix == 0 )
				Channel.Items.Add( ch );
			} // for ( int ix = 0; ix <= 16; ix++ )
			// Index 0 is "all MIDI channels" and 1..16 are the channels, so the stored setting is
			// used directly as the index.
			Channel.SelectedIndex = Bleep_o_tron.Properties.Settings.Default.DefaultChannel;

			for ( int ix = 1; ix <= 64; ix++ )
			{
				ch = new ComboBoxItem();
				ch.Content = @"MIDI program #" + Convert.ToString( ix );
				Program.Items.Add( ch );
			}
			// Program items start at #1 in list slot 0, so the stored 1-based program is shifted
			// down by one.
			Program.SelectedIndex = Bleep_o_tron.Properties.Settings.Default.DefaultProgram - 1;

			Volume.Value = ( double )Bleep_o_tron.Properties.Settings.Default.DefaultVolume;
			Volume.ToolTip = Volume.Value;
		} // Window_Loaded()


		private void Volume_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
		{
			Volume.ToolTip = Volume.Value;
		} // Volume_ValueChanged()


		private void okButton_Click( object sender, RoutedEventArgs e ) 
		{
			if ( MessageBox.Show( @"Store defaults in Bleep-o-tron ?", @"Defaults", 
				MessageBoxButton.OKCancel, MessageBoxImage.Question ) != MessageBoxResult.OK ) 
			{
				return;
			}

			/*	NOTE: Taking Channel.SelectedIndex works here because, sadly, it was 
				indexed from 0. */
			Bleep_o_tron.Properties.Settings.Default.DefaultChannel = Channel.SelectedIndex;
			Bleep_o_tron.Properties.Settings.Default.DefaultProgram = Program.SelectedIndex + 1;
			Bleep_o_tron.Properties.Settings.Default.DefaultVolume = ( int )Volume.Value;
			Bleep_o_tron.Properties.Settings.Default.Save();

			// Channel can be "MIDI on all channels" or a specific channel from 1..16
			ushort send = ( ushort )( Channel.SelectedIndex << 8 );
			// Master volume ranges from 0..127
			send += ( ushort )( Volume.Value );
			// The program is sent 0-based while the setting above keeps it 1-based.
			Midi.SendMessage( Midi.MESSAGE.STORE_DEFAULTS, 0, 0, 0, send, ( ushort )Program.SelectedIndex );

			// Setting DialogResult also closes the window; Cancel leaves settings and device
			// untouched.
			this.DialogResult = true; // makes base class close the window as OK
		} // okButton_Click()

	} // class DefaultsDialog
} // namespace Bleep_o_tron
