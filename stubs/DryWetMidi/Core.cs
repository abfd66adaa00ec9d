// Stand-in for the Melanchall.DryWetMidi package, which this machine's NuGet source does not
// serve. It holds only the events the editor builds and reads; each keeps the values it is given.
using Melanchall.DryWetMidi.Common;

namespace Melanchall.DryWetMidi.Core
{
    public enum MidiEventType
    {
        NoteOn,
        NoteOff,
        ControlChange,
        ProgramChange,
        PitchBend,
        NormalSysEx,
        Reset
    }

    public abstract class MidiEvent
    {
        protected MidiEvent(MidiEventType eventType)
        {
            EventType = eventType;
        }

        public MidiEventType EventType { get; }
    }

    public abstract class ChannelEvent : MidiEvent
    {
        protected ChannelEvent(MidiEventType eventType) : base(eventType)
        {
        }

        public FourBitNumber Channel { get; set; }
    }

    public abstract class NoteEvent : ChannelEvent
    {
        protected NoteEvent(MidiEventType eventType, SevenBitNumber noteNumber, SevenBitNumber velocity) : base(eventType)
        {
            NoteNumber = noteNumber;
            Velocity = velocity;
        }

        public SevenBitNumber NoteNumber { get; set; }
        public SevenBitNumber Velocity { get; set; }
    }

    public sealed class NoteOnEvent : NoteEvent
    {
        public NoteOnEvent(SevenBitNumber noteNumber, SevenBitNumber velocity) : base(MidiEventType.NoteOn, noteNumber, velocity)
        {
        }
    }

    public sealed class NoteOffEvent : NoteEvent
    {
        public NoteOffEvent(SevenBitNumber noteNumber, SevenBitNumber velocity) : base(MidiEventType.NoteOff, noteNumber, velocity)
        {
        }
    }

    public sealed class ControlChangeEvent : ChannelEvent
    {
        public ControlChangeEvent(SevenBitNumber controlNumber, SevenBitNumber controlValue) : base(MidiEventType.ControlChange)
        {
            ControlNumber = controlNumber;
            ControlValue = controlValue;
        }

        public SevenBitNumber ControlNumber { get; }
        public SevenBitNumber ControlValue { get; }
    }

    public sealed class ProgramChangeEvent : ChannelEvent
    {
        public ProgramChangeEvent(SevenBitNumber programNumber) : base(MidiEventType.ProgramChange)
        {
            ProgramNumber = programNumber;
        }

        public SevenBitNumber ProgramNumber { get; }
    }

    public sealed class PitchBendEvent : ChannelEvent
    {
        /// <summary>
        /// This stub stores any ushort as the pitch value, whereas the library's PitchBendEvent
        /// throws ArgumentOutOfRangeException for values above 16383, the largest fourteen-bit
        /// value.
        /// </summary>
        public PitchBendEvent(ushort pitchValue) : base(MidiEventType.PitchBend)
        {
            PitchValue = pitchValue;
        }

        public ushort PitchValue { get; }
    }

    /// <summary>
    /// A system exclusive message; the data follows the opening 0xF0 and ends with 0xF7.
    /// </summary>
    public sealed class NormalSysExEvent : MidiEvent
    {
        public NormalSysExEvent(byte[] data) : base(MidiEventType.NormalSysEx)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    public sealed class ResetEvent : MidiEvent
    {
        public ResetEvent() : base(MidiEventType.Reset)
        {
        }
    }
}
