/*
 * Lets the user pick MIDI input and output devices: it lists every device name, preselects the
 * saved ones, and on OK stores the choice and reopens the devices through Midi.Initialise.
 */
using System.Windows;
using System.Windows.Controls;
using Melanchall.DryWetMidi.Devices;
using Bleep_o_tron.Properties;

namespace Bleep_o_tron
{
	public partial class MidiDevicesDialog : Window
	{
		public MidiDevicesDialog()
		{
			InitializeComponent();

            foreach (InputDevice device in InputDevice.GetAll())
            {
                string name = device.Name;
                
                inputListBox.Items.Add(name);
                
                if(name == Settings.Default.InputDevice)
                    inputListBox.SelectedItem = name;
                
                // Only the name is kept, so each enumerated device is disposed at once; Midi opens
                // its own device by name.
                device.Dispose();
            }

            foreach (OutputDevice device in OutputDevice.GetAll())
            {
                string name = device.Name;
                
                outputListBox.Items.Add(name);
                
                if(name == Settings.Default.OutputDevice)
                    outputListBox.SelectedItem = name;

                device.Dispose();
            }
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// With no selection the previously saved name is kept rather than cleared.
			if(inputListBox.SelectedItem != null)
				Settings.Default.InputDevice = inputListBox.SelectedItem.ToString();

			if(outputListBox.SelectedItem != null)
				Settings.Default.OutputDevice = outputListBox.SelectedItem.ToString();

			Settings.Default.Save();

			// Reopening here makes the new choice take effect without a restart.
			Midi.Initialise();

			this.DialogResult = true;
		}
	}
}
