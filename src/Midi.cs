/*
 * Wraps one MIDI input and one MIDI output device, both chosen by name from user settings, for the
 * main window. Outgoing calls either build channel messages on the current channel or pack synth
 * parameter changes into a nine-byte system-exclusive message, and all of them go out through the
 * output device, whose sent-event handler posts a text description back to the window. Incoming
 * events are logged, optionally forced to full velocity, passed straight to the output and
 * mirrored on the on-screen piano. Initialise(MainWindow) has to run before any handler fires,
 * because every UI update goes through the stored window's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Devices;
using Bleep_o_tron.Properties;

namespace Bleep_o_tron
{
    public static class Midi
    {
        /// <summary>
        /// Each member's position is its wire code, since SendMessage writes (byte)message as the
        /// second sysex byte: SET_LFO_ENABLE is 0 and STORE_USER is 36, so inserting or reordering
        /// members changes what the receiving device sees.
        /// </summary>
        public enum MESSAGE
        {
            SET_LFO_ENABLE,
            SET_LFO_WAVE,
            SET_LFO_AMP,
            SET_LFO_FREQ,
            SET_LFO_DELAY,
            SET_ADSR_BASE,
            SET_ADSR_ATTACK,
            SET_ADSR_DECAY,
            SET_ADSR_SUSTAIN,
            SET_ADSR_RELEASE,
            SET_ADSR_HOLD,
            SET_TIMBRE_WAVE,
            SET_TIMBRE_MUTE,
            SET_TIMBRE_GAIN,
            SET_TIMBRE_OFFSET,
            SET_TIMBRE_DETUNE,
            SET_FLANGER_ENABLE,
            SET_FLANGER_WAVE,
            SET_FLANGER_BASE,
            SET_FLANGER_AMP,
            SET_FLANGER_FREQ,
            SET_FLANGER_DRYWET,
            SET_MONOPHONIC,
            SET_POLYPHONIC,
            SET_KEYBOARD_VEL,
            SET_KEYBOARD_SPLIT,
            SET_TRANSPOSE,
            SET_RETRIGGER,
            SET_OSC_SYNCH,
            SET_RING_MOD,
            SET_PORTAMENTO,
            SET_DELAY_PERIOD,
            SET_DELAY_DRYWET,
            SET_DELAY_FEEDBACK,
            SET_VOLUME,
            STORE_DEFAULTS,
            STORE_USER
        }

        const byte SYSEX_ID = 0x7D;
        const byte EOX = 0xF7;

        /// <summary>
        /// Receives log lines and piano-key updates; it is set only by Initialise(MainWindow).
        /// </summary>
        static MainWindow parent;
        /// <summary>
        /// Null when no device is open; every sender checks MidiOutput and returns quietly if it is
        /// null.
        /// </summary>
        static InputDevice MidiInput = null;
        static OutputDevice MidiOutput = null;
        /// <summary>
        /// Zero-based channel stamped on each channel message built here; events forwarded from the
        /// input keep their own channel.
        /// </summary>
        static FourBitNumber MidiChannel = (FourBitNumber)0;
        const int SYSEX_LEN = 9;
        /// <summary>
        /// Reused by every SendMessage call: eight data bytes plus the trailing EOX fill exactly
        /// SYSEX_LEN.
        /// </summary>
        static byte[] buffer = new byte[SYSEX_LEN];

        public static void Initialise(MainWindow parent)
        {
            Midi.parent = parent;
            Initialise();
        }

        /// <summary>
        /// Disposes the old devices before reopening from the saved names, so the same device can
        /// be opened again after the dialog changes the settings. An empty name, which is the
        /// settings default, fails silently; any other name that cannot be opened shows an error
        /// and leaves that side null.
        /// </summary>
        public static void Initialise()
        {
            if (MidiInput != null)
                MidiInput.Dispose();

            try
            {
                MidiInput = InputDevice.GetByName(Settings.Default.InputDevice);
                MidiInput.RaiseMidiTimeCodeReceived = false;
                MidiInput.EventReceived += OnEventReceived;
            }
            catch (ArgumentException)
            {
                if (Settings.Default.InputDevice != "")
                    MessageBox.Show("Unable to open MIDI device", "MIDI Input Device", MessageBoxButton.OK, MessageBoxImage.Error);
                MidiInput = null;
            }

            if (MidiOutput != null)
                MidiOutput.Dispose();

            try
            {
                MidiOutput = OutputDevice.GetByName(Settings.Default.OutputDevice);
                MidiOutput.EventSent += OnEventSent;
                MidiOutput.PrepareForEventsSending();
            }
            catch (ArgumentException)
            {
                if (Settings.Default.OutputDevice != "")
                    MessageBox.Show("Unable to open MIDI device", "MIDI Output Device", MessageBoxButton.OK, MessageBoxImage.Error);
                MidiOutput = null;
            }

            // Listening starts only after the output side is settled, because OnEventReceived
            // forwards to MidiOutput and drops everything while it is null.
            if (MidiInput != null)
                MidiInput.StartEventsListening();
        }

        public static void SetChannel(int channel)
        {
            MidiChannel = (FourBitNumber)(byte)channel;
        }

        /// <summary>
        /// Feeds the eight bits of b into crc, least significant first. XORing 0x18 before the
        /// right shift and then setting bit 7 on carry gives the same result as shifting right and
        /// XORing 0x8C whenever the low bit was 1.
        /// </summary>
        private static void calc_crc(ref byte crc, byte b)
        {
            for (int i = 0; i < 8; ++i)
            {
                crc ^= (byte)(b & 1);

                bool carry = (crc & 1) == 1;
                if (carry)
                    crc ^= 0x18;  // 0x0c<<1
                crc = (byte)((crc >> 1 & 0x7F) | (carry ? 0x80 : 0));

                b >>= 1;
            }
        }

        /// <summary>
        /// Disposed-device and null-argument failures are dropped without notice, while device
        /// errors open a message box, one per failed send.
        /// </summary>
        private static void SendEvent(MidiEvent evnt)
        {
            if (MidiOutput == null)
                return;

            try
            {
                MidiOutput.SendEvent(evnt);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            catch (MidiDeviceException ex)
            {
                MessageBox.Show(ex.Message, "MIDI Output", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Packs a parameter change into a sysex body with no channel: ID, message code, a selector
        /// byte, then two 16-bit arguments split so every byte stays below 0x80.
        /// </summary>
        public static void SendMessage(MESSAGE message, int voice, int timbre, int type, ushort arg1 = 0, ushort arg2 = 0)
        {
            if (MidiOutput == null)
                return;

            int len = 0;

            buffer[len++] = SYSEX_ID;
            buffer[len++] = (byte)message;

            // Voice takes bits 4-6, timbre bits 2-3 and type bits 0-1; out-of-range values are
            // masked rather than rejected, so voice 9, timbre 1, type 2 gives 16 + 4 + 2 = 0x16.
            buffer[len++] = (byte)(((voice & 7) << 4) + ((timbre & 3) << 2) + (type & 3));

            // Each argument goes out as bits 15-9, then bits 8-2, and the low two bits of both
            // share the final data byte; arg1 = 0xFFFF gives 0x7F, 0x7F and adds 0x0C to that
            // byte.
            buffer[len++] = (byte)((arg1 >> 9) & 0x7F);
            buffer[len++] = (byte)((arg1 >> 2) & 0x7F);
            buffer[len++] = (byte)((arg2 >> 9) & 0x7F);
            buffer[len++] = (byte)((arg2 >> 2) & 0x7F);
            buffer[len++] = (byte)(((arg1 & 3) << 2) + (arg2 & 3));

            byte crc = 0;
            for (int i = 0; i < len; ++i)
                calc_crc(ref crc, buffer[i]);

            // Closes the message with end-of-exclusive; len reaches 9 here, matching SYSEX_LEN.
            buffer[len++] = EOX;

            SendEvent(new NormalSysExEvent(buffer));
        }

        public static void NoteOn(int note)
        {
            if (MidiOutput == null)
                return;

            SendEvent(new NoteOnEvent((SevenBitNumber)(byte)note, (SevenBitNumber)127) { Channel = MidiChannel });
        }

        public static void NoteOff(int note)
        {
            if (MidiOutput == null)
                return;

            SendEvent(new NoteOffEvent((SevenBitNumber)(byte)note, (SevenBitNumber)0) { Channel = MidiChannel });
        }

        public static void ProgramChange(int program)
        {
            if (MidiOutput == null)
                return;

            SendEvent(new ProgramChangeEvent((SevenBitNumber)(byte)program) { Channel = MidiChannel });
        }

        public static void PitchBend(ushort pitch)
        {
            if (MidiOutput == null)
                return;

            SendEvent(new PitchBendEvent(pitch) { Channel = MidiChannel });
        }

        /// <summary>
        /// Sends a 14-bit value as controller 1 (upper seven bits) followed by controller 33 (lower
        /// seven bits), with anything above bit 13 masked off; 8192 gives 64 and then 0.
        /// </summary>
        public static void ModulationWheel(ushort modulation)
        {
            if (MidiOutput == null)
                return;

            SevenBitNumber msb = (SevenBitNumber)(byte)((modulation >> 7) & 0x7F);
            SevenBitNumber lsb = (SevenBitNumber)(byte)((modulation >> 0) & 0x7F);

            SendEvent(new ControlChangeEvent((SevenBitNumber)1, msb) { Channel = MidiChannel });
            SendEvent(new ControlChangeEvent((SevenBitNumber)33, lsb) { Channel = MidiChannel });
        }

        public static void AllNotesOff()
        {
            if (MidiOutput == null)
                return;

            SendEvent(new ControlChangeEvent((SevenBitNumber)123, (SevenBitNumber)0) { Channel = MidiChannel });
        }

        public static void AllSoundOff()
        {
            if (MidiOutput == null)
                return;

            SendEvent(new ControlChangeEvent((SevenBitNumber)120, (SevenBitNumber)0) { Channel = MidiChannel });
        }

        public static void Reset()
        {
            if (MidiOutput == null)
                return;

            SendEvent(new ResetEvent());
        }

        /// <summary>
        /// Each delegate and wrapper pair lets Dispatcher.BeginInvoke queue a typed one-argument
        /// call without waiting, so device handlers reach the window only through its dispatcher.
        /// </summary>
        delegate void MidiRx_delegate(string description);
        static MidiRx_delegate midiRx_delegate = new MidiRx_delegate(midiRx);
        static void midiRx(string description)
        {
            parent.MidiRx(description);
        }

        delegate void MidiTx_delegate(string description);
        static MidiTx_delegate midiTx_delegate = new MidiTx_delegate(midiTx);
        static void midiTx(string description)
        {
            parent.MidiTx(description);
        }

        delegate void PianoKeyPressed_delegate(int key);
        static PianoKeyPressed_delegate pianoKeyPressed_delegate = new PianoKeyPressed_delegate(pianoKeyPressed);
        static void pianoKeyPressed(int key)
        {
            parent.PianoKeyboard.PianoKeyPressed(key);
        }

        delegate void PianoKeyReleased_delegate(int key);
        static PianoKeyReleased_delegate pianoKeyReleased_delegate = new PianoKeyReleased_delegate(pianoKeyReleased);
        static void pianoKeyReleased(int key)
        {
            parent.PianoKeyboard.PianoKeyReleased(key);
        }

        /// <summary>
        /// t picks the letter from the twelve-character table, the five black-key positions add
        /// '#', and the octave is note/12 - 1, so 60 gives C4, 61 gives C#4 and 0 gives C-1.
        /// </summary>
        static string get_note(int note)
        {
            int t = note % 12;
            string s = "CCDDEFFGGAAB"[t].ToString();

            switch(t)
            {
                case 1:
                case 3:
                case 6:
                case 8:
                case 10:
                    s += "#";
                    break;
            }

            s += ((note / 12) - 1).ToString();
            return s;
        }

        /// <summary>
        /// Gives the event type name, with note and velocity added for note-on and note-off, for
        /// example NoteOn C4/100.
        /// </summary>
        static string get_description(MidiEvent evnt)
        {
            MidiEventType status = evnt.EventType;

            string description = status.ToString();
            if (status == MidiEventType.NoteOn)
            {
                SevenBitNumber note = (evnt as NoteOnEvent).NoteNumber;
                SevenBitNumber velocity = (evnt as NoteOnEvent).Velocity;

                description += " " + get_note(note) + "/" + velocity.ToString();
            }
            else if (status == MidiEventType.NoteOff)
            {
                SevenBitNumber note = (evnt as NoteOffEvent).NoteNumber;
                SevenBitNumber velocity = (evnt as NoteOffEvent).Velocity;

                description += " " + get_note(note) + "/" + velocity.ToString();
            }

            return description;
        }

        /// <summary>
        /// With no output open it returns before logging, so the event is neither shown nor
        /// forwarded. The description is built before the velocity override, so the log shows the
        /// velocity as received.
        /// </summary>
        private static void OnEventReceived(object sender, MidiEventReceivedEventArgs e)
        {
            if (MidiOutput == null)
                return;

            MidiEventType status = e.Event.EventType;

            parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, midiRx_delegate, get_description(e.Event));

            if (Settings.Default.OverrideVelocity)
            {
                // A zero velocity is left alone so that it still releases the piano key below.
                if (status == MidiEventType.NoteOn && (byte)(e.Event as NoteOnEvent).Velocity != 0)
                    (e.Event as NoteOnEvent).Velocity = (SevenBitNumber)127;
            }

            try
            {
                // Sent directly rather than through SendEvent, so any failure here is swallowed
                // without a message box.
                MidiOutput.SendEvent(e.Event);
            }
            catch (Exception)
            {
                // do nothing
            }

            // Mirroring on the keyboard is skipped when it is null, but forwarding has already
            // happened by this point.
            if (parent.PianoKeyboard == null)
                return;

            // Lights the played key on the piano window; a note-on with velocity 0 clears it.
            if (status == MidiEventType.NoteOn && (byte)(e.Event as NoteOnEvent).Velocity != 0)
                parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, pianoKeyPressed_delegate, (int)(e.Event as NoteOnEvent).NoteNumber);
            else if (status == MidiEventType.NoteOn)
                parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, pianoKeyReleased_delegate, (int)(e.Event as NoteOnEvent).NoteNumber);
            else if (status == MidiEventType.NoteOff)
                parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, pianoKeyReleased_delegate, (int)(e.Event as NoteOffEvent).NoteNumber);
        }

        /// <summary>
        /// Logs each event the output reports as sent, whether it is a parameter sysex, a channel
        /// message or forwarded input.
        /// </summary>
        private static void OnEventSent(object sender, MidiEventSentEventArgs e)
        {
            parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, midiTx_delegate, get_description(e.Event));

        }
    } // class Midi
}
