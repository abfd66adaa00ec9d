/*
 * Runs the patch editor window. Each control handler writes its value into CurrentPatch, marks the
 * patch dirty and at once sends the matching message through Midi. Envelopes are drawn on six
 * canvases as handles joined by lines. A drag edits the envelope point under the pointer and parks
 * the envelope in adsr_ until the 125 ms send timer or the mouse release sends it. Loading a
 * preset or a file, resetting or pasting goes through InitGUI to push the model back into the
 * controls; callers then send the whole patch and clear dirty. TestDirty guards every action that
 * would discard edits, and two 500 ms timers hide the MIDI in and out indicators once activity
 * stops.
 */
using Melanchall.DryWetMidi;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Bleep_o_tron
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// File name used by Save, Reload and the file dialogs. It starts as the default name and
        /// is replaced by the name picked in a dialog. It is static, so every instance of the
        /// window shares it.
        /// </summary>
        private static string PatchFilename = "bleep.patch";
        /// <summary>
        /// Empty means no file has been chosen yet. SavePatch then routes through SaveAsPatch, and
        /// Reload combines the empty directory with the file name, which gives a name relative to
        /// the current directory.
        /// </summary>
        private static string PatchDirectory = string.Empty;

        /// <summary>
        /// Routed commands bound in the constructor. Every CanExecute handler below sets true, so
        /// all of them stay available at all times.
        /// </summary>
        public static RoutedCommand NewCommand = new RoutedCommand();
        public static RoutedCommand LoadCommand = new RoutedCommand();
        public static RoutedCommand SaveCommand = new RoutedCommand();
        public static RoutedCommand ReloadCommand = new RoutedCommand();
        public static RoutedCommand PianoCommand = new RoutedCommand();
        public static RoutedCommand AllNotesOffCommand = new RoutedCommand();
        public static RoutedCommand AllSoundOffCommand = new RoutedCommand();
        public static RoutedCommand DownloadCommand = new RoutedCommand();
        public static RoutedCommand NextPresetCommand = new RoutedCommand();
        public static RoutedCommand PrevPresetCommand = new RoutedCommand();
        public static RoutedCommand KeyboardVelCommand = new RoutedCommand();

        /// <summary>
        /// Side length of each envelope handle in device-independent pixels. Update_ADSR shifts
        /// each handle by half of this so the square is centred on its point.
        /// </summary>
        private const double HANDLE_SIZE = 9.0;
        /// <summary>
        /// Extra margin around a handle that still counts as a hit, split evenly on both sides.
        /// With a 9 pixel handle the hit box is 17 pixels square, 8.5 either side of the centre.
        /// </summary>
        private const double GRAB_SIZE = 8.0;
        /// <summary>
        /// Time span that the full canvas width stands for. get_x clips longer times to the right
        /// edge, and Update_ADSR trims the periods so their sum fits within it.
        /// </summary>
        private const double ENVELOPE_MS = 5000.0;
        /// <summary>
        /// Envelope edited by the last drag and not yet sent; null when nothing is pending.
        /// MidiSendTimer_Tick sends it together with timbre_ and type_ and then clears it, so many
        /// moves within one tick produce a single send.
        /// </summary>
        private ADSR adsr_;
        private int timbre_;
        private ADSR.TYPE type_;
        /// <summary>
        /// Canvas whose handle is currently grabbed. ADSR_MouseMove ignores events from every other
        /// group box while a drag is in progress.
        /// </summary>
        private Canvas current;
        private const string WindowTitle = "Bleep-o-tron Patch Editor";
        /// <summary>
        /// Set by every edit handler. Cleared after a load, a preset change, a reset or a
        /// successful save. TestDirty reads it to decide whether to ask before edits are discarded.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// Clipboard for LFO copy and paste, created on the first copy. Paste does nothing while it
        /// is null.
        /// </summary>
        private LFO LFO_copy;
        /// <summary>
        /// Clipboard for envelope copy and paste, created on the first copy. One buffer serves all
        /// six envelopes, so a copy can be pasted into any of them.
        /// </summary>
        private ADSR ADSR_copy;
        public Piano PianoKeyboard;
        /// <summary>
        /// The in and out timers hide their indicator 500 ms after the last MIDI activity reported
        /// through MidiRx or MidiTx.
        /// </summary>
        private DispatcherTimer MidiInTimer;
        private DispatcherTimer MidiOutTimer;
        /// <summary>
        /// Throttles envelope sends during a drag; see MidiSendTimer_Tick.
        /// </summary>
        private DispatcherTimer MidiSendTimer;
        /// <summary>
        /// MIDI note number played while the C key is held down in the window.
        /// </summary>
        private const int MIDDLE_C = 60;
        /// <summary>
        /// True while the C key is down. It stops key auto-repeat from sending further note-on
        /// messages.
        /// </summary>
        private bool handled;

        public MainWindow()
        {
            // Named elements from the XAML exist only after this call, so it comes before anything
            // that touches them.
            InitializeComponent();

            // Each binding pairs a command with its execute handler and its always-true CanExecute
            // handler.
            this.CommandBindings.Add(new CommandBinding(NewCommand, NewCommandExecute, NewCommandCanExecute));
            this.CommandBindings.Add(new CommandBinding(LoadCommand, LoadCommandExecute, LoadCommandCanExecute));
            this.CommandBindings.Add(new CommandBinding(SaveCommand, SaveCommandExecute, SaveCommandCanExecute));
            this.CommandBindings.Add(new CommandBinding(ReloadCommand, ReloadCommandExecute, ReloadCommandCanExecute));
            this.CommandBindings.Add(new CommandBinding(PianoCommand, PianoCommandExecute, PianoCommandCanExecute));
            this.CommandBindings.Add(new CommandBinding(AllNotesOffCommand, AllNotesOffCommandExecute, AllNotesOffCommandCanExecute));
            this.CommandBindings.Add(new CommandBinding(AllSoundOffCommand, AllSoundOffCommandExecute, AllSoundOffCommandCanExecute));
            this.CommandBindings.Add(new CommandBinding(DownloadCommand, DownloadCommandExecute, DownloadCommandCanExecute));
            this.CommandBindings.Add(new CommandBinding(NextPresetCommand, NextPresetCommandExecute, NextPresetCommandCanExecute));
            this.CommandBindings.Add(new CommandBinding(PrevPresetCommand, PrevPresetCommandExecute, PrevPresetCommandCanExecute));
            this.CommandBindings.Add(new CommandBinding(KeyboardVelCommand, KeyboardVelCommandExecute, KeyboardVelCommandCanExecute));

            // create MIDI I/O activity indicators

            MidiInTimer = new DispatcherTimer(DispatcherPriority.Normal);
            // 500 ms is how long an indicator stays visible after the last message.
            MidiInTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            MidiInTimer.Tick += MidiInTimer_Tick;

            MidiOutTimer = new DispatcherTimer(DispatcherPriority.Normal);
            MidiOutTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            MidiOutTimer.Tick += MidiOutTimer_Tick;

            MidiSendTimer = new DispatcherTimer(DispatcherPriority.Normal);
            // 125 ms is the send period during a drag, which allows at most eight envelope sends a
            // second.
            MidiSendTimer.Interval = new TimeSpan(0, 0, 0, 0, 125);
            MidiSendTimer.Tick += MidiSendTimer_Tick;

            // Only the send timer runs from the start. The indicator timers start on activity in
            // MidiRx and MidiTx.
            MidiSendTimer.Start();
        }

        /// <summary>
        /// Sends the envelope parked by ADSR_MouseMove, if any. A DispatcherTimer ticks on the
        /// dispatcher thread, the same thread as the mouse handlers, so reading and clearing adsr_
        /// cannot interleave with a drag. ADSR_MouseUp also calls this directly to flush the final
        /// position.
        /// </summary>
        private void MidiSendTimer_Tick(object sender, EventArgs e)
        {
            // Nothing has been parked since the last send, for example when there is no drag or
            // the pointer is holding still.
            if (adsr_ == null)
                return;

            // send back ADSR if required
            adsr_.Send(-1, timbre_, type_);
            // Clearing the pending envelope means a pointer that stops moving causes no further
            // sends.
            adsr_ = null;
        }

        /// <summary>
        /// Adds ten children to an envelope canvas in a fixed order: handles at the even indices 0
        /// to 8, connecting lines at the odd indices 1 to 7, and the move-all handle at index 9.
        /// Update_ADSR and ADSR_MouseDown index these children directly. It must run once per
        /// canvas before Update_ADSR is used on it; a second call would add the children again and
        /// hook the mouse handlers twice.
        /// </summary>
        private void Draw_ADSR(Canvas canvas, ADSR adsr)
        {
            // add rectangle to current canvas

            Rectangle add_rectangle()
            {
                // Local helper that appends a blue square handle and returns it so the caller can
                // restyle it.
                Rectangle r = new Rectangle();

                r.Fill = Brushes.Blue;
                r.Width = r.Height = HANDLE_SIZE;

                // Z index 1 draws the handles above the lines, so each point stays visible where
                // segments meet.
                Panel.SetZIndex(r, 1);

                canvas.Children.Add(r);

                return r;
            }

            // add line to current canvas

            void add_line()
            {
                // Local helper that appends a one pixel black line. Its ends are set later by
                // Update_ADSR.
                Line l = new Line();

                l.Stroke = Brushes.Black;
                l.StrokeThickness = 1.0;

                canvas.Children.Add(l);
            }

            // envelope

            add_rectangle(); 								// base level
            // The order of these calls fixes the child indices, so adding or removing one shifts
            // every index that Update_ADSR and ADSR_MouseDown use.
            add_line(); 										// base -> attack
            add_rectangle(); 								// attack level & time
            add_line(); 										// attack -> decay
            add_rectangle(); 								// decay level & time
            add_line(); 										// decay -> sustain
            add_rectangle(); 								// sustain level & time
            add_line(); 										// sustain -> release
            add_rectangle(); 								// release time

            // handle mouse events

            var groupBox = ((canvas.Parent as Border).Parent as StackPanel).Parent as GroupBox;

            // The handlers sit on the whole group box rather than the canvas, so a drag keeps
            // updating while the pointer is outside the border but still inside the box.
            groupBox.MouseDown += new MouseButtonEventHandler(ADSR_MouseDown);
            groupBox.MouseMove += new MouseEventHandler(ADSR_MouseMove);
            groupBox.MouseEnter += new MouseEventHandler(ADSR_MouseEnter);
            groupBox.MouseLeave += new MouseEventHandler(ADSR_MouseLeave);
            groupBox.MouseUp += new MouseButtonEventHandler(ADSR_MouseUp);

            // move entire envelope

            Rectangle rectangle = add_rectangle();

            // The move-all handle becomes child 9. It is drawn beneath the lines and the other
            // handles and filled red to set it apart.
            Panel.SetZIndex(rectangle, -1);

            rectangle.Fill = Brushes.Red;

            // redraw

            Update_ADSR(canvas, adsr);
        }

        /// <summary>
        /// Positions the ten existing children for the given envelope. It first trims the
        /// envelope's periods so their total fits in ENVELOPE_MS. The trim writes back into the
        /// envelope itself, so a redraw can change patch data.
        /// </summary>
        private void Update_ADSR(Canvas canvas, ADSR adsr)
        {
            // set rectangle

            void set_rectangle(Rectangle rectangle, double X, double Y)
            {
                // Subtracting half the handle size centres the square on its point: a point at X =
                // 100 puts the left edge of the 9 pixel square at 95.5.
                Canvas.SetLeft(rectangle, X - HANDLE_SIZE / 2.0);
                Canvas.SetTop(rectangle, Y - HANDLE_SIZE / 2.0);
            }

            // set line

            void set_line(Line line, double X1, double Y1, double X2, double Y2)
            {
                // Sets both ends of a segment to the points of its neighbouring handles.
                line.X1 = X1;
                line.Y1 = Y1;
                line.X2 = X2;
                line.Y2 = Y2;
            }

            // set tooltip

            void set_tooltip(Rectangle rectangle, string root, ushort level, ushort period1, ushort period2)
            {
                // Builds text such as "decay: 0.50, 250ms (1250ms)". The level comes first, then
                // the segment's own period, then the second time value passed in.
                string s = root + ": ";

                // Levels are stored scaled by 32768, so a stored 16384 shows as 0.50.
                s += string.Format("{0:0.00}", level / 32768.0);

                // The base handle has no time of its own, so its tooltip shows only the level.
                if (root != "base")
                    s += string.Format(", {0:0}ms ({1:0}ms)", period1, period2);

                rectangle.ToolTip = s;
            }

            // Width and height come from the Border around the canvas, the same element the mouse
            // handlers measure pointer positions against.
            double width = (canvas.Parent as Border).Width;
            double height = (canvas.Parent as Border).Height;

            // Maps milliseconds to pixels. With a width of 200, 2500 ms gives 100, and anything
            // from 5000 ms upward gives 200.
            double get_x(double period)
            {
                if (period > ENVELOPE_MS)
                    period = ENVELOPE_MS;

                return ((period / ENVELOPE_MS) * width);
            }

            // Maps a level to pixels with zero at the bottom. With a height of 100, 16384 gives
            // 100 − 50 = 50, and 32768 gives 0, the top edge.
            double get_y(int level)
            {
                return (height - ((((double)level) / 32768.0) * height));
            }

            // ensure periods are sane

            if (adsr.AttackPeriod + adsr.DecayPeriod > ENVELOPE_MS)
            {
                // Only the first segment that overflows is shortened, and every later one is set
                // to zero. For example, attack 3000 and decay 2500 give decay 2000 with sustain
                // and release 0.
                adsr.DecayPeriod = (ushort)(ENVELOPE_MS - ((int)adsr.AttackPeriod));

                adsr.SustainPeriod = adsr.ReleasePeriod = 0;
            }
            else if (adsr.AttackPeriod + adsr.DecayPeriod + adsr.SustainPeriod > ENVELOPE_MS)
            {
                // Example: attack 1000, decay 1500 and sustain 3000 add up to 5500, so sustain
                // becomes 2500 and release 0.
                adsr.SustainPeriod = (ushort)(ENVELOPE_MS - adsr.AttackPeriod - adsr.DecayPeriod);

                adsr.ReleasePeriod = 0;
            }
            else if (adsr.AttackPeriod + adsr.DecayPeriod + adsr.SustainPeriod + adsr.ReleasePeriod > ENVELOPE_MS)
            {
                // Example: attack 1000, decay 1000, sustain 2000 and release 2000 add up to 6000,
                // so release becomes 1000 and the envelope ends exactly at 5000 ms.
                double release = ENVELOPE_MS - adsr.AttackPeriod - adsr.DecayPeriod - adsr.SustainPeriod;

                // ENVELOPE_MS - attack - decay - sustain

                adsr.ReleasePeriod = (ushort)release;
            }

            // envelope

            double base_x, base_y;
            double attack_x, attack_y;
            double decay_x, decay_y;
            double sustain_x, sustain_y;
            double release_x, release_y;

            // The base point always sits at the left edge, time zero.
            base_x = get_x(0);
            base_y = get_y(adsr.BaseLevel);

            // The child indices are the ones fixed by Draw_ADSR: even indices are handles, odd
            // indices are the lines between them.
            set_rectangle(canvas.Children[0] as Rectangle, base_x, base_y); // base level

            // ---

            attack_x = get_x(adsr.AttackPeriod);
            // Each point's x is the running sum of the periods up to it, so the periods are
            // segment lengths, not absolute times.
            attack_y = get_y(adsr.AttackLevel);

            set_line(canvas.Children[1] as Line, base_x, base_y, attack_x, attack_y); // base -> attack

            set_rectangle(canvas.Children[2] as Rectangle, attack_x, attack_y); // attack level & time

            // ---

            decay_x = get_x(adsr.AttackPeriod + adsr.DecayPeriod);
            decay_y = get_y(adsr.DecayLevel);

            set_line(canvas.Children[3] as Line, attack_x, attack_y, decay_x, decay_y); // attack -> decay

            set_rectangle(canvas.Children[4] as Rectangle, decay_x, decay_y); // decay level & time

            // ---

            sustain_x = get_x(adsr.AttackPeriod + adsr.DecayPeriod + adsr.SustainPeriod);
            sustain_y = get_y(adsr.SustainLevel);

            set_line(canvas.Children[5] as Line, decay_x, decay_y, sustain_x, sustain_y); // decay -> sustain;

            set_rectangle(canvas.Children[6] as Rectangle, sustain_x, sustain_y); // sustain level & time

            // ---

            release_x = get_x(adsr.AttackPeriod + adsr.DecayPeriod + adsr.SustainPeriod + adsr.ReleasePeriod);
            // The release point returns to BaseLevel, so the last segment always ends where the
            // envelope started.
            release_y = get_y(adsr.BaseLevel);

            set_line(canvas.Children[7] as Line, sustain_x, sustain_y, release_x, release_y); // sustain -> release

            set_rectangle(canvas.Children[8] as Rectangle, release_x, release_y); // release time

            // tooltips

            adsr.GetTimes();

            // GetTimes is called just above, after the trimming, so the times shown in parentheses
            // are read from the trimmed periods.
            set_tooltip(canvas.Children[0] as Rectangle, "base", adsr.BaseLevel, 0, 0);
            set_tooltip(canvas.Children[2] as Rectangle, "attack", adsr.AttackLevel, adsr.AttackPeriod, adsr.DecayTime);
            set_tooltip(canvas.Children[4] as Rectangle, "decay", adsr.DecayLevel, adsr.DecayPeriod, adsr.SustainTime);
            set_tooltip(canvas.Children[6] as Rectangle, "sustain", adsr.SustainLevel, adsr.SustainPeriod, adsr.ReleaseTime);
            // The release handle shows BaseLevel as its level because that is where it is drawn.
            set_tooltip(canvas.Children[8] as Rectangle, "release", adsr.BaseLevel, adsr.ReleasePeriod, adsr.Time);

            // move all

            double group_x, group_y;

            // The move-all handle always sits at the horizontal middle (2500 of 5000 ms), at the
            // height given by GroupLevel.
            group_x = get_x(2500);
            group_y = get_y(adsr.GroupLevel);

            // Child 9 is the red handle added last by Draw_ADSR.
            set_rectangle(canvas.Children[9] as Rectangle, group_x, group_y);

            (canvas.Children[9] as Rectangle).ToolTip = "move all";
        }

        /// <summary>
        /// Index into the canvas children of the handle being dragged, or −1 when there is none. It
        /// is shared by all six envelopes, so only one drag can be in progress at a time.
        /// </summary>
        private int grabbed = -1;

        /// <summary>
        /// Picks, among the handles whose hit box contains the pointer, the one whose centre is
        /// nearest. It records that handle's child index in grabbed and its canvas in current. If
        /// the pointer misses every hit box, grabbed stays at −1 and later moves do nothing.
        /// </summary>
        private void ADSR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The variable is named canvas but holds the Border. Pointer positions are measured
            // relative to it and compared with the handles' canvas positions.
            var canvas = ((sender as GroupBox).Content as StackPanel).Children[0] as Border;

            // already moving an ADSR point ?

            if (grabbed != -1)
                return;

            // only process when left button is pressed

            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // which ADSR point is under the mouse ?

            double closest = Double.MaxValue;

            // Hit test example: a handle centred at (100, 50) has a left edge at 100 − 4.5 − 4 =
            // 91.5 and a right edge at 108.5, so any pointer x from 91.5 to 108.5 counts, and the
            // same holds vertically.
            void test_rectangle(int r)
            {
                Rectangle rectangle = (canvas.Child as Canvas).Children[r] as Rectangle;

                double X, Y;

                X = e.GetPosition(canvas).X;
                Y = e.GetPosition(canvas).Y;

                double left = Canvas.GetLeft(rectangle) - GRAB_SIZE / 2.0;
                double right = left + rectangle.Width + GRAB_SIZE;
                double top = Canvas.GetTop(rectangle) - GRAB_SIZE / 2.0;
                double bottom = top + rectangle.Height + GRAB_SIZE;

                if ((X < left || X > right || Y < top || Y > bottom))
                    return;

                // The centre of the hit box is also the centre of the handle, because the margin
                // is added evenly on both sides.
                double xd = (X - (left + right) / 2.0);		// difference between x of center rectangle and mouse
                double yd = (Y - (top + bottom) / 2.0);		// difference between y of center rectangle and mouse

                double distance = Math.Sqrt((xd * xd) + (yd * yd));

                // The comparison is strict, so on a tie the handle tested first wins. The move-all
                // handle is tested last and loses when a point handle is equally near.
                if (distance < closest)
                {
                    grabbed = r;
                    current = canvas.Child as Canvas;
                    closest = distance;
                }
            }

            // Only the even-indexed handles and the move-all handle are tested; the lines at odd
            // indices cannot be grabbed.
            test_rectangle(0); // base level
            test_rectangle(2); // attack level & time
            test_rectangle(4); // decay level & time
            test_rectangle(6); // sustain level & time
            test_rectangle(8); // release time

            test_rectangle(9); // move all
        }

        /// <summary>
        /// Converts the pointer position to a period and a level, applies them to the grabbed point
        /// of the patch envelope, redraws, and parks the envelope in adsr_ for the send timer. The
        /// enter and leave handlers call it too.
        /// </summary>
        private void ADSR_MouseMove(object sender, MouseEventArgs e)
        {
            Border canvas = ((sender as GroupBox).Content as StackPanel).Children[0] as Border;

            // grabbed ? active canvas ?

            if (grabbed == -1 || current != (canvas.Child as Canvas))
                return;

            // left mouse released

            if (e.LeftButton == MouseButtonState.Released)
            {
                // A button released outside the handlers ends the drag here without flushing. A
                // change parked earlier still goes out on the next timer tick.
                grabbed = -1;
                current = null;
                return;
            }

            // Any move while a handle is grabbed marks the patch dirty, even when the values end
            // up unchanged.
            dirty = true;

            // identify voice, timbre and ADSR type

            int voice = 0;
            // These defaults remain in force if the canvas name matches none of the six cases
            // below.
            ADSR.TYPE type = ADSR.TYPE.AMPLITUDE;

            // Canvas names come from the XAML. The trailing digit selects timbre 0 or 1, and the
            // prefix selects the envelope type.
            switch ((canvas.Child as Canvas).Name)
            {
                case "Amplitude_ADSR1": voice = 0; type = ADSR.TYPE.AMPLITUDE; break;
                case "Amplitude_ADSR2": voice = 1; type = ADSR.TYPE.AMPLITUDE; break;
                case "Pitch_ADSR1": voice = 0; type = ADSR.TYPE.FREQUENCY; break;
                case "Pitch_ADSR2": voice = 1; type = ADSR.TYPE.FREQUENCY; break;
                case "Modulation_ADSR1": voice = 0; type = ADSR.TYPE.FILTER; break;
                case "Modulation_ADSR2": voice = 1; type = ADSR.TYPE.FILTER; break;
            }

            // control area

            double width = canvas.Width;
            // The same Border dimensions that Update_ADSR uses, so pointer and drawing share one
            // scale.
            double height = canvas.Height;

            // current position

            double X, Y;

            X = e.GetPosition(canvas).X;
            Y = e.GetPosition(canvas).Y;

            // Clamping keeps a pointer outside the border pinned to the nearest edge, so the
            // period and level stay within the range the conversion below expects.
            if (X < 0.0)
                X = 0.0;

            if (X > width)
                X = width;

            if (Y < 0.0)
                Y = 0.0;

            if (Y > height)
                Y = height;

            // translate

            ushort period = (ushort)((X / width) * ENVELOPE_MS);
            // With a width of 200 and a height of 100, a pointer at (50, 25) gives a period of
            // 50/200 × 5000 = 1250 ms and a level of 75/100 × 32768 = 24576. The top edge gives
            // 32768, which still fits in a ushort.
            ushort level = (ushort)(((height - Y) / height) * 32768.0);

            // get ADSR

            ADSR adsr = CurrentPatch.voice.Timbres[voice].ADSRs[(int)type];

            // get previous ADSR

            ADSR prev_adsr = null;

            // The frequency envelope's previous envelope is the amplitude one, and the filter
            // envelope's is the frequency one. The amplitude envelope has none, so Control does
            // nothing there.
            if (type == ADSR.TYPE.FREQUENCY)
                prev_adsr = CurrentPatch.voice.Timbres[voice].ADSRs[(int)ADSR.TYPE.AMPLITUDE];

            if (type == ADSR.TYPE.FILTER)
                prev_adsr = CurrentPatch.voice.Timbres[voice].ADSRs[(int)ADSR.TYPE.FREQUENCY];

            // keys

            bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            // Shift copies the level of the previous point in this same envelope. Alt restores the
            // default level and is applied after Shift, so Alt wins when both are held. Control
            // lines up this point's time with the matching point of prev_adsr.
            bool control = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool alt = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);

            // pre-calculate

            adsr.GetTimes();

            // Both envelopes need GetTimes before the switch, because several cases read their
            // time values.
            if (prev_adsr != null)
                prev_adsr.GetTimes();

            // adjust ADSR

            switch (grabbed)
            {
                // The base handle changes only the level; the base time is always zero.
                case 0: // base level

                    // cannot change amplitude base level - always zero

                    if (type != ADSR.TYPE.AMPLITUDE)
                    {
                        // For filter and frequency envelopes the base level is both the starting
                        // and the ending level of the curve.
                        adsr.BaseLevel = level;

                        if (alt)
                            adsr.BaseLevel = adsr.DefaultLevel(type);
                    }

                    break;

                case 2: // attack

                    // The attack is measured from time zero, so the pointer time is used unchanged
                    // as its period.
                    adsr.AttackPeriod = period;
                    adsr.AttackLevel = level;

                    // restore to base level

                    if (shift)
                        adsr.AttackLevel = adsr.BaseLevel;

                    // restore to default

                    if (alt)
                        adsr.AttackLevel = adsr.DefaultLevel(type);

                    // keep all the same as previous timbre

                    if (prev_adsr != null && control)
                        adsr.AttackPeriod = (ushort)(prev_adsr.DecayTime - adsr.AttackTime);

                    break;

                case 4: // decay

                    // The pointer time is absolute. Subtracting DecayTime, as computed by GetTimes
                    // above, turns it into this segment's length, and the floor of 0 means
                    // dragging left of the previous point gives a zero-length segment. Example:
                    // DecayTime 1000 with the pointer at 1250 ms gives a decay period of 250.
                    adsr.DecayPeriod = (ushort)Math.Max(period - adsr.DecayTime, 0);
                    // The level is always set from the pointer first; Shift and Alt then override
                    // it.
                    adsr.DecayLevel = level;

                    // restore to attack level

                    if (shift)
                        adsr.DecayLevel = adsr.AttackLevel;

                    // restore to default

                    if (alt)
                        adsr.DecayLevel = adsr.DefaultLevel(type);

                    // keep all the same as previous timbre

                    if (prev_adsr != null && control)
                        adsr.DecayPeriod = (ushort)(prev_adsr.SustainTime - adsr.DecayTime);

                    break;

                case 6: // sustain

                    // Same relative conversion as decay: the pointer time minus SustainTime,
                    // floored at zero.
                    adsr.SustainPeriod = (ushort)Math.Max(period - adsr.SustainTime, 0);
                    adsr.SustainLevel = level;

                    // restore to decay level

                    if (shift)
                        adsr.SustainLevel = adsr.DecayLevel;

                    // restore to default

                    if (alt)
                        adsr.SustainLevel = adsr.DefaultLevel(type);

                    // keep all the same as previous timbre

                    if (prev_adsr != null && control)
                        adsr.SustainPeriod = (ushort)(prev_adsr.ReleaseTime - adsr.SustainTime);

                    break;

                case 8: // release

                    // Same relative conversion: the pointer time minus ReleaseTime, floored at
                    // zero. For the amplitude envelope this is the only change the release handle
                    // makes.
                    adsr.ReleasePeriod = (ushort)Math.Max(period - adsr.ReleaseTime, 0);

                    // adjust base level - cannot change amplitude base level - 
                    // always zero

                    if (type != ADSR.TYPE.AMPLITUDE)
                    {
                        // The release handle also moves the base level, because the release
                        // segment ends at BaseLevel.
                        adsr.BaseLevel = level;

                        // restore to sustain level

                        if (shift)
                            adsr.BaseLevel = adsr.SustainLevel;

                        // restore to default

                        if (alt)
                            adsr.BaseLevel = adsr.DefaultLevel(type);

                        // keep all the same as previous timbre

                        if (prev_adsr != null && control)
                            adsr.ReleasePeriod = (ushort)(prev_adsr.Time - adsr.ReleaseTime);
                    }

                    break;

                // Move all sets every level to the pointer level, including the base level for
                // non-amplitude envelopes, and leaves all times unchanged. GroupLevel records
                // where the red handle is drawn.
                case 9: // move all

                    if (type != ADSR.TYPE.AMPLITUDE)
                        adsr.BaseLevel = level;

                    adsr.AttackLevel = level;
                    adsr.DecayLevel = level;
                    adsr.SustainLevel = level;

                    adsr.GroupLevel = level;

                    break;
            }

            // redraw

            Update_ADSR(canvas.Child as Canvas, adsr);

            // save to update current patch in Bleep-o-Tron

            adsr_ = adsr;
            // The envelope is parked for MidiSendTimer_Tick rather than sent on every mouse move.
            timbre_ = voice;
            type_ = type;
        }

        /// <summary>
        /// Entering the box runs the move logic, so a button released while the pointer was outside
        /// ends the drag as soon as the pointer comes back.
        /// </summary>
        private void ADSR_MouseEnter(object sender, MouseEventArgs e)
        {
            ADSR_MouseMove(sender, e);
        }

        /// <summary>
        /// Leaving the box runs the move logic once more, so the point is pinned at the clamped
        /// edge where the pointer left.
        /// </summary>
        private void ADSR_MouseLeave(object sender, MouseEventArgs e)
        {
            ADSR_MouseMove(sender, e);
        }

        /// <summary>
        /// Flushes the parked envelope immediately so the final position is sent without waiting
        /// for a tick, then ends the drag.
        /// </summary>
        private void ADSR_MouseUp(object sender, MouseButtonEventArgs e)
        {
            MidiSendTimer_Tick(this, new EventArgs());

            grabbed = -1;
            current = null;
        }

        /// <summary>
        /// Restores one envelope to its defaults, redraws it and sends the whole envelope.
        /// </summary>
        private void ADSR_Defaults_Click(Canvas canvas, int voice, int timbre, ADSR.TYPE type)	// defaults
        {
            dirty = true;

            // set default values

            ADSR adsr = CurrentPatch.voice.Timbres[timbre].ADSRs[(int)type];

            // The hold flag is read before Reset and written back after it, so restoring defaults
            // leaves it matching the hold check box.
            bool hold = adsr.IsHold();
            adsr.Reset(type);
            adsr.SetHold(hold);

            // The redraw also applies Update_ADSR's period trimming before the envelope is sent.
            Update_ADSR(canvas, adsr);

            // send to Bleep-o-tron

            adsr.Send(voice, timbre, type);
        }

        private void Amplitude_ADSR1_Defaults_Click(object sender, RoutedEventArgs e)
        {
            // Each of the six wrappers passes its own canvas, voice −1, timbre 0 or 1, and an
            // envelope type.
            ADSR_Defaults_Click(Amplitude_ADSR1, -1, 0, ADSR.TYPE.AMPLITUDE);
        }

        private void Pitch_ADSR1_Defaults_Click(object sender, RoutedEventArgs e)
        {
            ADSR_Defaults_Click(Pitch_ADSR1, -1, 0, ADSR.TYPE.FREQUENCY);
        }

        private void Modulation_ADSR1_Defaults_Click(object sender, RoutedEventArgs e)
        {
            ADSR_Defaults_Click(Modulation_ADSR1, -1, 0, ADSR.TYPE.FILTER);
        }

        private void Amplitude_ADSR2_Defaults_Click(object sender, RoutedEventArgs e)
        {
            ADSR_Defaults_Click(Amplitude_ADSR2, -1, 1, ADSR.TYPE.AMPLITUDE);
        }

        private void Pitch_ADSR2_Defaults_Click(object sender, RoutedEventArgs e)
        {
            ADSR_Defaults_Click(Pitch_ADSR2, -1, 1, ADSR.TYPE.FREQUENCY);
        }

        private void Modulation_ADSR2_Defaults_Click(object sender, RoutedEventArgs e)
        {
            ADSR_Defaults_Click(Modulation_ADSR2, -1, 1, ADSR.TYPE.FILTER);
        }

        /// <summary>
        /// Updates only the hold flag in the model and sends it as a single message instead of
        /// sending the whole envelope.
        /// </summary>
        private void ADSR_Hold_Click(CheckBox checkBox, int voice, int timbre, ADSR.TYPE type)
        {
            dirty = true;

            // get ADSR

            ADSR adsr = CurrentPatch.voice.Timbres[timbre].ADSRs[(int)type];

            // The flag travels as 1 or 0 in the message value.
            ushort hold = checkBox.IsChecked.Value ? (ushort)1 : (ushort)0;

            adsr.SetHold(hold != 0);

            // send to Bleep-o-tron

            Midi.SendMessage(Midi.MESSAGE.SET_ADSR_HOLD, voice, timbre, (int)type, hold);
        }

        private void Amplitude_ADSR1_Hold_Click(object sender, RoutedEventArgs e)
        {
            ADSR_Hold_Click(sender as CheckBox, -1, 0, ADSR.TYPE.AMPLITUDE);
        }

        private void Pitch_ADSR1_Hold_Click(object sender, RoutedEventArgs e)
        {
            ADSR_Hold_Click(sender as CheckBox, -1, 0, ADSR.TYPE.FREQUENCY);
        }

        private void Modulation_ADSR1_Hold_Click(object sender, RoutedEventArgs e)
        {
            ADSR_Hold_Click(sender as CheckBox, -1, 0, ADSR.TYPE.FILTER);
        }

        private void Amplitude_ADSR2_Hold_Click(object sender, RoutedEventArgs e)
        {
            ADSR_Hold_Click(sender as CheckBox, -1, 1, ADSR.TYPE.AMPLITUDE);
        }

        private void Pitch_ADSR2_Hold_Click(object sender, RoutedEventArgs e)
        {
            ADSR_Hold_Click(sender as CheckBox, -1, 1, ADSR.TYPE.FREQUENCY);
        }

        private void Modulation_ADSR2_Hold_Click(object sender, RoutedEventArgs e)
        {
            ADSR_Hold_Click(sender as CheckBox, -1, 1, ADSR.TYPE.FILTER);
        }

        /// <summary>
        /// Copy is called on the patch envelope with the buffer as its argument; ADSR_Paste makes
        /// the opposite call.
        /// </summary>
        private void ADSR_Copy(int voice, int timbre, ADSR.TYPE type)
        {
            if (ADSR_copy == null)
                ADSR_copy = new ADSR();

            // get ADSR

            ADSR adsr = CurrentPatch.voice.Timbres[timbre].ADSRs[(int)type];

            // copy ADSR

            adsr.Copy(ADSR_copy);
        }

        /// <summary>
        /// With an empty buffer this returns before marking the patch dirty. Otherwise it copies
        /// the buffer into the patch envelope, redraws it on the given canvas and sends it.
        /// </summary>
        private void ADSR_Paste(Canvas canvas, int voice, int timbre, ADSR.TYPE type)
        {
            if (ADSR_copy == null)
                return;

            dirty = true;

            // get ADSR

            ADSR adsr = CurrentPatch.voice.Timbres[timbre].ADSRs[(int)type];

            // copy ADSR

            ADSR_copy.Copy(adsr);

            // redraw

            Update_ADSR(canvas, adsr);

            // send to Bleep-o-tron

            adsr.Send(voice, timbre, type);
        }

        private void Amplitude_ADSR1_Copy_Click(object sender, RoutedEventArgs e)
        {			// copy
            // Copy wrappers pick the source envelope by timbre and type.
            ADSR_Copy(0, 0, ADSR.TYPE.AMPLITUDE);
        }

        private void Amplitude_ADSR1_Paste_Click(object sender, RoutedEventArgs e)
        {	// paste
            // Paste wrappers pass the canvas to redraw along with voice −1 and the target timbre
            // and type.
            ADSR_Paste(Amplitude_ADSR1, -1, 0, ADSR.TYPE.AMPLITUDE);
        }

        private void Pitch_ADSR1_Copy_Click(object sender, RoutedEventArgs e)
        {				// copy
            ADSR_Copy(0, 0, ADSR.TYPE.FREQUENCY);
        }

        private void Pitch_ADSR1_Paste_Click(object sender, RoutedEventArgs e)
        {		// paste
            ADSR_Paste(Pitch_ADSR1, -1, 0, ADSR.TYPE.FREQUENCY);
        }

        private void Modulation_ADSR1_Copy_Click(object sender, RoutedEventArgs e)
        {			// copy
            ADSR_Copy(0, 0, ADSR.TYPE.FILTER);
        }

        private void Modulation_ADSR1_Paste_Click(object sender, RoutedEventArgs e)
        {		// paste
            ADSR_Paste(Modulation_ADSR1, -1, 0, ADSR.TYPE.FILTER);
        }

        private void Amplitude_ADSR2_Copy_Click(object sender, RoutedEventArgs e)
        {			// copy
            ADSR_Copy(0, 1, ADSR.TYPE.AMPLITUDE);
        }

        private void Amplitude_ADSR2_Paste_Click(object sender, RoutedEventArgs e)
        {	// paste
            ADSR_Paste(Amplitude_ADSR2, -1, 1, ADSR.TYPE.AMPLITUDE);
        }

        private void Pitch_ADSR2_Copy_Click(object sender, RoutedEventArgs e)
        {				// copy
            ADSR_Copy(0, 1, ADSR.TYPE.FREQUENCY);
        }

        private void Pitch_ADSR2_Paste_Click(object sender, RoutedEventArgs e)
        {		// paste
            ADSR_Paste(Pitch_ADSR2, -1, 1, ADSR.TYPE.FREQUENCY);
        }

        private void Modulation_ADSR2_Copy_Click(object sender, RoutedEventArgs e)
        {			// copy
            ADSR_Copy(0, 1, ADSR.TYPE.FILTER);
        }

        private void Modulation_ADSR2_Paste_Click(object sender, RoutedEventArgs e)
        {		// paste	
            ADSR_Paste(Modulation_ADSR2, -1, 1, ADSR.TYPE.FILTER);
        }

        /// <summary>
        /// Number (1 to 40) of the loaded factory preset, or −1 when the patch came from a file or
        /// New, or has been saved. Reload and the next and previous preset commands read it.
        /// </summary>
        private int preset = -1;
        /// <summary>
        /// The single patch model that every handler edits and that Send transmits in full.
        /// </summary>
        public Patch CurrentPatch = new Patch();

        /// <summary>
        /// Builds the preset and store menus, restores the menu check marks from settings, sets up
        /// MIDI, resets the patch, builds the six envelope canvases, fills every control and sends
        /// the whole patch. Draw_ADSR must come before InitGUI, because InitGUI's Update_ADSR calls
        /// index the canvas children it creates.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // create preset menu

            for (byte i = 1; i <= 40; i++)
            {
                var menuItem = new MenuItem();

                menuItem.Header = "Preset #" + i.ToString();
                // The tag holds the preset number as a byte; PresetMenuItem_Click converts it back
                // with Convert.ToByte.
                menuItem.Tag = i;

                menuItem.Click += new RoutedEventHandler(PresetMenuItem_Click);

                Presets.Items.Add(menuItem);
            }

            // create store menu

            for (byte i = 1; i <= 24; i++)
            {
                var menuItem = new MenuItem();

                menuItem.Header = "User #" + i.ToString();
                // User slots 1 to 24; StoreMenuItem_Click maps them to program numbers 41 to 64.
                menuItem.Tag = i;

                menuItem.Click += new RoutedEventHandler(StoreMenuItem_Click);

                StoreMenuItem.Items.Add(menuItem);
            }

            // set checked menu items

            VelocityMenuItem.IsChecked = Properties.Settings.Default.OverrideVelocity;
            StatusMenuItem.IsChecked = Properties.Settings.Default.MidiStatus;

            // find bleeptron MIDI devices

            Midi.Initialise(this);

            // create patch

            CurrentPatch.Reset();

            // Each envelope canvas is built exactly once, here, paired with its timbre's envelope.
            Draw_ADSR(Amplitude_ADSR1, CurrentPatch.voice.Timbres[0].ADSRs[0]);
            Draw_ADSR(Pitch_ADSR1, CurrentPatch.voice.Timbres[0].ADSRs[1]);
            Draw_ADSR(Modulation_ADSR1, CurrentPatch.voice.Timbres[0].ADSRs[2]);

            Draw_ADSR(Amplitude_ADSR2, CurrentPatch.voice.Timbres[1].ADSRs[0]);
            Draw_ADSR(Pitch_ADSR2, CurrentPatch.voice.Timbres[1].ADSRs[1]);
            Draw_ADSR(Modulation_ADSR2, CurrentPatch.voice.Timbres[1].ADSRs[2]);

            // InitGUI sets slider values and combo selections whose change handlers mark the patch
            // dirty and send messages. The full send follows, and dirty is cleared last so the
            // freshly loaded patch counts as unchanged.
            InitGUI();
            CurrentPatch.Send();

            dirty = false;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Cancels the close when the save prompt is cancelled or the save fails. Otherwise it
        /// closes the piano window and stops all three timers.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // if patch unsaved, test if ok to close

            if (TestDirty() == MessageBoxResult.Cancel)
            {
                e.Cancel = true;
                return;
            }

            // close piano keyboard

            if (PianoKeyboard != null)
                PianoKeyboard.Close();

            // stop MIDI activity indicators

            MidiInTimer.Stop();
            MidiOutTimer.Stop();
            MidiSendTimer.Stop();
        }

        private void NewCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// After the dirty check, silences the device, resets the model, refreshes the controls and
        /// sends the patch. The file name and directory go back to their defaults, so the next Save
        /// asks for a name.
        /// </summary>
        private void NewCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // if patch unsaved, test if ok to execute command

            if (TestDirty() == MessageBoxResult.Cancel)
                return;

            // silence

            Midi.AllSoundOff();

            // reset

            CurrentPatch.Reset();
            InitGUI();

            // send patch to Bleep-o-tron

            CurrentPatch.Send();

            // not dirty

            dirty = false;

            // default patch

            preset = -1;
            // Clearing preset and the file fields makes Reload reread "bleep.patch" from the
            // current directory.
            Title = WindowTitle;
            PatchFilename = "bleep.patch";
            PatchDirectory = string.Empty;
        }

        private void LoadCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void LoadCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            LoadPatch();
        }

        private void SaveCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void SaveCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            SavePatch();
        }

        private void SaveAsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SaveAsPatch();
        }

        private void ReloadCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// For a factory preset, reloads that preset. Otherwise it rereads the last file path.
        /// Errors appear in a message box and leave dirty unchanged. No dirty check is made first,
        /// so unsaved edits are replaced.
        /// </summary>
        private void ReloadCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // test for factory patch

            if (preset != -1)
            {
                Midi.AllSoundOff();

                // reload

                CurrentPatch.Preset(preset);
                InitGUI();

                // send patch to Bleep-o-tron

                CurrentPatch.Send();

                // not dirty

                dirty = false;

                return;
            }

            // build filename

            string filename = System.IO.Path.Combine(PatchDirectory, PatchFilename);

            // set wait cursor

            Cursor cursor;

            // The previous override cursor is saved and put back in the finally block, so it is
            // restored even when loading throws.
            cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                Midi.AllSoundOff();

                // reload

                CurrentPatch.LoadXml(filename);
                InitGUI();

                // send patch to Bleep-o-tron

                CurrentPatch.Send();

                // not dirty

                dirty = false;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Reload Patch", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // clear wait cursor

                Mouse.OverrideCursor = cursor;
            }
        }

        private void NextPresetCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Steps to the next factory preset and wraps around: −1 becomes 0 and then 1, and 40
        /// becomes 41 and then 1.
        /// </summary>
        private void NextPresetCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // if patch unsaved, test if ok to execute command

            if (TestDirty() == MessageBoxResult.Cancel)
                return;

            // next preset number

            if (preset == -1)
                preset = 0;

            // The pre-increment is tested, so 40 wraps to 1 and preset always stays within 1 to
            // 40.
            if (++preset > 40)
                preset = 1;

            // set window title

            Title = "Bleep-o-tron Patch Editor - Preset #" + preset.ToString();

            // silence

            Midi.AllSoundOff();

            // load patch

            CurrentPatch.Preset(preset);
            InitGUI();

            // send patch to Bleep-o-tron

            CurrentPatch.Send();

            // not dirty

            dirty = false;
        }

        private void PrevPresetCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Steps back and wraps: from −1 the value becomes −2 and turns into 40, and from 1 it
        /// becomes 0 and turns into 40.
        /// </summary>
        private void PrevPresetCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // if patch unsaved, test if ok to execute command

            if (TestDirty() == MessageBoxResult.Cancel)
                return;

            // previous preset number

            if (--preset < 1)
                preset = 40;

            // set window title

            Title = "Bleep-o-tron Patch Editor - Preset #" + preset.ToString();

            // silence

            Midi.AllSoundOff();

            // load patch

            CurrentPatch.Preset(preset);
            InitGUI();

            // send patch to Bleep-o-tron

            CurrentPatch.Send();

            // not dirty

            dirty = false;
        }

        /// <summary>
        /// Asks about unsaved edits, then shows the open dialog. Cancelling the dialog or getting
        /// an empty name leaves everything as it was. The chosen name and directory are stored so
        /// Save writes back to the same file and Reload rereads it.
        /// </summary>
        private void LoadPatch()
        {
            // if patch unsaved, test if ok to load

            if (TestDirty() == MessageBoxResult.Cancel)
                return;

            // show open dialog

            var dialog = new Microsoft.Win32.OpenFileDialog();

            dialog.InitialDirectory = PatchDirectory;
            dialog.FileName = PatchFilename;
            dialog.DefaultExt = ".patch";
            dialog.Filter = "Patch|*.patch";

            // ShowDialog returns bool?, and comparing with true treats both false and null as a
            // cancel.
            if (!(dialog.ShowDialog() == true) || String.IsNullOrEmpty(dialog.FileName))
                return;

            string filename = dialog.FileName;

            PatchFilename = System.IO.Path.GetFileName(dialog.FileName);
            // Only the name and directory are stored; filename above keeps the full path for this
            // load.
            PatchDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);

            // set wait cursor

            Cursor cursor;

            cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                Midi.AllSoundOff();

                // load XML patch
                // update GUI

                CurrentPatch.LoadXml(filename);
                InitGUI();

                // send patch to Bleep-o-tron

                CurrentPatch.Send();

                // not dirty

                dirty = false;
                // A patch loaded from a file is not a preset, so Reload reads the file.
                preset = -1;

                // set window title

                Title = "Bleep-o-tron Patch Editor - " + System.IO.Path.GetFileNameWithoutExtension(dialog.FileName);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Load Patch", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // clear wait cursor

                Mouse.OverrideCursor = cursor;
            }
        }

        /// <summary>
        /// Writes to the stored path. With no directory set it goes through SaveAsPatch, which sets
        /// the path and calls back here. If saving throws, dirty stays true, and TestDirty reads
        /// that as a failed save.
        /// </summary>
        private void SavePatch()
        {
            // uninitialised filename ?

            if (PatchDirectory == "" || PatchFilename == "")
            {
                SaveAsPatch();
                return;
            }

            // build filename

            string filename = System.IO.Path.Combine(PatchDirectory, PatchFilename);

            // set wait cursor

            Cursor cursor;

            // The previous cursor is restored in finally whether or not SaveXml throws.
            cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // save XML patch

                CurrentPatch.SaveXml(filename);

                // not dirty

                dirty = false;
                // A saved patch is tied to its file, so Reload now rereads that file instead of a
                // preset.
                preset = -1;

                // set window title

                Title = "Bleep-o-tron Patch Editor - " + System.IO.Path.GetFileNameWithoutExtension(filename);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Save Patch", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // clear wait cursor

                Mouse.OverrideCursor = cursor;
            }
        }

        /// <summary>
        /// Cancelling the dialog leaves the name and dirty unchanged, which TestDirty reads as a
        /// cancel. Otherwise it stores the new name and calls SavePatch, which then takes its
        /// normal path because a directory is now set.
        /// </summary>
        private void SaveAsPatch()
        {
            // show save dialog

            var dialog = new Microsoft.Win32.SaveFileDialog();

            dialog.InitialDirectory = PatchDirectory;
            dialog.FileName = PatchFilename;
            dialog.DefaultExt = ".patch";
            dialog.Filter = "Patch|*.patch";

            if (!(dialog.ShowDialog() == true) || String.IsNullOrEmpty(dialog.FileName))
                return;

            // get filename and directory

            string filename = dialog.FileName;

            PatchFilename = System.IO.Path.GetFileName(filename);
            PatchDirectory = System.IO.Path.GetDirectoryName(filename);

            // save

            SavePatch();
        }

        /// <summary>
        /// Copies the model into every control. Assigning slider values and combo selections raises
        /// their change handlers, which set dirty and send each value, so callers clear dirty
        /// afterwards. Check boxes and radio buttons set here raise no Click, so their handlers do
        /// not run.
        /// </summary>
        public void InitGUI()
        {
            // carrier timbre

            Timbre timbre;

            timbre = CurrentPatch.voice.Timbres[0];

            Timbre1_Mute.IsChecked = timbre.Mute != 0;
            Timbre1_Wave.SelectedIndex = timbre.Waveform;
            // Gains are stored scaled by 32768, so 24576 shows as 0.75.
            Timbre1_Gain.Value = timbre.Gain / 32768.0;
            Timbre1_Gain.ToolTip = string.Format("{0:0.00}", Timbre1_Gain.Value);
            // Offset is in semitones and detune in cents; both are used as slider values without
            // scaling.
            Timbre1_Offset.Value = timbre.Offset;
            Timbre1_Offset.ToolTip = string.Format("{0:0} semitones", Timbre1_Offset.Value);
            Timbre1_Detune.Value = timbre.Detune;
            Timbre1_Detune.ToolTip = string.Format("{0:0} cents", Timbre1_Detune.Value);

            // modulator timbre

            timbre = CurrentPatch.voice.Timbres[1];

            Timbre2_Mute.IsChecked = timbre.Mute != 0;
            Timbre2_Wave.SelectedIndex = timbre.Waveform;
            Timbre2_Gain.Value = timbre.Gain / 32768.0;
            Timbre2_Gain.ToolTip = string.Format("{0:0.00}", Timbre2_Gain.Value);
            Timbre2_Offset.Value = timbre.Offset;
            Timbre2_Offset.ToolTip = string.Format("{0:0} semitones", Timbre2_Offset.Value);
            Timbre2_Detune.Value = timbre.Detune;
            Timbre2_Detune.ToolTip = string.Format("{0:0} cents", Timbre2_Detune.Value);

            // carrier amplitude LFO

            LFO lfo;

            lfo = CurrentPatch.voice.Timbres[0].LFOs[(int)LFO.TYPE.AMPLITUDE];

            // Combo index 0 means off. Otherwise the index is the waveform plus 1, so an enabled
            // LFO with waveform 2 selects index 3.
            Amplitude_LFO1_Wave.SelectedIndex = lfo.IsEnable() ? lfo.Waveform + 1 : 0;
            Amplitude_LFO1_Amp.Value = lfo.Amplitude / 32768.0;
            Amplitude_LFO1_Amp.ToolTip = string.Format("{0:0.00}", Amplitude_LFO1_Amp.Value);
            // Frequencies are stored in 1/256 Hz steps, so 640 shows as 2.50Hz.
            Amplitude_LFO1_Freq.Value = lfo.Frequency / 256.0;
            Amplitude_LFO1_Freq.ToolTip = string.Format("{0:0.00}", Amplitude_LFO1_Freq.Value) + "Hz";
            Amplitude_LFO1_Delay.IsChecked = lfo.IsDelay();

            // carrier frequency LFO

            lfo = CurrentPatch.voice.Timbres[0].LFOs[(int)LFO.TYPE.FREQUENCY];

            Pitch_LFO1_Wave.SelectedIndex = lfo.IsEnable() ? lfo.Waveform + 1 : 0;
            Pitch_LFO1_Amp.Value = lfo.Amplitude / 32768.0;
            Pitch_LFO1_Amp.ToolTip = string.Format("{0:0.00}", Pitch_LFO1_Amp.Value);
            Pitch_LFO1_Freq.Value = lfo.Frequency / 256.0;
            Pitch_LFO1_Freq.ToolTip = string.Format("{0:0.00}", Pitch_LFO1_Freq.Value) + "Hz";
            Pitch_LFO1_Delay.IsChecked = lfo.IsDelay();

            // carrier filter LFO

            lfo = CurrentPatch.voice.Timbres[0].LFOs[(int)LFO.TYPE.FILTER];

            Modulation_LFO1_Wave.SelectedIndex = lfo.IsEnable() ? lfo.Waveform + 1 : 0;
            Modulation_LFO1_Amp.Value = lfo.Amplitude / 32768.0;
            Modulation_LFO1_Amp.ToolTip = string.Format("{0:0.00}", Modulation_LFO1_Amp.Value);
            Modulation_LFO1_Freq.Value = lfo.Frequency / 256.0;
            Modulation_LFO1_Freq.ToolTip = string.Format("{0:0.00}", Modulation_LFO1_Freq.Value) + "Hz";
            Modulation_LFO1_Delay.IsChecked = lfo.IsDelay();

            // modulator amplitude LFO

            lfo = CurrentPatch.voice.Timbres[1].LFOs[(int)LFO.TYPE.AMPLITUDE];

            Amplitude_LFO2_Wave.SelectedIndex = lfo.IsEnable() ? lfo.Waveform + 1 : 0;
            Amplitude_LFO2_Amp.Value = lfo.Amplitude / 32768.0;
            Amplitude_LFO2_Amp.ToolTip = string.Format("{0:0.00}", Amplitude_LFO2_Amp.Value);
            Amplitude_LFO2_Freq.Value = lfo.Frequency / 256.0;
            Amplitude_LFO2_Freq.ToolTip = string.Format("{0:0.00}", Amplitude_LFO2_Freq.Value) + "Hz";
            Amplitude_LFO2_Delay.IsChecked = lfo.IsDelay();

            // modulator frequency LFO

            lfo = CurrentPatch.voice.Timbres[1].LFOs[(int)LFO.TYPE.FREQUENCY];

            Pitch_LFO2_Wave.SelectedIndex = lfo.IsEnable() ? lfo.Waveform + 1 : 0;
            Pitch_LFO2_Amp.Value = lfo.Amplitude / 32768.0;
            Pitch_LFO2_Amp.ToolTip = string.Format("{0:0.00}", Pitch_LFO2_Amp.Value);
            Pitch_LFO2_Freq.Value = lfo.Frequency / 256.0;
            Pitch_LFO2_Freq.ToolTip = string.Format("{0:0.00}", Pitch_LFO2_Freq.Value) + "Hz";
            Pitch_LFO2_Delay.IsChecked = lfo.IsDelay();

            // modulator filter LFO

            lfo = CurrentPatch.voice.Timbres[1].LFOs[(int)LFO.TYPE.FILTER];

            Modulation_LFO2_Wave.SelectedIndex = lfo.IsEnable() ? lfo.Waveform + 1 : 0;
            Modulation_LFO2_Amp.Value = lfo.Amplitude / 32768.0;
            Modulation_LFO2_Amp.ToolTip = string.Format("{0:0.00}", Modulation_LFO2_Amp.Value);
            Modulation_LFO2_Freq.Value = lfo.Frequency / 256.0;
            Modulation_LFO2_Freq.ToolTip = string.Format("{0:0.00}", Modulation_LFO2_Freq.Value) + "Hz";
            Modulation_LFO2_Delay.IsChecked = lfo.IsDelay();

            // carrier amplitude ADSR

            ADSR adsr;

            adsr = CurrentPatch.voice.Timbres[0].ADSRs[(int)ADSR.TYPE.AMPLITUDE];
            Update_ADSR(Amplitude_ADSR1, adsr);
            Amplitude_ADSR1_Hold.IsChecked = adsr.IsHold();

            // carrier frequency ADSR

            adsr = CurrentPatch.voice.Timbres[0].ADSRs[(int)ADSR.TYPE.FREQUENCY];
            Update_ADSR(Pitch_ADSR1, adsr);
            Pitch_ADSR1_Hold.IsChecked = adsr.IsHold();

            // carrier filter ADSR

            adsr = CurrentPatch.voice.Timbres[0].ADSRs[(int)ADSR.TYPE.FILTER];
            Update_ADSR(Modulation_ADSR1, adsr);
            Modulation_ADSR1_Hold.IsChecked = adsr.IsHold();

            // modulator amplitude ADSR

            adsr = CurrentPatch.voice.Timbres[1].ADSRs[(int)ADSR.TYPE.AMPLITUDE];
            Update_ADSR(Amplitude_ADSR2, adsr);
            Amplitude_ADSR2_Hold.IsChecked = adsr.IsHold();

            // modulator frequency ADSR

            adsr = CurrentPatch.voice.Timbres[1].ADSRs[(int)ADSR.TYPE.FREQUENCY];
            Update_ADSR(Pitch_ADSR2, adsr);
            Pitch_ADSR2_Hold.IsChecked = adsr.IsHold();

            // modulator filter ADSR

            adsr = CurrentPatch.voice.Timbres[1].ADSRs[(int)ADSR.TYPE.FILTER];
            Update_ADSR(Modulation_ADSR2, adsr);
            Modulation_ADSR2_Hold.IsChecked = adsr.IsHold();

            // flanger

            Flanger flanger;

            flanger = CurrentPatch.voice.flanger;

            // The flanger combo follows the same rule as the LFO combos: index 0 is off.
            Flanger_Wave.SelectedIndex = flanger.IsEnable() ? flanger.Waveform + 1 : 0;

            ushort amplitude;

            // base

            amplitude = flanger.Amplitude;
            // Setting Flanger_Base fires Flanger_Base_ValueChanged, which may clamp the still-old
            // Flanger_Amp slider to 1 − base. That clamp fires Flanger_Amp_ValueChanged and
            // overwrites flanger.Amplitude. Saving the amplitude first and restoring it afterwards
            // keeps the loaded value for the amplitude slider below. Base and amplitude are stored
            // scaled by 269.
            Flanger_Base.Value = flanger.Base / 269.0;
            Flanger_Base.ToolTip = string.Format("{0:0.00}", Flanger_Base.Value);
            // Restored before the amplitude slider reads it.
            flanger.Amplitude = amplitude;

            // amplitude

            Flanger_Amp.Value = flanger.Amplitude / 269.0;
            // Setting the amplitude slider runs its handler, which clamps it against the base just
            // loaded.
            Flanger_Amp.ToolTip = string.Format("{0:0.00}", Flanger_Amp.Value);
            Flanger_Freq.Value = flanger.Frequency / 256.0;
            Flanger_Freq.ToolTip = string.Format("{0:0.00}", Flanger_Freq.Value) + "Hz";
            // Dry/wet values use the same 32768 scale as levels.
            Flanger_DryWet.Value = flanger.DryWet / 32768.0;
            Flanger_DryWet.ToolTip = string.Format("{0:0.00}", Flanger_DryWet.Value);

            // monophonic/polyphonic

            Monophonic.IsChecked = CurrentPatch.voice.IsMonophonic();
            Polyphonic.IsChecked = CurrentPatch.voice.IsPolyphonic();

            // portamento

            Portamento_off.IsChecked = (CurrentPatch.voice.Portamento == 0);
            // Portamento codes: 0 is off, 1 is rate, 2 is time, matching Portamento_Click.
            Portamento_rate.IsChecked = (CurrentPatch.voice.Portamento == 1);
            Portamento_time.IsChecked = (CurrentPatch.voice.Portamento == 2);

            // These flags are stored as bytes, and any nonzero value shows as checked.
            Retrigger.IsChecked = CurrentPatch.voice.Retrigger != 0;
            Osc_Synch.IsChecked = CurrentPatch.voice.OscSynch != 0;
            Ring_Mod.IsChecked = CurrentPatch.voice.RingMod != 0;
            Keyboard_Vel.IsChecked = CurrentPatch.voice.KeyboardVel != 0;
            Keyboard_Split.IsChecked = CurrentPatch.voice.KeyboardSplit != 0;

            // Transpose is in octaves, used without scaling.
            Transpose.Value = CurrentPatch.voice.Transpose;
            Transpose.ToolTip = string.Format("{0:0} octaves", CurrentPatch.voice.Transpose);

            // delay

            Delay delay;

            delay = CurrentPatch.delay;

            // The delay period is in milliseconds and used directly as the slider value.
            Delay_Period.Value = delay.Period;
            Delay_Period.ToolTip = string.Format("{0:0}ms", Delay_Period.Value);
            // Delay dry/wet and feedback use the 32768 scale.
            Delay_DryWet.Value = delay.DryWet / 32768.0;
            Delay_DryWet.ToolTip = string.Format("{0:0.00}", Delay_DryWet.Value);
            Delay_Feedback.Value = delay.Feedback / 32768.0;
            Delay_Feedback.ToolTip = string.Format("{0:0.00}", Delay_Feedback.Value);
        }

        /// <summary>
        /// Shared by both mute check boxes. It stores 1 or 0 in the model and sends the same value.
        /// </summary>
        private void Timbre_Mute_Click(CheckBox checkBox, int voice_index, int timbre_index)
        {
            dirty = true;

            // amplitude

            byte mute = (byte)(checkBox.IsChecked.Value ? 1 : 0);

            CurrentPatch.voice.Timbres[timbre_index].Mute = mute;

            // send to Bleep-o-tron

            Midi.SendMessage(Midi.MESSAGE.SET_TIMBRE_MUTE, voice_index, timbre_index, 0, mute);
        }

        private void Timbre1_Mute_Click(object sender, RoutedEventArgs e)
        {
            Timbre_Mute_Click(sender as CheckBox, -1, 0);
        }

        private void Timbre2_Mute_Click(object sender, RoutedEventArgs e)
        {
            Timbre_Mute_Click(sender as CheckBox, -1, 1);
        }

        private void Timbre_Wave_SelectionChanged(ComboBox comboBox, int voice_index, int timbre_index)
        {
            dirty = true;

            // The combo index is stored directly as the waveform, unlike the LFO and flanger
            // combos, whose index 0 means off.
            byte waveform = (byte)comboBox.SelectedIndex;

            CurrentPatch.voice.Timbres[timbre_index].Waveform = waveform;

            // send to Bleep-o-tron

            Midi.SendMessage(Midi.MESSAGE.SET_TIMBRE_WAVE, voice_index, timbre_index, 0, waveform);
        }

        private void Timbre1_Wave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Timbre_Wave_SelectionChanged(sender as ComboBox, -1, 0);
        }

        private void Timbre2_Wave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Timbre_Wave_SelectionChanged(sender as ComboBox, -1, 1);
        }

        private void Timbre_Gain_ValueChanged(Slider slider, int voice_index, int timbre_index)
        {
            dirty = true;

            // amplitude

            slider.ToolTip = string.Format("{0:0.00}", slider.Value);

            // The slider fraction is scaled by 32768 and truncated: 0.75 gives 24576, and 1.0
            // gives 32768.
            ushort gain = (ushort)(slider.Value * 32768.0);

            CurrentPatch.voice.Timbres[timbre_index].Gain = gain;

            // send to Bleep-o-tron

            Midi.SendMessage(Midi.MESSAGE.SET_TIMBRE_GAIN, voice_index, timbre_index, 0, gain);
        }

        private void Timbre1_Gain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // With Shift held, the other gain slider is set to match. That assignment fires the
            // other slider's handler, which sends its own value and, with Shift still down, writes
            // the same value back here, which raises no further change.
            Timbre_Gain_ValueChanged(sender as Slider, -1, 0);

            // synchronise sliders

            if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                Timbre2_Gain.Value = Timbre1_Gain.Value;
        }

        private void Timbre2_Gain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Timbre_Gain_ValueChanged(sender as Slider, -1, 1);

            // synchronise sliders

            if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                Timbre1_Gain.Value = Timbre2_Gain.Value;
        }

        private void Timbre_Offset_ValueChanged(Slider slider, int voice_index, int timbre_index)
        {
            dirty = true;

            // amplitude

            slider.ToolTip = string.Format("{0:0} semitones", slider.Value);

            // The cast truncates toward zero. The later ushort cast keeps the two's-complement
            // bits, so −3 is sent as 65533.
            sbyte offset = (sbyte)slider.Value;

            CurrentPatch.voice.Timbres[timbre_index].Offset = offset;

            // send to Bleep-o-tron

            Midi.SendMessage(Midi.MESSAGE.SET_TIMBRE_OFFSET, voice_index, timbre_index, 0, (ushort)offset);
        }

        private void Timbre1_Offset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same Shift linking as the gain sliders.
            Timbre_Offset_ValueChanged(sender as Slider, -1, 0);

            // synchronise sliders

            if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                Timbre2_Offset.Value = Timbre1_Offset.Value;
        }

        private void Timbre2_Offset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Timbre_Offset_ValueChanged(sender as Slider, -1, 1);

            // synchronise sliders

            if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                Timbre1_Offset.Value = Timbre2_Offset.Value;
        }

        private void Timbre1_Offset_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking resets the offset to zero; the value-changed handler then stores and
            // sends it.
            Timbre1_Offset.Value = 0.0;
        }

        private void Timbre2_Offset_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Timbre2_Offset.Value = 0.0;
        }

        private void Timbre_Detune_ValueChanged(Slider slider, int voice_index, int timbre_index)
        {
            dirty = true;

            // amplitude

            slider.ToolTip = string.Format("{0:0} cents", slider.Value);

            // Cents are truncated to sbyte and, when negative, sent as their two's-complement bits
            // in the ushort.
            sbyte detune = (sbyte)slider.Value;

            CurrentPatch.voice.Timbres[timbre_index].Detune = detune;

            // send to Bleep-o-tron

            Midi.SendMessage(Midi.MESSAGE.SET_TIMBRE_DETUNE, voice_index, timbre_index, 0, (ushort)detune);
        }

        /// <summary>
        /// With Control held, the slider is reset to zero before sending. The assignment re-enters
        /// this handler, which sends 0, and the outer call then sends 0 again.
        /// </summary>
        private void Timbre1_Detune_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // reset detune control

            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                Timbre1_Detune.Value = 0;

            Timbre_Detune_ValueChanged(sender as Slider, -1, 0);

            // synchronise sliders

            if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                Timbre2_Detune.Value = Timbre1_Detune.Value;
        }

        private void Timbre2_Detune_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // reset detune control

            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                Timbre2_Detune.Value = 0;

            Timbre_Detune_ValueChanged(sender as Slider, -1, 1);

            // synchronise sliders

            if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                Timbre1_Detune.Value = Timbre2_Detune.Value;
        }

        private void Timbre1_Detune_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Timbre1_Detune.Value = 0.0;
        }

        private void Timbre2_Detune_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Timbre2_Detune.Value = 0.0;
        }

        /// <summary>
        /// Index 0 disables the LFO. Any other index sets the waveform to index − 1 and then
        /// enables it, sending each change as its own message in that order.
        /// </summary>
        private void LFO_Wave_SelectionChanged(ComboBox comboBox, int voice, int timbre, LFO.TYPE type)
        {
            dirty = true;

            // get LFO

            LFO lfo = CurrentPatch.voice.Timbres[timbre].LFOs[(int)type];

            // disable/enable & set waveform

            if (comboBox.SelectedIndex == 0)
            {
                lfo.SetEnable(false);
                Midi.SendMessage(Midi.MESSAGE.SET_LFO_ENABLE, voice, timbre, (int)type, 0);
            }
            else
            {
                // The index is shifted down by one because index 0 is the off entry.
                byte waveform = (byte)(comboBox.SelectedIndex - 1);

                lfo.Waveform = waveform;
                Midi.SendMessage(Midi.MESSAGE.SET_LFO_WAVE, voice, timbre, (int)type, waveform);

                lfo.SetEnable(true);
                Midi.SendMessage(Midi.MESSAGE.SET_LFO_ENABLE, voice, timbre, (int)type, 1);
            }
        }

        private void Amplitude_LFO1_Wave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LFO_Wave_SelectionChanged(sender as ComboBox, -1, 0, LFO.TYPE.AMPLITUDE);
        }

        private void Pitch_LFO1_Wave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LFO_Wave_SelectionChanged(sender as ComboBox, -1, 0, LFO.TYPE.FREQUENCY);
        }

        private void Modulation_LFO1_Wave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LFO_Wave_SelectionChanged(sender as ComboBox, -1, 0, LFO.TYPE.FILTER);
        }

        private void Amplitude_LFO2_Wave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LFO_Wave_SelectionChanged(sender as ComboBox, -1, 1, LFO.TYPE.AMPLITUDE);
        }

        private void Pitch_LFO2_Wave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LFO_Wave_SelectionChanged(sender as ComboBox, -1, 1, LFO.TYPE.FREQUENCY);
        }

        private void Modulation_LFO2_Wave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LFO_Wave_SelectionChanged(sender as ComboBox, -1, 1, LFO.TYPE.FILTER);
        }

        private void LFO_Amp_ValueChanged(Slider slider, int voice, int timbre, LFO.TYPE type)
        {
            dirty = true;

            // slider changed

            slider.ToolTip = string.Format("{0:0.00}", slider.Value);

            // get LFO

            LFO lfo = CurrentPatch.voice.Timbres[timbre].LFOs[(int)type];

            // set amplitude

            ushort amplitude = (ushort)(slider.Value * 32768.0);
            // The slider fraction is scaled by 32768: 0.5 gives 16384.
            lfo.Amplitude = amplitude;
            Midi.SendMessage(Midi.MESSAGE.SET_LFO_AMP, voice, timbre, (int)type, amplitude);
        }

        private void Amplitude_LFO1_Amp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Amp_ValueChanged(sender as Slider, -1, 0, LFO.TYPE.AMPLITUDE);
        }

        private void Pitch_LFO1_Amp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Amp_ValueChanged(sender as Slider, -1, 0, LFO.TYPE.FREQUENCY);
        }

        private void Modulation_LFO1_Amp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Amp_ValueChanged(sender as Slider, -1, 0, LFO.TYPE.FILTER);
        }

        private void Amplitude_LFO2_Amp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Amp_ValueChanged(sender as Slider, -1, 1, LFO.TYPE.AMPLITUDE);
        }

        private void Pitch_LFO2_Amp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Amp_ValueChanged(sender as Slider, -1, 1, LFO.TYPE.FREQUENCY);
        }

        private void Modulation_LFO2_Amp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Amp_ValueChanged(sender as Slider, -1, 1, LFO.TYPE.FILTER);
        }

        private void LFO_Freq_ValueChanged(Slider slider, int voice, int timbre, LFO.TYPE type)
        {
            dirty = true;

            // slider changed

            slider.ToolTip = string.Format("{0:0.00}", slider.Value) + "Hz";

            // get LFO

            LFO lfo = CurrentPatch.voice.Timbres[timbre].LFOs[(int)type];

            // set frequency

            ushort frequency = (ushort)(slider.Value * 256.0);
            // Hertz are scaled by 256 and truncated: 2.5 Hz gives 640.
            lfo.Frequency = frequency;
            Midi.SendMessage(Midi.MESSAGE.SET_LFO_FREQ, voice, timbre, (int)type, frequency);
        }

        private void Amplitude_LFO1_Freq_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Freq_ValueChanged(sender as Slider, -1, 0, LFO.TYPE.AMPLITUDE);
        }

        private void Pitch_LFO1_Freq_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Freq_ValueChanged(sender as Slider, -1, 0, LFO.TYPE.FREQUENCY);
        }

        private void Modulation_LFO1_Freq_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Freq_ValueChanged(sender as Slider, -1, 0, LFO.TYPE.FILTER);
        }

        private void Amplitude_LFO2_Freq_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Freq_ValueChanged(sender as Slider, -1, 1, LFO.TYPE.AMPLITUDE);
        }

        private void Pitch_LFO2_Freq_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Freq_ValueChanged(sender as Slider, -1, 1, LFO.TYPE.FREQUENCY);
        }

        private void Modulation_LFO2_Freq_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO_Freq_ValueChanged(sender as Slider, -1, 1, LFO.TYPE.FILTER);
        }

        private void LFO_Delay_Click(CheckBox checkBox, int voice, int timbre, LFO.TYPE type)
        {
            dirty = true;

            // get LFO

            LFO lfo = CurrentPatch.voice.Timbres[timbre].LFOs[(int)type];

            // set delay

            ushort delay = (ushort)(checkBox.IsChecked.Value ? 1 : 0);
            // Stored as a flag in the model and sent as 1 or 0.
            lfo.SetDelay(delay != 0);
            Midi.SendMessage(Midi.MESSAGE.SET_LFO_DELAY, voice, timbre, (int)type, delay);
        }

        private void Amplitude_LFO1_Delay_Click(object sender, RoutedEventArgs e)
        {
            LFO_Delay_Click(sender as CheckBox, -1, 0, LFO.TYPE.AMPLITUDE);
        }

        private void Pitch_LFO1_Delay_Click(object sender, RoutedEventArgs e)
        {
            LFO_Delay_Click(sender as CheckBox, -1, 0, LFO.TYPE.FREQUENCY);
        }

        private void Modulation_LFO1_Delay_Click(object sender, RoutedEventArgs e)
        {
            LFO_Delay_Click(sender as CheckBox, -1, 0, LFO.TYPE.FILTER);
        }

        private void Amplitude_LFO2_Delay_Click(object sender, RoutedEventArgs e)
        {
            LFO_Delay_Click(sender as CheckBox, -1, 1, LFO.TYPE.AMPLITUDE);
        }

        private void Pitch_LFO2_Delay_Click(object sender, RoutedEventArgs e)
        {
            LFO_Delay_Click(sender as CheckBox, -1, 1, LFO.TYPE.FREQUENCY);
        }

        private void Modulation_LFO2_Delay_Click(object sender, RoutedEventArgs e)
        {
            LFO_Delay_Click(sender as CheckBox, -1, 1, LFO.TYPE.FILTER);
        }

        /// <summary>
        /// Uses the shared LFO buffer, created on the first copy.
        /// </summary>
        private void LFO_Copy(int voice, int timbre, LFO.TYPE type)
        {
            if (LFO_copy == null)
                LFO_copy = new LFO();

            // get LFO

            LFO lfo = CurrentPatch.voice.Timbres[timbre].LFOs[(int)type];

            // copy LFO

            lfo.Copy(LFO_copy);
        }

        /// <summary>
        /// With an empty buffer this returns early. Otherwise it pastes and runs the full InitGUI
        /// rather than updating one panel, so slider and combo handlers may resend their values,
        /// and then the whole LFO is sent.
        /// </summary>
        private void LFO_Paste(int voice, int timbre, LFO.TYPE type)
        {
            if (LFO_copy == null)
                return;

            dirty = true;

            // get LFO

            LFO lfo = CurrentPatch.voice.Timbres[timbre].LFOs[(int)type];

            // copy LFO

            LFO_copy.Copy(lfo);

            // redraw

            InitGUI();

            // send to Bleep-o-tron

            lfo.Send(voice, timbre, type);
        }

        private void Amplitude_LFO1_Copy_Click(object sender, RoutedEventArgs e)
        {
            LFO_Copy(0, 0, LFO.TYPE.AMPLITUDE);
        }

        private void Amplitude_LFO1_Paste_Click(object sender, RoutedEventArgs e)
        {
            LFO_Paste(-1, 0, LFO.TYPE.AMPLITUDE);
        }

        private void Pitch_LFO1_Copy_Click(object sender, RoutedEventArgs e)
        {
            LFO_Copy(0, 0, LFO.TYPE.FREQUENCY);
        }

        private void Pitch_LFO1_Paste_Click(object sender, RoutedEventArgs e)
        {
            LFO_Paste(-1, 0, LFO.TYPE.FREQUENCY);
        }

        private void Modulation_LFO1_Copy_Click(object sender, RoutedEventArgs e)
        {
            LFO_Copy(0, 0, LFO.TYPE.FILTER);
        }

        private void Modulation_LFO1_Paste_Click(object sender, RoutedEventArgs e)
        {
            LFO_Paste(-1, 0, LFO.TYPE.FILTER);
        }

        private void Amplitude_LFO2_Copy_Click(object sender, RoutedEventArgs e)
        {
            LFO_Copy(0, 1, LFO.TYPE.AMPLITUDE);
        }

        private void Amplitude_LFO2_Paste_Click(object sender, RoutedEventArgs e)
        {
            LFO_Paste(-1, 1, LFO.TYPE.AMPLITUDE);
        }

        private void Pitch_LFO2_Copy_Click(object sender, RoutedEventArgs e)
        {
            LFO_Copy(0, 1, LFO.TYPE.FREQUENCY);
        }

        private void Pitch_LFO2_Paste_Click(object sender, RoutedEventArgs e)
        {
            LFO_Paste(-1, 1, LFO.TYPE.FREQUENCY);
        }

        private void Modulation_LFO2_Copy_Click(object sender, RoutedEventArgs e)
        {
            LFO_Copy(0, 1, LFO.TYPE.FILTER);
        }

        private void Modulation_LFO2_Paste_Click(object sender, RoutedEventArgs e)
        {
            LFO_Paste(-1, 1, LFO.TYPE.FILTER);
        }

        /// <summary>
        /// Same off/on combo rule as the LFOs: index 0 disables the flanger, and any other index
        /// sets the waveform to index − 1 and then enables it.
        /// </summary>
        private void Flanger_Wave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dirty = true;

            // get LFO

            var comboBox = sender as ComboBox;

            // disable/enable & set waveform

            if (comboBox.SelectedIndex == 0)
            {
                CurrentPatch.voice.flanger.SetEnable(false);
                Midi.SendMessage(Midi.MESSAGE.SET_FLANGER_ENABLE, -1, 0, 0, 0);
            }
            else
            {
                byte waveform = (byte)(comboBox.SelectedIndex - 1);

                CurrentPatch.voice.flanger.Waveform = waveform;
                Midi.SendMessage(Midi.MESSAGE.SET_FLANGER_WAVE, -1, 0, 0, waveform);

                CurrentPatch.voice.flanger.SetEnable(true);
                Midi.SendMessage(Midi.MESSAGE.SET_FLANGER_ENABLE, -1, 0, 0, 1);
            }
        }

        /// <summary>
        /// Keeps base plus amplitude at or below 1. With base 0.7 and amplitude 0.5, the amplitude
        /// is clamped to 0.3; that assignment runs Flanger_Amp_ValueChanged, which sends the new
        /// amplitude before the base is sent here.
        /// </summary>
        private void Flanger_Base_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            dirty = true;

            // do not exceed window size - base + amplitude <= 1.0

            double MAXIMUM_AMPLITUDE = 1.0 - Flanger_Base.Value;

            if (Flanger_Amp.Value > MAXIMUM_AMPLITUDE)
                Flanger_Amp.Value = MAXIMUM_AMPLITUDE;

            // slider changed

            Flanger_Base.ToolTip = string.Format("{0:0.00}", Flanger_Base.Value);

            // set base

            ushort _base = (ushort)(Flanger_Base.Value * 269.0);
            // The slider value is scaled by 269 and truncated: 0.5 gives 134.
            CurrentPatch.voice.flanger.Base = _base;
            Midi.SendMessage(Midi.MESSAGE.SET_FLANGER_BASE, -1, 0, 0, _base);
        }

        private void Flanger_Amp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            dirty = true;

            // do not exceed window size - base + amplitude <= 1.0

            double MAXIMUM_AMPLITUDE = 1.0 - Flanger_Base.Value;

            // Clamps against the current base. The assignment re-enters this handler, where the
            // value now equals the maximum, so it makes no further change; both calls send.
            if (Flanger_Amp.Value > MAXIMUM_AMPLITUDE)
                Flanger_Amp.Value = MAXIMUM_AMPLITUDE;

            // slider changed

            Flanger_Amp.ToolTip = string.Format("{0:0.00}", Flanger_Amp.Value);

            // set amplitude

            ushort amplitude = (ushort)(Flanger_Amp.Value * 269.0);
            // Same 269 scale as the base, so base and amplitude stay comparable.
            CurrentPatch.voice.flanger.Amplitude = amplitude;
            Midi.SendMessage(Midi.MESSAGE.SET_FLANGER_AMP, -1, 0, 0, amplitude);
        }

        private void Flanger_Freq_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            dirty = true;

            // slider changed

            var slider = sender as Slider;

            slider.ToolTip = string.Format("{0:0.00}", slider.Value) + "Hz";

            // set frequency

            ushort frequency = (ushort)(slider.Value * 256.0);
            // Hertz are scaled by 256, as for the LFOs.
            CurrentPatch.voice.flanger.Frequency = frequency;
            Midi.SendMessage(Midi.MESSAGE.SET_FLANGER_FREQ, -1, 0, 0, frequency);
        }

        private void Flanger_DryWet_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            dirty = true;

            // slider changed

            var slider = sender as Slider;

            slider.ToolTip = string.Format("{0:0.00}", slider.Value);

            // set dry->wet

            ushort dry_wet = (ushort)(slider.Value * 32768.0);
            // The slider fraction is scaled by 32768.
            CurrentPatch.voice.flanger.DryWet = dry_wet;
            Midi.SendMessage(Midi.MESSAGE.SET_FLANGER_DRYWET, -1, 0, 0, dry_wet);
        }

        private void Flanger_DryWet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking resets to the middle, 0.5; the handler then sends 16384.
            Flanger_DryWet.Value = 0.5;
        }

        private void Delay_Period_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            dirty = true;

            // slider changed

            var slider = sender as Slider;

            slider.ToolTip = string.Format("{0:0}ms", slider.Value);

            // set period

            ushort period = (ushort)slider.Value;
            // The slider is already in milliseconds, and any fraction is truncated by the cast
            // above.
            CurrentPatch.delay.Period = period;
            Midi.SendMessage(Midi.MESSAGE.SET_DELAY_PERIOD, -1, 0, 0, period);
        }

        private void Delay_DryWet_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            dirty = true;

            // slider changed

            var slider = sender as Slider;

            slider.ToolTip = string.Format("{0:0.00}", slider.Value);

            // set dry->wet

            ushort dry_wet = (ushort)(slider.Value * 32768.0);
            CurrentPatch.delay.DryWet = dry_wet;
            Midi.SendMessage(Midi.MESSAGE.SET_DELAY_DRYWET, -1, 0, 0, dry_wet);
        }

        private void Delay_DryWet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking resets to 0.5, which the handler sends as 16384.
            Delay_DryWet.Value = 0.5;
        }

        private void Delay_Feedback_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            dirty = true;

            // slider changed

            var slider = sender as Slider;

            slider.ToolTip = string.Format("{0:0.00}", slider.Value);

            // set feedback

            ushort feedback = (ushort)(slider.Value * 32768.0);
            // The slider fraction is scaled by 32768.
            CurrentPatch.delay.Feedback = feedback;
            Midi.SendMessage(Midi.MESSAGE.SET_DELAY_FEEDBACK, -1, 0, 0, feedback);
        }

        private void Monophonic_Click(object sender, RoutedEventArgs e)
        {
            dirty = true;

            // Only the mode is changed here; the portamento setting is left as it is.
            CurrentPatch.voice.SetMonophonic();
            Midi.SendMessage(Midi.MESSAGE.SET_MONOPHONIC, -1, 0, 0, 1);
        }

        private void Polyphonic_Click(object sender, RoutedEventArgs e)
        {
            dirty = true;

            // Switching to polyphonic forces portamento off, the partner of Portamento_Click
            // forcing monophonic for any nonzero portamento. The radio button set here raises no
            // Click, so the model and the message are written directly.
            CurrentPatch.voice.SetPolyphonic();
            Midi.SendMessage(Midi.MESSAGE.SET_POLYPHONIC, -1, 0, 0, 1);

            // switch off portamento

            Portamento_off.IsChecked = true;
            CurrentPatch.voice.Portamento = 0;
            Midi.SendMessage(Midi.MESSAGE.SET_PORTAMENTO, -1, 0, 0, 0);
        }

        private void KeyboardVelCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Toggles the check box and then calls the click handler by hand, because setting
        /// IsChecked in code raises no Click.
        /// </summary>
        private void KeyboardVelCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // toggle vel switch

            Keyboard_Vel.IsChecked = !Keyboard_Vel.IsChecked;

            Keyboard_Vel_Click(Keyboard_Vel, new RoutedEventArgs());
        }

        private void Keyboard_Vel_Click(object sender, RoutedEventArgs e)
        {
            dirty = true;

            byte keyboard_vel = (byte)((sender as CheckBox).IsChecked.Value ? 1 : 0);

            CurrentPatch.voice.KeyboardVel = keyboard_vel;
            Midi.SendMessage(Midi.MESSAGE.SET_KEYBOARD_VEL, -1, 0, 0, keyboard_vel);
        }

        /// <summary>
        /// Turning split on turns oscillator sync and ring modulation off, each sent as its own
        /// message. Osc_Synch_Click and Ring_Mod_Click apply the reverse rule, so split never stays
        /// on together with either of them.
        /// </summary>
        private void Keyboard_Split_Click(object sender, RoutedEventArgs e)
        {
            dirty = true;

            byte keyboard_split = (byte)((sender as CheckBox).IsChecked.Value ? 1 : 0);

            CurrentPatch.voice.KeyboardSplit = keyboard_split;
            Midi.SendMessage(Midi.MESSAGE.SET_KEYBOARD_SPLIT, -1, 0, 0, keyboard_split);

            // switch off other keyboard option switches

            if (keyboard_split != 0)
            {
                // Setting IsChecked in code raises no Click, so the model and message are updated
                // here by hand.
                Osc_Synch.IsChecked = false;
                CurrentPatch.voice.OscSynch = 0;
                Midi.SendMessage(Midi.MESSAGE.SET_OSC_SYNCH, -1, 0, 0, 0);

                Ring_Mod.IsChecked = false;
                CurrentPatch.voice.RingMod = 0;
                Midi.SendMessage(Midi.MESSAGE.SET_RING_MOD, -1, 0, 0, 0);
            }
        }

        private void Retrigger_Click(object sender, RoutedEventArgs e)
        {
            dirty = true;

            byte retrigger = (byte)((sender as CheckBox).IsChecked.Value ? 1 : 0);

            CurrentPatch.voice.Retrigger = retrigger;
            Midi.SendMessage(Midi.MESSAGE.SET_RETRIGGER, -1, 0, 0, retrigger);
        }

        /// <summary>
        /// Turning sync on switches split off; turning it off changes nothing else.
        /// </summary>
        private void Osc_Synch_Click(object sender, RoutedEventArgs e)
        {
            dirty = true;

            byte osc_synch = (byte)((sender as CheckBox).IsChecked.Value ? 1 : 0);

            CurrentPatch.voice.OscSynch = osc_synch;
            Midi.SendMessage(Midi.MESSAGE.SET_OSC_SYNCH, -1, 0, 0, osc_synch);

            // switch off keyboard split

            if (osc_synch != 0)
            {
                Keyboard_Split.IsChecked = false;
                CurrentPatch.voice.KeyboardSplit = 0;
                Midi.SendMessage(Midi.MESSAGE.SET_KEYBOARD_SPLIT, -1, 0, 0, 0);
            }
        }

        /// <summary>
        /// Turning ring modulation on switches split off, the same rule as sync.
        /// </summary>
        private void Ring_Mod_Click(object sender, RoutedEventArgs e)
        {
            dirty = true;

            byte ring_mod = (byte)((sender as CheckBox).IsChecked.Value ? 1 : 0);

            CurrentPatch.voice.RingMod = ring_mod;
            Midi.SendMessage(Midi.MESSAGE.SET_RING_MOD, -1, 0, 0, ring_mod);

            // switch off keyboard split

            if (ring_mod != 0)
            {
                Keyboard_Split.IsChecked = false;
                CurrentPatch.voice.KeyboardSplit = 0;
                Midi.SendMessage(Midi.MESSAGE.SET_KEYBOARD_SPLIT, -1, 0, 0, 0);
            }
        }

        /// <summary>
        /// Reads which of the three radio buttons is checked and sends 0, 1 or 2. Any nonzero value
        /// also forces monophonic mode, since the model and message must follow the radio button
        /// that is set in code.
        /// </summary>
        private void Portamento_Click(object sender, RoutedEventArgs e)
        {
            dirty = true;

            // off/rate/time

            byte portamento = 0;

            if (Portamento_off.IsChecked.Value) portamento = 0;
            else if (Portamento_rate.IsChecked.Value) portamento = 1;
            else if (Portamento_time.IsChecked.Value) portamento = 2;

            CurrentPatch.voice.Portamento = portamento;
            Midi.SendMessage(Midi.MESSAGE.SET_PORTAMENTO, -1, 0, 0, portamento);

            // switch on monophonic

            if (portamento != 0)
            {
                Monophonic.IsChecked = true;
                CurrentPatch.voice.SetMonophonic();
                Midi.SendMessage(Midi.MESSAGE.SET_MONOPHONIC, -1, 0, 0, 1);
            }
        }

        private void Transpose_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            dirty = true;

            // slider changed

            Transpose.ToolTip = string.Format("{0:0} octaves", (int)Transpose.Value);

            // set transpose

            sbyte transpose = (sbyte)Transpose.Value;
            // Negative octaves are sent as two's-complement bits: −1 becomes 65535.
            CurrentPatch.voice.Transpose = transpose;
            Midi.SendMessage(Midi.MESSAGE.SET_TRANSPOSE, -1, 0, 0, (ushort)transpose);
        }

        private void Transpose_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking resets the transpose to zero; the handler sends it.
            Transpose.Value = 0.0;
        }

        /// <summary>
        /// Loads the factory preset stored in the item's tag. Setting preset lets Reload and the
        /// next and previous commands continue from it.
        /// </summary>
        private void PresetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // if patch unsaved, test if ok to execute command

            if (TestDirty() == MessageBoxResult.Cancel)
                return;

            // preset number

            preset = System.Convert.ToByte((e.Source as MenuItem).Tag);

            // set window title

            Title = "Bleep-o-tron Patch Editor - Preset #" + preset.ToString();

            // silence

            Midi.AllSoundOff();

            // load patch

            CurrentPatch.Preset(preset);
            InitGUI();

            // send patch to Bleep-o-tron

            CurrentPatch.Send();

            // not dirty

            dirty = false;
        }

        private void DevicesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Modal; the editor waits until the dialog closes.
            MidiDevicesDialog midiDevicesDialog = new MidiDevicesDialog();

            midiDevicesDialog.ShowDialog();
        }

        private void PianoCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Keeps a single piano window. A second command only focuses the existing one.
        /// </summary>
        private void PianoCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // already open

            if (PianoKeyboard != null)
            {
                // bring to front

                PianoKeyboard.Focus();

                // finished

                return;
            }

            // create

            PianoKeyboard = new Piano(this);

            // display

            PianoKeyboard.Show();
        }

        private void AllNotesOffCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void AllNotesOffCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // send all notes off to Bleep-o-tron

            Midi.AllNotesOff();
        }

        private void AllSoundOffCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void AllSoundOffCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // send all sound off to Bleep-o-tron

            Midi.AllSoundOff();
        }

        private void DownloadCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Resends the whole current patch after silencing and leaves dirty unchanged.
        /// </summary>
        private void DownloadCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // silence

            Midi.AllSoundOff();

            // send to Bleep-o-tron

            CurrentPatch.Send();
        }

        /// <summary>
        /// Stores the current patch into a user slot after confirmation. The program number is the
        /// slot plus 40, so slot 3 is program 43. The patch is sent first so the device holds the
        /// current edits when Store runs.
        /// </summary>
        private void StoreMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // get preset to store in

            byte store = System.Convert.ToByte((e.Source as MenuItem).Tag);

            byte midi_program = (byte)(40 + store);

            // are you sure ?

            if (MessageBox.Show("Store patch in memory ?",
                                "User patch #" + store.ToString() + " (MIDI program #" + midi_program.ToString() + ")",
                                MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;

            // silence

            Midi.AllSoundOff();

            // send patch to Bleep-o-tron

            CurrentPatch.Send();

            // store patch

            CurrentPatch.Store(store);
        }

        private void DefaultsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var defaultsDialog = new DefaultsDialog();

            defaultsDialog.ShowDialog();
        }

        /// <summary>
        /// Asks for confirmation before resetting the device.
        /// </summary>
        private void ResetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // are you sure ?

            if (MessageBox.Show("Reset Bleep-o-tron ?", "Reset", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;

            // reset Bleep-o-tron

            Midi.Reset();
        }

        /// <summary>
        /// Persisted at once, so the choice survives a restart.
        /// </summary>
        private void VelocityMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.OverrideVelocity = VelocityMenuItem.IsChecked;
            Properties.Settings.Default.Save();
        }

        private void StatusMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // MidiRx and MidiTx read this flag on every call, so the change takes effect
            // immediately.
            Properties.Settings.Default.MidiStatus = StatusMenuItem.IsChecked;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Clears dirty after the prompt, so any TestDirty call made while the window closes finds
        /// nothing to ask.
        /// </summary>
        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // if patch unsaved, test if ok to close

            if (TestDirty() == MessageBoxResult.Cancel)
                return;

            // close

            dirty = false;

            Application.Current.Shutdown();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Written by Alex Sample\nwww.sampleworks.example\n@sampleworks\nv1.0  (c) SampleWorks 2021", WindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Returns No when nothing has changed, so callers go ahead. Only Cancel should stop them.
        /// Yes saves first, and gives Cancel when the save is cancelled or fails.
        /// </summary>
        public MessageBoxResult TestDirty()
        {
            MessageBoxResult result = MessageBoxResult.No;

            if (dirty)
            {
                // test

                result = MessageBox.Show("Patch has changed - save patch ?",
                                         "Patch Editor",
                                         MessageBoxButton.YesNoCancel,
                                         MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    SavePatch();

                    // a save that did not happen leaves the patch dirty

                    if (dirty)
                        result = MessageBoxResult.Cancel;
                }
            }

            return result;
        }

        /// <summary>
        /// Reacts only to the C key and leaves every other key unhandled for the controls.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.C)
                return;

            e.Handled = true;

            // Held keys repeat KeyDown events. The handled flag makes each press send exactly one
            // note-on.
            if (!handled)
                Midi.NoteOn(MIDDLE_C);

            handled = true;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.C)
                return;

            e.Handled = true;

            // Releasing the key rearms note-on for the next press.
            handled = false;

            Midi.NoteOff(MIDDLE_C);
        }

        /// <summary>
        /// Called when MIDI input is seen. It does nothing unless the status option is on, and
        /// otherwise shows the description in the indicator.
        /// </summary>
        public void MidiRx(string description)
        {
            if (!Properties.Settings.Default.MidiStatus)
                return;

            MidiIn.Text = "MIDI IN (" + description + ")";
            MidiIn.Visibility = Visibility.Visible;

            // Stopping and then starting restarts the 500 ms countdown, so the indicator stays
            // visible while messages keep arriving and hides 500 ms after the last one.
            MidiInTimer.Stop();
            MidiInTimer.Start();
        }

        public void MidiTx(string description)
        {
            if (!Properties.Settings.Default.MidiStatus)
                return;

            MidiOut.Text = "MIDI OUT (" + description + ")";
            MidiOut.Visibility = Visibility.Visible;

            // Same restart pattern as the input indicator.
            MidiOutTimer.Stop();
            MidiOutTimer.Start();
        }

        /// <summary>
        /// The timer stops itself, so each burst of activity hides the indicator only once.
        /// </summary>
        private void MidiInTimer_Tick(object sender, EventArgs e)
        {
            MidiInTimer.Stop();
            MidiIn.Visibility = Visibility.Hidden;
        }

        private void MidiOutTimer_Tick(object sender, EventArgs e)
        {
            MidiOutTimer.Stop();
            MidiOut.Visibility = Visibility.Hidden;
        }
    }
}
