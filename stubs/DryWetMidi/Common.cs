// Stand-in for the Melanchall.DryWetMidi package, which this machine's NuGet source does not
// serve. It holds only the members the editor calls.
using System;

namespace Melanchall.DryWetMidi.Common
{
    /// <summary>
    /// A MIDI channel number, 0 to 15.
    /// </summary>
    public struct FourBitNumber
    {
        private readonly byte value;

        private FourBitNumber(byte value)
        {
            if (value > 15)
                throw new ArgumentOutOfRangeException(nameof(value), value, "A four-bit number is 0 to 15.");
            this.value = value;
        }

        public static explicit operator FourBitNumber(byte value) => new FourBitNumber(value);

        public static implicit operator byte(FourBitNumber number) => number.value;

        public override string ToString() => value.ToString();
    }

    /// <summary>
    /// A MIDI data value, 0 to 127.
    /// </summary>
    public struct SevenBitNumber
    {
        private readonly byte value;

        private SevenBitNumber(byte value)
        {
            if (value > 127)
                throw new ArgumentOutOfRangeException(nameof(value), value, "A seven-bit number is 0 to 127.");
            this.value = value;
        }

        public static explicit operator SevenBitNumber(byte value) => new SevenBitNumber(value);

        public static implicit operator byte(SevenBitNumber number) => number.value;

        public override string ToString() => value.ToString();
    }
}
