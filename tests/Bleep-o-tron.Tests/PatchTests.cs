/*
 * Tests for the synth's patch model: new and preset values, XML save and load, envelope setup and
 * timing, and the flag helpers on envelopes and voices. Each test instance takes its own temp file
 * path from a fresh Guid, which the XML tests write to and read back, and Dispose deletes it once
 * the test ends. AssertSame is the shared deep comparison behind the round-trip and preset checks:
 * it walks both voices, their two timbres, each timbre's three LFOs and three envelopes, the
 * flanger and the delay.
 */
using System;
using System.IO;
using Xunit;

namespace Bleep_o_tron.Tests
{
    public class PatchTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".patch");

        /// <summary>
        /// File.Delete does not throw when the file is absent, so tests that never wrote the file
        /// still clean up without error.
        /// </summary>
        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// Writes the XML to the test's temp file and returns LoadXml's verdict, so each call
        /// replaces the previous contents.
        /// </summary>
        private bool Load(Patch patch, string xml)
        {
            File.WriteAllText(file, xml);
            return patch.LoadXml(file);
        }

        /// <summary>
        /// Each group of fields is compared as one tuple, so a mismatch reports every value in that
        /// group at once rather than only the first that differs.
        /// </summary>
        private static void AssertSame(Patch expected, Patch actual)
        {
            Voice a = expected.voice, b = actual.voice;
            Assert.Equal(
                (a.Flags, a.KeyboardVel, a.KeyboardSplit, a.Transpose, a.Retrigger, a.OscSynch, a.RingMod, a.Portamento),
                (b.Flags, b.KeyboardVel, b.KeyboardSplit, b.Transpose, b.Retrigger, b.OscSynch, b.RingMod, b.Portamento));
            // Two timbres, each holding three LFOs and three envelopes, indexed in step by i.
            for (int t = 0; t < 2; t++)
            {
                Timbre x = a.Timbres[t], y = b.Timbres[t];
                Assert.Equal((x.Waveform, x.Mute, x.Gain, x.Offset, x.Detune), (y.Waveform, y.Mute, y.Gain, y.Offset, y.Detune));
                for (int i = 0; i < 3; i++)
                {
                    LFO l = x.LFOs[i], m = y.LFOs[i];
                    Assert.Equal((l.Flags, l.Waveform, l.Amplitude, l.Frequency), (m.Flags, m.Waveform, m.Amplitude, m.Frequency));
                    ADSR e = x.ADSRs[i], f = y.ADSRs[i];
                    Assert.Equal((e.Flags, e.BaseLevel, e.AttackLevel, e.DecayLevel, e.SustainLevel),
                                 (f.Flags, f.BaseLevel, f.AttackLevel, f.DecayLevel, f.SustainLevel));
                    Assert.Equal((e.AttackPeriod, e.DecayPeriod, e.SustainPeriod, e.ReleasePeriod),
                                 (f.AttackPeriod, f.DecayPeriod, f.SustainPeriod, f.ReleasePeriod));
                }
            }
            Flanger p = a.flanger, q = b.flanger;
            Assert.Equal((p.Flags, p.Waveform, p.Base, p.Amplitude, p.Frequency, p.DryWet),
                         (q.Flags, q.Waveform, q.Base, q.Amplitude, q.Frequency, q.DryWet));
            // The delay is read from the patch itself, while the flanger is read from the voice.
            Assert.Equal((expected.delay.Period, expected.delay.DryWet, expected.delay.Feedback),
                         (actual.delay.Period, actual.delay.DryWet, actual.delay.Feedback));
        }

        [Fact]
        public void NewPatch_HasTheResetDefaults()
        {
            var patch = new Patch();

            Assert.Equal(0, patch.voice.Flags);
            Assert.Equal(24576, patch.voice.Timbres[1].Gain);
            ADSR amplitude = patch.voice.Timbres[0].ADSRs[(int)ADSR.TYPE.AMPLITUDE];
            Assert.Equal((0, 32768, 28672, 28672), (amplitude.BaseLevel, amplitude.AttackLevel, amplitude.DecayLevel, amplitude.SustainLevel));
            Assert.Equal((50, 50, 4800, 100), (amplitude.AttackPeriod, amplitude.DecayPeriod, amplitude.SustainPeriod, amplitude.ReleasePeriod));
            Assert.Equal(16384, patch.delay.DryWet);
            Assert.Equal(67, patch.voice.flanger.Base);
        }

        [Fact]
        public void SaveAndLoad_GiveBackEveryPresetWhole()
        {
            // Every preset from 1 to NUM_PRESETS is saved to the same file, overwriting the last,
            // then loaded into a new Patch and compared field by field.
            for (int n = 1; n <= Patch.NUM_PRESETS; n++)
            {
                var saved = new Patch();
                saved.Preset(n);
                saved.SaveXml(file);

                var loaded = new Patch();
                Assert.True(loaded.LoadXml(file));
                AssertSame(saved, loaded);
            }
        }

        [Fact]
        public void Preset_SetsItsSoundAndNothingOfTheLast()
        {
            var patch = new Patch();
            patch.Preset(23);

            Assert.Equal((18, 28606, 29855), (patch.delay.Period, patch.delay.DryWet, patch.delay.Feedback));
            Flanger flanger = patch.voice.flanger;
            Assert.Equal((1, 0, 55, 214, 460, 16384), (flanger.Flags, flanger.Waveform, flanger.Base, flanger.Amplitude, flanger.Frequency, flanger.DryWet));
            LFO lfo = patch.voice.Timbres[0].LFOs[(int)LFO.TYPE.FREQUENCY];
            Assert.True(lfo.IsEnable());
            Assert.Equal((4, 32768, 2026), (lfo.Waveform, lfo.Amplitude, lfo.Frequency));
            Assert.True(patch.voice.Timbres[1].ADSRs[(int)ADSR.TYPE.FILTER].IsHold());

            // Preset 1 on a patch that held preset 23 must equal preset 1 on a new patch, so a
            // preset leaves none of the earlier sound behind.
            var fresh = new Patch();
            fresh.Preset(1);
            patch.Preset(1);
            AssertSame(fresh, patch);

            // Numbers outside 1 to NUM_PRESETS are expected to leave the patch equal to a new
            // Patch; that holds both below the range and just above it.
            patch.Preset(0);
            AssertSame(new Patch(), patch);
            patch.Preset(23);
            patch.Preset(Patch.NUM_PRESETS + 1);
            AssertSame(new Patch(), patch);
        }

        private const string Header = "<Patch Target=\"Bleep-o-tron\" Version=\"1.0\">\n";

        [Fact]
        public void LoadXml_RefusesAnotherTargetOrVersionAndAnEmptyRoot()
        {
            var patch = new Patch();

            // Each case fails on one point only: the target, the version, or a root with no
            // children. A missing file is expected to throw rather than return false.
            Assert.False(Load(patch, "<Patch Target=\"Other\" Version=\"1.0\">\n<Delay/>\n</Patch>"));
            Assert.False(Load(patch, "<Patch Target=\"Bleep-o-tron\" Version=\"2.0\">\n<Delay/>\n</Patch>"));
            Assert.False(Load(patch, "<Patch Target=\"Bleep-o-tron\" Version=\"1.0\"/>"));
            Assert.Throws<FileNotFoundException>(() => patch.LoadXml(file + ".missing"));
        }

        [Fact]
        public void LoadXml_ReadsBadNumbersAsZero()
        {
            var patch = new Patch();

            // The load still succeeds overall. Each value here (200, "loud", -5, 70000, an empty
            // element, "x") is expected to read as 0.
            Assert.True(Load(patch, Header +
                "<Voice Index=\"0\"><Transpose>200</Transpose><Timbre Index=\"1\"><Gain>loud</Gain>" +
                "<ADSR Type=\"Pitch\"><AttackLevel>-5</AttackLevel></ADSR></Timbre>" +
                "<Flanger><Base>70000</Base></Flanger></Voice>" +
                "<Delay><Period></Period><DryWet>x</DryWet></Delay></Patch>"));

            Assert.Equal(0, patch.voice.Transpose);
            Assert.Equal(0, patch.voice.Timbres[1].Gain);
            // The "Pitch" envelope in the XML is expected to land in the FREQUENCY slot.
            Assert.Equal(0, patch.voice.Timbres[1].ADSRs[(int)ADSR.TYPE.FREQUENCY].AttackLevel);
            Assert.Equal(0, patch.voice.flanger.Base);
            Assert.Equal((0, 0), (patch.delay.Period, patch.delay.DryWet));
            // Timbre 0 is absent from the XML, so it keeps its default gain; elements that are not
            // present leave their fields alone.
            Assert.Equal(24576, patch.voice.Timbres[0].Gain);
        }

        [Fact]
        public void LoadXml_SkipsOtherVoicesAndUnknownTypes()
        {
            var patch = new Patch();

            // Voice 1 and a voice with no Index are ignored, so Flags stays 0. An LFO typed
            // "Volume" and one with no Type set nothing, and the test expects the filter
            // envelope's BaseLevel to stay 0.
            Assert.True(Load(patch, Header +
                "<Voice Index=\"1\"><Flags>2</Flags></Voice>" +
                "<Voice><Flags>4</Flags></Voice>" +
                "<Voice Index=\"0\"><Timbre Index=\"0\">" +
                "<LFO Type=\"Volume\"><Flags>1</Flags></LFO><LFO><Flags>1</Flags></LFO>" +
                "<ADSR Type=\"Filter\"><BaseLevel>5</BaseLevel></ADSR>" +
                "<LFO Type=\"Modulation\"><Amplitude>99</Amplitude></LFO>" +
                "</Timbre></Voice></Patch>"));

            Assert.Equal(0, patch.voice.Flags);
            Timbre timbre = patch.voice.Timbres[0];
            Assert.All(timbre.LFOs, lfo => Assert.Equal(0, lfo.Flags));
            Assert.Equal(0, timbre.ADSRs[(int)ADSR.TYPE.FILTER].BaseLevel);
            // The "Modulation" LFO is expected to fill the FILTER slot.
            Assert.Equal(99, timbre.LFOs[(int)LFO.TYPE.FILTER].Amplitude);
        }

        [Fact]
        public void Envelope_SetFillsDefaultsAndTimesAddUp()
        {
            var adsr = new ADSR();
            // Arguments run type, flags, base level, attack, decay and sustain levels, then
            // attack, decay, sustain and release periods. 65535 stands for "use the default": the
            // levels become GroupLevel 16384, the attack period 500 and the sustain period 3500.
            adsr.Set(ADSR.TYPE.FREQUENCY, 1, 100, 65535, 200, 65535, 65535, 1000, 65535, 2000);

            Assert.Equal((100, 16384, 200, 16384), (adsr.BaseLevel, adsr.AttackLevel, adsr.DecayLevel, adsr.SustainLevel));
            Assert.Equal((500, 1000, 3500, 2000), (adsr.AttackPeriod, adsr.DecayPeriod, adsr.SustainPeriod, adsr.ReleasePeriod));
            Assert.Equal(16384, adsr.GroupLevel);

            adsr.GetTimes();
            // GetTimes yields start times that add up the periods: attack at 0, decay at
            // 0+500=500, sustain at 500+1000=1500, release at 1500+3500=5000, and the end at
            // 5000+2000=7000.
            Assert.Equal((0, 500, 1500, 5000, 7000), (adsr.AttackTime, adsr.DecayTime, adsr.SustainTime, adsr.ReleaseTime, adsr.Time));

            var copy = new ADSR();
            copy.Reset(ADSR.TYPE.AMPLITUDE);
            adsr.Copy(copy);
            Assert.Equal((100, 2000), (copy.BaseLevel, copy.ReleasePeriod));
            // Copy carries levels and periods across, but the test expects the target's GroupLevel
            // to stay 0.
            Assert.Equal(0, copy.GroupLevel);
        }

        [Fact]
        public void Envelope_HoldTouchesOnlyItsBit()
        {
            // Flags 6 is binary 110, so setting and clearing hold toggles only bit 0: 6 becomes 7,
            // then 6 again.
            var adsr = new ADSR { Flags = 6 };

            adsr.SetHold(true);
            Assert.True(adsr.IsHold());
            Assert.Equal(7, adsr.Flags);
            adsr.SetHold(false);
            Assert.False(adsr.IsHold());
            Assert.Equal(6, adsr.Flags);
        }

        [Fact]
        public void Voice_ModesClearEachOtherAndEnableTouchesOnlyItsBit()
        {
            var voice = new Voice();

            voice.SetMonophonic();
            Assert.True(voice.IsMonophonic());
            voice.SetPolyphonic();
            Assert.True(voice.IsPolyphonic());
            Assert.False(voice.IsMonophonic());
            voice.SetMonophonic();
            Assert.False(voice.IsPolyphonic());

            voice.SetEnable(true);
            // After SetMonophonic, enabling gives 3 and disabling gives 2, so enable is bit 0 and
            // monophonic is bit 1.
            Assert.Equal(3, voice.Flags);
            voice.SetEnable(false);
            Assert.False(voice.IsEnable());
            Assert.Equal(2, voice.Flags);
        }
    }
}
