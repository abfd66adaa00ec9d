// Stand-in for the Melanchall.DryWetMidi package, which this machine's NuGet source does not
// serve. The devices stand for the machine's MIDI ports, which are not rebuilt here: this
// machine has none, so GetAll lists none and GetByName finds none.
using System;
using System.Collections.Generic;
using System.Linq;
using Melanchall.DryWetMidi.Core;

namespace Melanchall.DryWetMidi.Devices
{
    public sealed class MidiEventReceivedEventArgs : EventArgs
    {
        public MidiEventReceivedEventArgs(MidiEvent midiEvent)
        {
            Event = midiEvent;
        }

        public MidiEvent Event { get; }
    }

    public sealed class MidiEventSentEventArgs : EventArgs
    {
        public MidiEventSentEventArgs(MidiEvent midiEvent)
        {
            Event = midiEvent;
        }

        public MidiEvent Event { get; }
    }

    public sealed class MidiDeviceException : Exception
    {
    }

    /// <summary>
    /// The names of the machine's MIDI ports: none here.
    /// </summary>
    internal static class Ports
    {
        public static readonly string[] Inputs = new string[0];
        public static readonly string[] Outputs = new string[0];

        public static string Find(IEnumerable<string> names, string name)
        {
            if (!names.Contains(name))
                throw new ArgumentException("There is no MIDI device named '" + name + "'.", nameof(name));
            return name;
        }
    }

    public sealed class InputDevice : IDisposable
    {
        private InputDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool RaiseMidiTimeCodeReceived { get; set; } = true;

        // Raised by a port; with no ports it never is.
#pragma warning disable CS0067
        public event EventHandler<MidiEventReceivedEventArgs> EventReceived;
#pragma warning restore CS0067

        public static IEnumerable<InputDevice> GetAll() => Ports.Inputs.Select(name => new InputDevice(name)).ToList();

        public static InputDevice GetByName(string name) => new InputDevice(Ports.Find(Ports.Inputs, name));

        /// <summary>
        /// A port would raise EventReceived from here on; with no ports, nothing arrives.
        /// </summary>
        public void StartEventsListening()
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class OutputDevice : IDisposable
    {
        private bool disposed;

        private OutputDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public event EventHandler<MidiEventSentEventArgs> EventSent;

        public static IEnumerable<OutputDevice> GetAll() => Ports.Outputs.Select(name => new OutputDevice(name)).ToList();

        public static OutputDevice GetByName(string name) => new OutputDevice(Ports.Find(Ports.Outputs, name));

        public void PrepareForEventsSending()
        {
        }

        public void SendEvent(MidiEvent midiEvent)
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(OutputDevice));
            if (midiEvent == null)
                throw new ArgumentNullException(nameof(midiEvent));
            EventSent?.Invoke(this, new MidiEventSentEventArgs(midiEvent));
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
