/*
 * Holds one synthesizer patch as a Voice plus a Delay, and moves it between XML files, forty
 * built-in presets and MIDI messages. The constructor, LoadXml and Preset all call Reset before
 * anything else, so each starts from the same defaults and overrides only what it names. SaveXml
 * and LoadXml read and write a root Patch element that carries Target and Version attributes and
 * hands each child element to voice or delay. Preset and LoadXml change only the in-memory state,
 * and Send is what transmits it. Store sends a single STORE_USER message built from a slot number.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace Bleep_o_tron
{
    public class Patch
    {
        /// <summary>
        /// SaveXml writes this as the root's Target attribute. LoadXml rejects a file whose Target
        /// attribute holds any other text, compared exactly and case-sensitively.
        /// </summary>
        private const string TARGET = "Bleep-o-tron";
        /// <summary>
        /// The comparison in LoadXml is plain string equality, so "1.00" or "1.0 " is rejected even
        /// though it reads as the same number. Changing this value makes every file saved earlier
        /// fail to load.
        /// </summary>
        private const string VERSION = "1.0";

        /// <summary>
        /// Neither field is reassigned inside this class. Reset, Preset and LoadXml modify the
        /// existing Voice and Delay objects in place.
        /// </summary>
        public Voice voice = new Voice();
        public Delay delay = new Delay();

        /// <summary>
        /// Preset's switch has cases exactly for 1 through NUM_PRESETS. NUM_PROGRAMS adds the 24
        /// user slots, for 64 in all.
        /// </summary>
        public const int NUM_PRESETS = 40;
        public const int NUM_USER = 24;
        public const int NUM_PROGRAMS = NUM_PRESETS + NUM_USER;

        public Patch()
        {
            // Because Reset runs here, a new Patch already holds the same baseline that every
            // preset and every load starts from.
            Reset();
        }

        public void SaveXml(string filename)
        {
            // The document is built entirely in memory and written in one call at the end, so a
            // failure while building leaves any existing file untouched.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Patch");
            // This runs while the root has no children, so it only sets whitespace ahead of the
            // voice and delay elements. LoadXml turns off PreserveWhitespace, so whitespace-only
            // text between elements does not become nodes when the file is read back.
            root.InnerXml = root.InnerXml + "\n";
            doc.AppendChild(root);

            // These two attributes are what LoadXml checks before reading any child.
            XmlAttribute attribute = doc.CreateAttribute("Target");
            attribute.Value = TARGET;
            root.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("Version");
            attribute.Value = VERSION;
            root.Attributes.Append(attribute);

            // Voice is written before Delay. LoadXml dispatches on element name, so it does not
            // depend on that order. LoadXml only passes on a Voice element whose Index attribute
            // parses to 0 or fails to parse, so the voice element written here must meet that rule
            // to load back.
            voice.SaveXml(1, doc, root, 0);
            delay.SaveXml(1, doc, root);
            // XmlDocument.Save overwrites an existing file of that name, and I/O errors reach the
            // caller as exceptions.
            doc.Save(filename);
        }

        /// <summary>
        /// Returns false when the file is rejected and true when it is accepted. Exceptions from
        /// doc.Load, such as a missing file or malformed XML, are not caught and propagate.
        /// </summary>
        public bool LoadXml(string filename)
        {
            // Reset comes before the file is even opened, so after a false return or an exception
            // the patch is at its defaults or partly loaded, never still holding its previous
            // settings.
            Reset();
            XmlDocument doc = new XmlDocument() { PreserveWhitespace = false };
            doc.Load(filename);
            // The document's first node is taken as the root without checking its name. If that
            // node has no children, for example an empty Patch element, loading stops with false.
            XmlNode root = doc.FirstChild;
            if (!root.HasChildNodes)
                return false;

            // Each attribute is checked only if it is present, so a file with neither Target nor
            // Version passes. Any other attribute name is ignored. The first mismatch returns
            // false at once.
            foreach (XmlAttribute attribute in root.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Target":
                        if (attribute.InnerText != TARGET)
                            return false;
                        break;
                    case "Version":
                        if (attribute.InnerText != VERSION)
                            return false;
                        break;
                }
            }

            // Children are visited in document order. Elements other than Voice and Delay are
            // skipped. Each Delay element is passed to delay.LoadXml, so a file with two Delay
            // elements loads both in turn.
            foreach (XmlNode node in root.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Voice":
                        // index stays null when the element has no Index attribute. Since null ==
                        // 0 is false for int?, such a Voice element is ignored.
                        int? index = null;
                        foreach (XmlAttribute attribute in node.Attributes)
                        {
                            if (attribute.Name == "Index")
                            {
                                try
                                {
                                    // "0" gives 0 and the element is loaded. "2" gives 2 and the
                                    // element is skipped.
                                    index = int.Parse(attribute.InnerText);
                                }
                                catch (Exception)
                                {
                                    // Text that is not an integer, such as "x" or an empty string,
                                    // lands here, and so does a number too large for int. Either
                                    // way it is treated as index 0 and the element is loaded.
                                    index = 0;
                                }
                            }
                        }
                        // Only index 0 reaches voice.LoadXml. If several Voice elements qualify,
                        // each is passed in turn.
                        if (index == 0)
                            voice.LoadXml(node.ChildNodes);
                        break;
                    case "Delay":
                        delay.LoadXml(node.ChildNodes);
                        break;
                }
            }
            // True only means the file was accepted. Any part whose element was absent keeps the
            // values Reset gave it.
            return true;
        }

        public void Reset()
        {
            // voice is reset before delay, the same order used in Send and SaveXml.
            voice.Reset();
            delay.Reset();
        }

        public void Send()
        {
            // The -1 is passed to voice.Send unchanged. Voice data goes out before delay data.
            voice.Send(-1);
            delay.Send();
        }

        public void Store(int n)
        {
            // n is 1-based and the message carries n - 1, so slot 1 sends 0 and slot NUM_USER (24)
            // sends 23. There is no range check. In C#'s default unchecked context, n = 0 gives
            // -1, which the ushort cast turns into 65535.
            Midi.SendMessage(Midi.MESSAGE.STORE_USER, -1, 0, 0, (ushort)(n - 1), 0);
        }

        /// <summary>
        /// Fills voice and delay with one of the built-in settings, chosen by n from 1 to
        /// NUM_PRESETS.
        /// </summary>
        public void Preset(int n)
        {
            // Each case sets only some parts. Every envelope, LFO, flanger or delay a case leaves
            // out keeps its Reset value, so changing Reset changes those presets too.
            Reset();
            // There is no default case, so any n outside 1..40 leaves the patch exactly as Reset
            // made it, with no error. In every case, ADSRs[0] is set with AMPLITUDE, ADSRs[1] with
            // FREQUENCY and ADSRs[2] with FILTER.
            switch (n)
            {
                // Both timbres get amplitude and filter envelopes. The two filter envelopes differ
                // only where one uses 24576 and the other 20480.
                case 1:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(0, 0, 32768, 0, 0);
                    voice.Timbres[1].Set(0, 0, 16384, 12, 0);
                    // Numbers written with a leading zero, such as 0300 or 016384, are plain
                    // decimals, because C# has no octal literals. So 0300 is three hundred.
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 32768, 32768, 0, 0, 0, 0300);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 32768, 32768, 0, 0, 0, 0300);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 12288, 24576, 24576, 24576, 0, 0, 000, 0300); 
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 12288, 20480, 20480, 20480, 0, 0, 000, 0300);
                    break;
                // Only Timbres[0] receives envelopes here. Timbres[1] keeps whatever Reset gave
                // its ADSRs.
                case 2:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(1, 0, 32768, 0, 0);
                    voice.Timbres[1].Set(0, 1, 24576, 0, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 016384, 8192, 0, 100, 400, 100);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 32768, 16384, 8192, 0, 100, 400, 100);
                    break;
                // Presets 12, 13, 19 and 32 repeat this amplitude envelope and both filter
                // envelopes unchanged, and preset 17 repeats only the amplitude one. NUM_USER
                // supplies its value, 24, as the fourth argument of Timbres[1].Set, so editing
                // that constant alters this preset, as well as 11, 12 and 17.
                case 3:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(7, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(1, 0, 24576, NUM_USER, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 22528, 22528, 22528, 22528, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 12288, 12288, 12288, 12288, 65535, 65535, 65535, 65535);
                    voice.Timbres[0].LFOs[1].Set(1, 5, 512, 2048);
                    voice.Timbres[1].LFOs[1].Set(1, 5, 1280, 2048);
                    voice.flanger.Set(1, 0, 68, 18, 1280, 8192);
                    break;
                // Unlike preset 3, the amplitude envelopes here use 65535 for every numeric
                // argument, and both timbres share one filter envelope.
                case 4:
                    voice.Set(2, 1, 0, 0, 0, 0, 0, 1);
                    voice.Timbres[0].Set(7, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(5, 0, 24576, 0, -19);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 012288, 32768, 32768, 32768, 2000, 0, 1000, 2000);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 012288, 32768, 32768, 32768, 2000, 0, 1000, 2000);
                    break;
                // The two timbres are identical except for the last Set argument (0 against 10).
                // Their envelopes and LFOs[1] settings are shared.
                case 5:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(0, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(0, 0, 24576, 0, 10);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 022528, 22528, 500, 2500, 500, 1500);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 022528, 22528, 500, 2500, 500, 1500);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 25856, 29952, 25856, 25856, 500, 1500, 1500, 1500);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 25856, 29952, 25856, 25856, 500, 1500, 1500, 1500);
                    voice.Timbres[0].LFOs[1].Set(1, 2, 512, 2048);
                    voice.Timbres[1].LFOs[1].Set(1, 2, 512, 2048);
                    break;
                // No amplitude envelope is set, so ADSRs[0] keeps its reset values. SetHold(true)
                // is applied to both timbres, as in many later presets.
                case 6:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(0, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(0, 0, 24576, 4, 0);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 32768, 32768, 32768, 0, 0, 4900, 100);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 32768, 32768, 32768, 0, 0, 4900, 100);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    break;
                // Only Timbres[0] gets a filter envelope. Presets 20 and 37 start from the same
                // two timbre Set calls, with 37 raising the third argument of Timbres[1].
                // voice.Set in both of those has -1 as its fourth argument.
                case 7:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(3, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(0, 0, 24576, -12, 0);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 012288, 12288, 12288, 0, 0, 4900, 100);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.flanger.Set(1, 2, 38, 150, 512, 16384);
                    break;
                // Presets 8, 9 and 16 use the same amplitude envelope and set voice.Set's seventh
                // argument to 1. Presets 8 and 9 also share their filter envelopes and differ only
                // in the timbre Set calls.
                case 8:
                    voice.Set(0, 1, 0, 0, 0, 0, 1, 0);
                    voice.Timbres[0].Set(5, 0, 26164, 0, 0);
                    voice.Timbres[1].Set(2, 0, 26164, 12, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 00000, 0, 0, 1500, 0, 1500);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 00000, 0, 0, 1500, 0, 1500);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 22528, 012288, 12288, 0, 1500, 0, 1500);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 22528, 012288, 12288, 0, 1500, 0, 1500);
                    break;
                case 9:
                    voice.Set(0, 1, 0, 0, 0, 0, 1, 0);
                    voice.Timbres[0].Set(1, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(0, 0, 24576, 17, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 00000, 0, 0, 1500, 0, 1500);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 00000, 0, 0, 1500, 0, 1500);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 22528, 012288, 12288, 0, 1500, 0, 1500);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 22528, 012288, 12288, 0, 1500, 0, 1500);
                    break;
                // Uses the same envelope timings as presets 8 and 9. The filter's first level is
                // 12288 instead of 0, and voice.Set's first argument is 2.
                case 10:
                    voice.Set(2, 1, 0, 0, 0, 0, 1, 0);
                    voice.Timbres[0].Set(31, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(29, 0, 24576, 17, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 00000, 0, 0, 1500, 0, 1500);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 00000, 0, 0, 1500, 0, 1500);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 012288, 22528, 012288, 12288, 0, 1500, 0, 1500);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 012288, 22528, 012288, 12288, 0, 1500, 0, 1500);
                    break;
                // No envelope is set at all. The timbres differ in their third and fourth Set
                // arguments, and only Timbres[0].LFOs[0] is configured.
                case 11:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(0, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(0, 0, 8192, NUM_USER, 0);
                    voice.Timbres[0].LFOs[0].Set(1, 0, 24576, 2048);
                    break;
                // The envelopes match preset 3. The flanger also matches, except its fifth
                // argument is 1168 instead of 1280.
                case 12:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(8, 0, 20480, 0, 0);
                    voice.Timbres[1].Set(13, 0, 24576, NUM_USER, 3);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 22528, 22528, 22528, 22528, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 12288, 12288, 12288, 12288, 65535, 65535, 65535, 65535);
                    voice.flanger.Set(1, 0, 68, 18, 1168, 8192);
                    break;
                // Uses the same envelopes as preset 3. voice.Set's sixth argument is 1,
                // Timbres[0].Set's second argument is 1, and the flanger's last argument is 16384
                // instead of 8192.
                case 13:
                    voice.Set(0, 1, 0, 0, 0, 1, 0, 0);
                    voice.Timbres[0].Set(9, 1, 24576, 0, 0);
                    voice.Timbres[1].Set(32, 0, 24576, -11, -9);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 22528, 22528, 22528, 22528, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 12288, 12288, 12288, 12288, 65535, 65535, 65535, 65535);
                    voice.flanger.Set(1, 0, 68, 18, 1280, 16384);
                    break;
                // The amplitude and filter envelopes share the timing arguments 50, 100, 4750,
                // 100. voice.Set's third argument is 1, which preset 40 also uses.
                case 14:
                    voice.Set(0, 1, 1, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(8, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(2, 0, 24576, 0, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 16384, 8192, 50, 100, 4750, 100);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 16384, 8192, 50, 100, 4750, 100);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 0, 24576, 24576, 24576, 50, 100, 4750, 100);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 0, 24576, 24576, 24576, 50, 100, 4750, 100);
                    break;
                // Both timbres are set identically, and all four envelopes carry the same numbers,
                // differing only in their type.
                case 15:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(6, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(6, 0, 24576, 0, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 0, 0, 100, 100, 0, 100);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 0, 0, 100, 100, 0, 100);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 32768, 0, 0, 100, 100, 0, 100);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 32768, 0, 0, 100, 100, 0, 100);
                    break;
                // The amplitude envelope is the one from preset 8. The two filter envelopes differ
                // only in two arguments (23658 against 8585 and 370 against 263).
                case 16:
                    voice.Set(0, 1, 0, 0, 0, 0, 1, 0);
                    voice.Timbres[0].Set(7, 0, 26164, 0, 0);
                    voice.Timbres[1].Set(29, 0, 26164, 12, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 00000, 0, 0, 1500, 0, 1500);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 00000, 0, 0, 1500, 0, 1500);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 032768, 23658, 6400, 0, 370, 1227, 1500);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 032768, 8585, 6400, 0, 263, 1227, 1500);
                    voice.Timbres[0].LFOs[0].Set(1, 1, 15447, 727);
                    voice.Timbres[1].LFOs[0].Set(1, 1, 15447, 727);
                    break;
                // This preset sets ADSRs[1] as FREQUENCY on both timbres. Each filter envelope
                // repeats a single number four times (3779 and 26716), followed by 65535 four
                // times.
                case 17:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(6, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(1, 0, 24576, NUM_USER, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[0].ADSRs[1].Set(ADSR.TYPE.FREQUENCY, 1, 16384, 16384, 16384, 16384, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[1].Set(ADSR.TYPE.FREQUENCY, 1, 16384, 16384, 16384, 16384, 65535, 65535, 65535, 65535);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 3779, 3779, 3779, 3779, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 26716, 26716, 26716, 26716, 65535, 65535, 65535, 65535);
                    break;
                // Only filter envelopes are set, identical for both timbres. The two LFOs[2] calls
                // differ only in their second argument (0 against 2).
                case 18:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(4, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(4, 0, 24576, 0, 0);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 1376, 32768, 16012, 16231, 103, 160, 4174, 563);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 1376, 32768, 16012, 16231, 103, 160, 4174, 563);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[2].Set(1, 0, 2825, 489);
                    voice.Timbres[1].LFOs[2].Set(1, 2, 2825, 489);
                    break;
                // Uses the same envelopes as preset 3. voice.Set's fourth argument is 1, and
                // Timbres[1].Set ends with -24, -13 after a third argument of 28672, a combination
                // preset 32 repeats.
                case 19:
                    voice.Set(0, 1, 0, 1, 0, 0, 0, 0);
                    voice.Timbres[0].Set(9, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(26, 0, 28672, -24, -13);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 22528, 22528, 22528, 22528, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 12288, 12288, 12288, 12288, 65535, 65535, 65535, 65535);
                    break;
                // Both filter envelopes use 32768 four times and then 65535 four times after their
                // first numeric argument.
                case 20:
                    voice.Set(0, 1, 0, -1, 0, 0, 0, 0);
                    voice.Timbres[0].Set(3, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(0, 0, 24576, -12, 0);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 32768, 32768, 32768, 32768, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 32768, 32768, 32768, 32768, 65535, 65535, 65535, 65535);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    break;
                // Timbres[1].Set differs from Timbres[0] in its third (20216) and fourth (7)
                // arguments. The amplitude and filter envelopes are identical for both timbres.
                case 21:
                    voice.Set(2, 1, 0, -1, 0, 0, 0, 0);
                    voice.Timbres[0].Set(2, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(2, 0, 20216, 7, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 028672, 28672, 50, 50, 4800, 100);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 028672, 28672, 50, 50, 4800, 100);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 0, 27590, 019070, 16449, 410, 1186, 2284, 1063);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 0, 27590, 019070, 16449, 410, 1186, 2284, 1063);
                    break;
                // Presets 22 and 25 give the timbres identical Set calls. This one adds LFOs[0] on
                // both timbres, with different last arguments (1117 and 727), and uses its own
                // filter envelopes.
                case 22:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(21, 0, 24717, 0, 0);
                    voice.Timbres[1].Set(22, 0, 24576, -7, -5);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 0, 32768, 6619, 32768, 50, 200, 107, 190);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 0, 32768, 6619, 32768, 50, 200, 107, 190);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[0].Set(3, 0, 32768, 1117);
                    voice.Timbres[1].LFOs[0].Set(3, 0, 32768, 727);
                    break;
                // The first preset to call delay.Set. Only presets 23, 24, 27, 28, 30, 32, 38 and
                // 40 call it, so the other 32 keep the delay as Reset left it. Only Timbres[0]
                // gets LFO settings here.
                case 23:
                    voice.Set(2, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(28, 0, 22722, 0, 0);
                    voice.Timbres[1].Set(0, 1, 24576, 0, 0);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[1].Set(1, 4, 32768, 2026);
                    voice.Timbres[0].LFOs[2].Set(1, 0, 05305, 2417);
                    voice.flanger.Set(1, 0, 55, 214, 460, 16384);
                    delay.Set(18, 28606, 29855);
                    break;
                // LFOs[1] and LFOs[2] are set identically on both timbres. Between the timbres,
                // only the numbers in the filter envelopes differ.
                case 24:
                    voice.Set(2, 1, 0, -1, 0, 0, 0, 0);
                    voice.Timbres[0].Set(2, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(16, 0, 24576, 0, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 032768, 32768, 0, 0, 4900, 100);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 032768, 32768, 0, 0, 4900, 100);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 7492, 7492, 7492, 7492, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 13391, 13391, 13391, 13391, 65535, 65535, 65535, 65535);
                    voice.Timbres[0].LFOs[1].Set(1, 1, 4213, 488);
                    voice.Timbres[1].LFOs[1].Set(1, 1, 4213, 488);
                    voice.Timbres[0].LFOs[2].Set(1, 0, 25711, 612);
                    voice.Timbres[1].LFOs[2].Set(1, 0, 25711, 612);
                    delay.Set(124, 5010, 24862);
                    break;
                // Uses preset 22's timbre Set calls, with voice.Set's first argument changed to 2.
                // It has no LFO and uses different filter envelope values.
                case 25:
                    voice.Set(2, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(21, 0, 24717, 0, 0);
                    voice.Timbres[1].Set(22, 0, 24576, -7, -5);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 32768, 28672, 28672, 50, 50, 4800, 100);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 32768, 28672, 28672, 50, 50, 4800, 100);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    break;
                // No envelope is set. The two LFOs[2] calls differ only in their last two
                // arguments.
                case 26:
                    voice.Set(0, 1, 0, -1, 0, 0, 0, 0);
                    voice.Timbres[0].Set(33, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(25, 0, 24576, 0, 0);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[2].Set(1, 4, 25711, 706);
                    voice.Timbres[1].LFOs[2].Set(1, 4, 24740, 511);
                    break;
                // voice.Set's sixth argument is 1, as in presets 13 and 32. Each timbre gets its
                // own LFOs[1] and LFOs[2] values, and delay.Set receives 27636 as both its second
                // and third arguments.
                case 27:
                    voice.Set(2, 1, 0, -1, 0, 1, 0, 0);
                    voice.Timbres[0].Set(23, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(14, 0, 24576, 0, 0);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[1].Set(1, 1, 4069, 851);
                    voice.Timbres[1].LFOs[1].Set(1, 2, 2791, 727);
                    voice.Timbres[0].LFOs[2].Set(1, 1, 7403, 272);
                    voice.Timbres[1].LFOs[2].Set(1, 1, 6709, 337);
                    delay.Set(6, 27636, 27636);
                    break;
                // The only preset whose voice.Set has 1 as both its seventh and eighth arguments.
                // The two filter envelopes differ only in the level they repeat.
                case 28:
                    voice.Set(2, 1, 0, 0, 0, 0, 1, 1);
                    voice.Timbres[0].Set(7, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(2, 0, 24576, 0, 0);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 11643, 11643, 11643, 11643, 500, 500, 3500, 500);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 25624, 25624, 25624, 25624, 500, 500, 3500, 500);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[2].Set(1, 0, 5877, 402);
                    voice.Timbres[1].LFOs[2].Set(1, 0, 5738, 359);
                    delay.Set(150, 25278, 32768);
                    break;
                // The timbres use different LFO slots: Timbres[0] sets LFOs[0] and LFOs[1], and
                // Timbres[1] sets only LFOs[2].
                case 29:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(28, 0, 18432, 0, 0);
                    voice.Timbres[1].Set(32, 0, 24576, 0, 0);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[0].Set(1, 1, 32768, 1024);
                    voice.Timbres[0].LFOs[1].Set(1, 1, 8192, 512);
                    voice.Timbres[1].LFOs[2].Set(1, 3, 32768, 512);
                    voice.flanger.Set(1, 0, 55, 214, 136, 8192);
                    break;
                // Only Timbres[0] gets a FREQUENCY envelope and an LFO. The two amplitude
                // envelopes differ only in their last argument (1943 against 1250).
                case 30:
                    voice.Set(2, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(2, 0, 18892, 0, 0);
                    voice.Timbres[1].Set(36, 0, 11477, 0, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 032768, 32768, 0, 0, 0, 1943);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 0, 0, 32768, 032768, 32768, 0, 0, 0, 1250);
                    voice.Timbres[0].ADSRs[1].Set(ADSR.TYPE.FREQUENCY, 0, 0, 20480, 20480, 20480, 0, 0, 0, 1943);
                    voice.Timbres[0].LFOs[1].Set(1, 3, 27237, 1377);
                    delay.Set(20, 25815, 30410);
                    break;
                // NUM_USER is the first argument of Timbres[1].Set, so the constant's value 24
                // feeds straight into this preset. Preset 38 does the same for Timbres[0].
                case 31:
                    voice.Set(0, 1, 0, -1, 0, 0, 0, 0);
                    voice.Timbres[0].Set(36, 0, 10240, 0, 0);
                    voice.Timbres[1].Set(NUM_USER, 0, 24576, 0, 0);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[0].Set(1, 3, 32768, 1536);
                    voice.Timbres[1].LFOs[2].Set(1, 3, 32768, 512);
                    voice.flanger.Set(1, 0, 68, 201, 8, 8192);
                    break;
                // Sets all three envelope slots on both timbres, plus LFOs and delay. voice.Set's
                // fourth argument is 2 here and in no other preset.
                case 32:
                    voice.Set(2, 1, 0, 2, 0, 1, 0, 0);
                    voice.Timbres[0].Set(10, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(1, 0, 28672, -24, -13);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 024576, 24576, 0, 100, 4700, 200);
                    voice.Timbres[0].ADSRs[1].Set(ADSR.TYPE.FREQUENCY, 1, 16384, 16384, 16384, 16384, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[1].Set(ADSR.TYPE.FREQUENCY, 1, 16384, 16384, 16384, 16384, 65535, 65535, 65535, 65535);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 22528, 22528, 22528, 22528, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 12288, 12288, 12288, 12288, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].LFOs[0].Set(1, 0, 16384, 1024);
                    voice.Timbres[0].LFOs[1].Set(1, 1, 27358, 2500);
                    voice.Timbres[1].LFOs[1].Set(1, 3, 11113, 684);
                    voice.Timbres[1].LFOs[2].Set(1, 1, 16384, 1024);
                    delay.Set(25, 26231, 10714);
                    break;
                // No filter envelope is set. All four LFO calls use 16384 as their third argument
                // and differ in the second and last.
                case 33:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(1, 0, 16384, 0, 0);
                    voice.Timbres[1].Set(2, 0, 16384, 12, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 032768, 32768, 0, 0, 4900, 100);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 032768, 32768, 0, 0, 4900, 100);
                    voice.Timbres[0].LFOs[1].Set(1, 1, 16384, 512);
                    voice.Timbres[1].LFOs[1].Set(1, 1, 16384, 2048);
                    voice.Timbres[0].LFOs[2].Set(1, 0, 16384, 1024);
                    voice.Timbres[1].LFOs[2].Set(1, 2, 16384, 32);
                    break;
                // Repeats preset 29's Timbres[0].LFOs[1] and Timbres[1].LFOs[2] calls exactly,
                // without preset 29's other LFO, flanger or timbre settings.
                case 34:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(0, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(3, 0, 24576, 0, 0);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[1].Set(1, 1, 8192, 512);
                    voice.Timbres[1].LFOs[2].Set(1, 3, 32768, 512);
                    break;
                // The frequency and filter envelopes share the timing arguments 0, 1076, 1200,
                // 1160, while the amplitude envelopes use 65535 for all four of theirs.
                case 35:
                    voice.Set(0, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(8, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(2, 0, 24576, 0, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 028672, 28672, 65535, 65535, 65535, 65535);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 028672, 28672, 65535, 65535, 65535, 65535);
                    voice.Timbres[0].ADSRs[1].Set(ADSR.TYPE.FREQUENCY, 1, 0, 26662, 0, 0, 0, 1076, 1200, 1160);
                    voice.Timbres[1].ADSRs[1].Set(ADSR.TYPE.FREQUENCY, 1, 0, 26662, 0, 0, 0, 1076, 1200, 1160);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 14701, 27809, 14701, 14701, 0, 1076, 1200, 1160);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 14701, 27809, 14701, 14701, 0, 1076, 1200, 1160);
                    voice.Timbres[0].LFOs[2].Set(1, 4, 32768, 2193);
                    voice.Timbres[1].LFOs[2].Set(1, 4, 32768, 2193);
                    break;
                // NUM_PRESETS supplies its value, 40, as the last argument of
                // Timbres[1].LFOs[2].Set. Only Timbres[0] gets a filter envelope.
                case 36:
                    voice.Set(2, 1, 0, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(3, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(28, 0, 32768, -4, 0);
                    voice.Timbres[0].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 028672, 28672, 50, 50, 4800, 100);
                    voice.Timbres[1].ADSRs[0].Set(ADSR.TYPE.AMPLITUDE, 1, 0, 32768, 028672, 28672, 50, 50, 4800, 100);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 1, 0, 12288, 12288, 12288, 0, 100, 4800, 100);
                    voice.Timbres[0].LFOs[2].Set(1, 0, 6144, 1608);
                    voice.Timbres[1].LFOs[2].Set(1, 0, 32768, NUM_PRESETS);
                    voice.flanger.Set(1, 2, 36, 210, 128, 8192);
                    break;
                // Like preset 20 but with Timbres[1].Set's third argument at 32768. Timbres[1] has
                // its own filter envelope, and a flanger is added.
                case 37:
                    voice.Set(0, 1, 0, -1, 0, 0, 0, 0);
                    voice.Timbres[0].Set(3, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(0, 0, 32768, -12, 0);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 0, 12288, 12288, 12288, 0, 0, 4900, 100);
                    voice.Timbres[1].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 24576, 24576, 24576, 24576, 500, 500, 3500, 500);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.flanger.Set(1, 3, 38, 150, 776, 16384);
                    break;
                // delay.Set receives 32768 as its second argument. Only Timbres[0] has LFO
                // settings.
                case 38:
                    voice.Set(0, 1, 0, 1, 0, 0, 0, 0);
                    voice.Timbres[0].Set(NUM_USER, 0, 20745, 0, 0);
                    voice.Timbres[1].Set(0, 1, 24576, 0, 0);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[1].Set(1, 1, 1630, 1152);
                    voice.Timbres[0].LFOs[2].Set(1, 2, 32768, 156);
                    delay.Set(129, 32768, 17232);
                    break;
                // Only Timbres[0] gets a filter envelope. Each timbre sets both LFOs[1] and
                // LFOs[2], all with different values.
                case 39:
                    voice.Set(0, 1, 0, 1, 0, 0, 1, 0);
                    voice.Timbres[0].Set(32, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(33, 0, 24576, 0, 0);
                    voice.Timbres[0].ADSRs[2].Set(ADSR.TYPE.FILTER, 0, 16449, 16449, 16449, 16449, 65535, 65535, 65535, 65535);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[1].Set(1, 1, 1681, 489);
                    voice.Timbres[1].LFOs[1].Set(1, 1, 1630, 1152);
                    voice.Timbres[0].LFOs[2].Set(1, 1, 30253, 272);
                    voice.Timbres[1].LFOs[2].Set(1, 2, 32768, 490);
                    break;
                // The highest preset number, equal to NUM_PRESETS. Both timbres share the same
                // LFOs[2] call, while their LFOs[1] calls differ only in the second argument (4
                // against 3).
                case 40:
                    voice.Set(0, 1, 1, 0, 0, 0, 0, 0);
                    voice.Timbres[0].Set(3, 0, 24576, 0, 0);
                    voice.Timbres[1].Set(7, 0, 24576, 0, 0);
                    voice.Timbres[0].SetHold(true);
                    voice.Timbres[1].SetHold(true);
                    voice.Timbres[0].LFOs[1].Set(1, 4, 8192, 1536);
                    voice.Timbres[1].LFOs[1].Set(1, 3, 8192, 1536);
                    voice.Timbres[0].LFOs[2].Set(1, 0, 28672, 128);
                    voice.Timbres[1].LFOs[2].Set(1, 0, 28672, 128);
                    delay.Set(11, 26803, 27081);
                    break;
            }
        }
    }
}
