/*
 * WPF user control that previews a 128-step blink pattern by animating its own TheColor dependency
 * property. The pattern comes from two 64-bit masks: LowField supplies steps 0-63 and HighField
 * steps 64-127, where a set bit shows OnColor and a clear bit shows OffColor. Checking the toggle
 * button builds a fresh storyboard and starts it looping, and unchecking it or setting CanFlash to
 * false stops it. While the animation runs, the High and Low child controls are disabled with no
 * bit highlighted.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// Interaction logic for FlashPatternControl.xaml
    /// </summary>
    public partial class FlashPatternControl : UserControl
    {


        /// <summary>
        /// Plain properties that are read only when the animation is built, so changes take effect
        /// at the next start.
        /// </summary>
        public SolidColorBrush OnColor { get; set; }
        public SolidColorBrush OffColor { get; set; }

        /// <summary>
        /// Rebuilt on every start; it stays null until the first start, which EndAnimation and the
        /// unchecked handler allow for.
        /// </summary>
        ColorAnimationUsingKeyFrames _BlinkerAnimation;
        Storyboard _BlinkBoard;


        public FlashPatternControl()
        {
            InitializeComponent();

            // The default time slice also sets the step length that BuildAnimation uses.
            RadioTimeSlice = DX80MultiHopRadio.TimeSlice.Fortyms;
            OnColor = Brushes.Green;
            OffColor = Brushes.BlanchedAlmond;
            // Starts on the same shade as the default OffColor.
            TheColor = Colors.BlanchedAlmond;
        }

        public bool CanFlash
        {
            get { return (bool)base.GetValue(CanFlashProperty); }
            set { base.SetValue(CanFlashProperty, value); }
        }
        public static readonly DependencyProperty CanFlashProperty =
            DependencyProperty.Register("CanFlash", typeof(bool), typeof(FlashPatternControl),
            new PropertyMetadata(true, new PropertyChangedCallback(CanFlash_Changed)));

        private static void CanFlash_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to false has an effect: it runs the unchecked handler on tbutton,
            // which stops the storyboard and restores the button text and child controls without
            // changing the button's checked state.
            if (d is FlashPatternControl && e.NewValue is bool && (bool)(e.NewValue) == false)
            {
                (d as FlashPatternControl).ToggleButton_Unchecked((d as FlashPatternControl).tbutton, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Bind this property to the time slice of the radio
        /// </summary>
        public DX80MultiHopRadio.TimeSlice RadioTimeSlice
        {
            // Its numeric enum value is used directly as the number of milliseconds per pattern
            // step.
            get { return (DX80MultiHopRadio.TimeSlice)base.GetValue(RadioTimeSliceProperty); }
            set { base.SetValue(RadioTimeSliceProperty, value);

            }
        }
        public static readonly DependencyProperty RadioTimeSliceProperty =
            DependencyProperty.Register("RadioTimeSlice", typeof(DX80MultiHopRadio.TimeSlice),
            typeof(FlashPatternControl), new PropertyMetadata(DX80MultiHopRadio.TimeSlice.Fortyms));
        

        /// <summary>
        /// Upper 64 steps of the pattern; bit 0 is step 64.
        /// </summary>
        public ulong HighField
        {
            get { return (ulong)base.GetValue(HighFieldProperty); }
            set { base.SetValue(HighFieldProperty, value); }
        }
        /// <summary>
        /// Lower 64 steps of the pattern; bit 0 is step 0.
        /// </summary>
        public ulong LowField
        {
            get { return (ulong)base.GetValue(LowFieldProperty); }
            set { base.SetValue(LowFieldProperty, value); }
        }
        public static readonly DependencyProperty HighFieldProperty =
            DependencyProperty.Register("HighField", typeof(ulong),
            typeof(FlashPatternControl), new PropertyMetadata(0ul));
        public static readonly DependencyProperty LowFieldProperty =
            DependencyProperty.Register("LowField", typeof(ulong),
            typeof(FlashPatternControl), new PropertyMetadata(0ul));
        

        public Color TheColor
        {
            get { return (Color)base.GetValue(TheColorProperty); }
            set { base.SetValue(TheColorProperty, value); }
        }
        public static readonly DependencyProperty TheColorProperty =
            DependencyProperty.Register("TheColor", typeof(Color),
            typeof(FlashPatternControl), new PropertyMetadata(Colors.BlanchedAlmond));
        


        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if(sender is ToggleButton)
            {
                /* Build Animation */
                (sender as ToggleButton).Content = "Stop animation";
                // A value of -1 clears any highlighted bit before the controls are disabled.
                High.HighLightedBit = -1;
                Low.HighLightedBit = -1;
                BuildAnimation();
                High.IsEnabled = false;
                Low.IsEnabled = false;
                // The masks have already been copied into key frames, so edits made after this
                // point would not appear until the next start.
                _BlinkBoard.Begin();

            }
        }

        private void BuildAnimation()
        {

            _BlinkerAnimation = new ColorAnimationUsingKeyFrames();

            /* SET TWO COUNTERS TO LOOP THROUGH BOTH SETS OF FIELDS */

            ulong FieldMask = this.LowField;
            ulong FieldBit = 0x0000000000000000;
            SolidColorBrush ColBrush = OffColor;

            // Each pass adds one key frame at i time slices. Example: i = 0 tests LowField bit 0
            // at 0 ms, i = 63 tests bit 63, and at i = 64 the mask switches to HighField and the
            // bit restarts at 1.
            for (int i = 0; i < 128; i++)
            {
                if (i == 64)
                {
                    FieldMask = HighField;
                    // Reset to 0 so that the step below turns it into 1, rather than shifting bit
                    // 63 out to zero.
                    FieldBit = 0x0000000000000000;
                }

                if (FieldBit == 0)
                {
                    FieldBit = 1;
                }
                else
                {
                    FieldBit <<= 1;
                }

                if ((FieldMask & FieldBit) != 0x0000000000000000)
                {
                    ColBrush = OnColor;
                }
                else
                {
                    ColBrush = OffColor;
                }
                // Discrete frames hold each color until the next frame's time, giving square
                // on/off steps.
                _BlinkerAnimation.KeyFrames.Add(
                    new DiscreteColorKeyFrame(ColBrush.Color,
                                KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(i * (int)RadioTimeSlice)))

                                    );
            }
            // A duration of 128 slices makes the last frame hold for one full slice before the
            // loop restarts at step 0.
            _BlinkBoard = new Storyboard
            {
                Duration = TimeSpan.FromMilliseconds(128 * (int)RadioTimeSlice), /* max duration */
                RepeatBehavior = RepeatBehavior.Forever
            };

            _BlinkBoard.Children.Add(_BlinkerAnimation);
            // The storyboard animates this control's own TheColor, so anything bound to that
            // property shows the blink.
            Storyboard.SetTarget(_BlinkerAnimation, this);
            Storyboard.SetTargetProperty(_BlinkerAnimation,
                new PropertyPath(TheColorProperty)
                    );
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {

            if (sender is ToggleButton)
            {
                // _BlinkBoard is null until the animation has been started once.
                _BlinkBoard?.Stop();
                High.HighLightedBit = -1; /* reset color of all checkboxes */
                Low.HighLightedBit = -1;
                (sender as ToggleButton).Content = "Start animation";
                // Editing is re-enabled only here; EndAnimation stops the storyboard without doing
                // this.
                High.IsEnabled = true;
                Low.IsEnabled = true;
            }
        }

        public void EndAnimation()
        {
            // Stops playback only; the toggle button's text, its checked state and the disabled
            // High and Low controls are left as they are.
            if (_BlinkBoard != null)
            {
                _BlinkBoard.Stop();
            }
        }
    }
}
