/*
 * Shows a 64-bit value as eight WordCheckBoxes groups and keeps the value and its eight byte
 * properties in step. Setting ULongWord splits it with BitConverter, and SetBytes pushes each byte
 * into ByteW0–ByteW7. Changing one ByteW property instead patches that single byte back into
 * ULongWord in WordChanged. Two flags, DisableWordUpdate and DisableULongWordUpdate, stop each
 * direction from re-triggering the other while it writes. ByteOrdering picks which group and which
 * ByteW property receives byte 0, and HighLightedBit uses the same choice to find the group for a
 * bit, while Time and IsHighWord feed the six time labels built by UpdateLabels.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// Interaction logic for ULongToCheckBoxes.xaml
    /// </summary>
    public partial class ULongToCheckBoxes : UserControl
    {
        /// <summary>
        /// Backing field for IsHighWord; set it through the property so the labels are recomputed.
        /// </summary>
        private bool _IsHighWord;
        /// <summary>
        /// Bit 0–63 currently highlighted across all eight groups, or -1 for none; HighLightedBit
        /// reads it to clear the old highlight before setting a new one.
        /// </summary>
        private int _HighlightedBit;
        /// <summary>
        /// Group-index table used for left ordering: index 0 is W0 and index 7 is W7.
        /// </summary>
        private Dictionary<int, WordCheckBoxes> _MSByteLeft;
        /// <summary>
        /// Reverse table used for right ordering: index 0 is W7 and index 7 is W0, so byte 0 lands
        /// in the right-most group.
        /// </summary>
        private Dictionary<int, WordCheckBoxes> _MSByteRight;

        public ULongToCheckBoxes()
        {
            InitializeComponent();

            // Both guards start off, so the first change in either direction propagates.
            this.DisableWordUpdate = false;
            this.DisableULongWordUpdate = false;
            // Goes through the property setter, so UpdateLabels runs and fills the labels for the
            // low range.
            this.IsHighWord = false;
            this.Time = DX80MultiHopRadio.TimeSlice.Fortyms;
            // Assigned to the field, not the property: CurrentOrdering is still null here, and the
            // setter would index into it to clear the bit it thinks is highlighted (0 by default).
            this._HighlightedBit = -1;

            // Setup look up table for the left-most signifcant byte
            this._MSByteLeft = new Dictionary<int, WordCheckBoxes>();
            this._MSByteLeft.Add(0, this.W0);
            this._MSByteLeft.Add(1, this.W1);
            this._MSByteLeft.Add(2, this.W2);
            this._MSByteLeft.Add(3, this.W3);
            this._MSByteLeft.Add(4, this.W4);
            this._MSByteLeft.Add(5, this.W5);
            this._MSByteLeft.Add(6, this.W6);
            this._MSByteLeft.Add(7, this.W7);

            // Setup lookup table for the right-most significant byte
            this._MSByteRight = new Dictionary<int, WordCheckBoxes>();
            this._MSByteRight.Add(0, this.W7);
            this._MSByteRight.Add(1, this.W6);
            this._MSByteRight.Add(2, this.W5);
            this._MSByteRight.Add(3, this.W4);
            this._MSByteRight.Add(4, this.W3);
            this._MSByteRight.Add(5, this.W2);
            this._MSByteRight.Add(6, this.W1);
            this._MSByteRight.Add(7, this.W0);

            // Both orderings must be assigned after the tables above exist. ByteOrdering's setter
            // stores one of the tables, and BitOrdering pushes right ordering into every group.
            this.BitOrdering = LargestBit.right;
            this.ByteOrdering = LargestBit.right;
        }

        /// <summary>
        /// Holds either _MSByteLeft or _MSByteRight; ByteOrdering reports which one by comparing
        /// references.
        /// </summary>
        private Dictionary<int, WordCheckBoxes> CurrentOrdering { get; set; }

        /// <summary>
        /// Values outside -1–63 are ignored without error. The old bit is cleared first; then
        /// value/8 picks a group through CurrentOrdering and value%8 picks the box inside it. For
        /// example, 13 gives group index 1 and bit 5, which is W1 under left ordering and W6 under
        /// right.
        /// </summary>
        public int HighLightedBit
        {
            get
            {
                return _HighlightedBit;
            }
            set
            {
                if (value >= -1  && value <= 63)
                {
                    int wordIndex = 0;

                    if (_HighlightedBit != -1)
                    {
                        wordIndex = _HighlightedBit / 8;
                        this.CurrentOrdering[wordIndex].HighlightedBit = -1;
                    }

                    if(value >= 0)
                    {
                        wordIndex = value / 8;
                        this.CurrentOrdering[wordIndex].HighlightedBit = value % 8;
                    }

                    _HighlightedBit = value;
                }
            }
        }

        /// <summary>
        /// Reads W0's ordering only. The setter writes all eight groups so that they agree whenever
        /// the ordering is set here.
        /// </summary>
        public LargestBit BitOrdering
        {
            get
            {
                return this.W0.BitOrdering;
            }
            set
            {
                this.W0.BitOrdering = value;
                this.W1.BitOrdering = value;
                this.W2.BitOrdering = value;
                this.W3.BitOrdering = value;
                this.W4.BitOrdering = value;
                this.W5.BitOrdering = value;
                this.W6.BitOrdering = value;
                this.W7.BitOrdering = value;
            }
        }

        public LargestBit ByteOrdering
        {
            get
            {
                // Reference comparison: anything other than the left table reads as right,
                // including null before the constructor assigns a table.
                if(this.CurrentOrdering != this._MSByteLeft)
                {
                    return LargestBit.right;
                }
                else
                {
                    return LargestBit.left;
                }
            }
            set
            {
                this.CurrentOrdering = (value == LargestBit.left) ? this._MSByteLeft : this._MSByteRight;
            }
        }

        #region AutoUpdateFields
        /// <summary>
        /// Raised by SetBytes while it writes ByteW0–ByteW7, so WordChanged does not rebuild
        /// ULongWord from a half-updated set of bytes.
        /// </summary>
        private bool DisableWordUpdate { get; set; }
        /// <summary>
        /// Raised by WordChanged while it writes ULongWord, so LongWordChanged does not split the
        /// new value back into the byte properties it came from.
        /// </summary>
        private bool DisableULongWordUpdate { get; set; }
        #endregion
        /// <summary>
        /// When true, UpdateLabels shifts every label by 66 slots to show the upper range.
        /// </summary>
        public bool IsHighWord
        {
            get
            {
                return _IsHighWord;
            }
            set
            {
                _IsHighWord = value;
                this.UpdateLabels();
            }
        }

        #region DependencyProperty_Time
        public DX80MultiHopRadio.TimeSlice Time
        {
            get { return (DX80MultiHopRadio.TimeSlice)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        /// <summary>
        /// The default matches the constructor's assignment; each change re-runs UpdateLabels
        /// through TimeChanged.
        /// </summary>
        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register("Time", typeof(DX80MultiHopRadio.TimeSlice), typeof(ULongToCheckBoxes), new PropertyMetadata(DX80MultiHopRadio.TimeSlice.Fortyms, TimeChanged));

        public static void TimeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and receives a plain DependencyObject, so the type is checked
            // before the cast.
            if (obj is ULongToCheckBoxes)
            {
                (obj as ULongToCheckBoxes).UpdateLabels();
            }
        }

        #endregion

        #region DependencyProperty_Text_Accessors
        public string StartText
        {
            get { return (string)GetValue(StartTextProperty); }
            set { SetValue(StartTextProperty, value); }
        }

        public string MidText
        {
            get { return (string)GetValue(MidTextProperty); }
            set { SetValue(MidTextProperty, value); }
        }

        public string EndText
        {
            get { return (string)GetValue(EndTextProperty); }
            set { SetValue(EndTextProperty, value); }
        }

        public string R2StartText
        {
            get { return (string)GetValue(R2StartTextProperty); }
            set { SetValue(R2StartTextProperty, value); }
        }

        public string R2MidText
        {
            get { return (string)GetValue(R2MidTextProperty); }
            set { SetValue(R2MidTextProperty, value); }
        }

        public string R2EndText
        {
            get { return (string)GetValue(R2EndTextProperty); }
            set { SetValue(R2EndTextProperty, value); }
        }

        #endregion

        #region DependencyProperties
        /// <summary>
        /// One of six label texts written by UpdateLabels; each is empty until it runs.
        /// </summary>
        public static readonly DependencyProperty StartTextProperty =
            DependencyProperty.Register("StartText", typeof(string), typeof(ULongToCheckBoxes), new PropertyMetadata(""));

        public static readonly DependencyProperty MidTextProperty =
            DependencyProperty.Register("MidText", typeof(string), typeof(ULongToCheckBoxes), new PropertyMetadata(""));

        public static readonly DependencyProperty EndTextProperty =
            DependencyProperty.Register("EndText", typeof(string), typeof(ULongToCheckBoxes), new PropertyMetadata(""));

        public static readonly DependencyProperty R2StartTextProperty =
            DependencyProperty.Register("R2StartText", typeof(string), typeof(ULongToCheckBoxes), new PropertyMetadata(""));

        public static readonly DependencyProperty R2MidTextProperty =
            DependencyProperty.Register("R2MidText", typeof(string), typeof(ULongToCheckBoxes), new PropertyMetadata(""));

        public static readonly DependencyProperty R2EndTextProperty =
            DependencyProperty.Register("R2EndText", typeof(string), typeof(ULongToCheckBoxes), new PropertyMetadata(""));

        /// <summary>
        /// Each change runs LongWordChanged, which spreads the value over the eight byte
        /// properties.
        /// </summary>
        public static readonly DependencyProperty ULongWordProperty =
            DependencyProperty.Register("ULongWord", typeof(ulong), typeof(ULongToCheckBoxes), new PropertyMetadata((ulong)0, LongWordChanged));

        /// <summary>
        /// All eight byte properties share WordChanged, which tells them apart by their registered
        /// name.
        /// </summary>
        public static readonly DependencyProperty ByteW0Property =
            DependencyProperty.Register("ByteW0", typeof(byte), typeof(ULongToCheckBoxes), new PropertyMetadata((byte)0, WordChanged));

        public static readonly DependencyProperty ByteW1Property =
            DependencyProperty.Register("ByteW1", typeof(byte), typeof(ULongToCheckBoxes), new PropertyMetadata((byte)0, WordChanged));

        public static readonly DependencyProperty ByteW2Property =
            DependencyProperty.Register("ByteW2", typeof(byte), typeof(ULongToCheckBoxes), new PropertyMetadata((byte)0, WordChanged));

        public static readonly DependencyProperty ByteW3Property =
            DependencyProperty.Register("ByteW3", typeof(byte), typeof(ULongToCheckBoxes), new PropertyMetadata((byte)0, WordChanged));

        public static readonly DependencyProperty ByteW4Property =
            DependencyProperty.Register("ByteW4", typeof(byte), typeof(ULongToCheckBoxes), new PropertyMetadata((byte)0, WordChanged));

        public static readonly DependencyProperty ByteW5Property =
            DependencyProperty.Register("ByteW5", typeof(byte), typeof(ULongToCheckBoxes), new PropertyMetadata((byte)0, WordChanged));

        public static readonly DependencyProperty ByteW6Property =
            DependencyProperty.Register("ByteW6", typeof(byte), typeof(ULongToCheckBoxes), new PropertyMetadata((byte)0, WordChanged));

        public static readonly DependencyProperty ByteW7Property =
            DependencyProperty.Register("ByteW7", typeof(byte), typeof(ULongToCheckBoxes), new PropertyMetadata((byte)0, WordChanged));
        #endregion

        #region AccessorMethodsForLConversionLogicControl
        /// <summary>
        /// The whole 64-bit value; the ByteW properties below hold its eight bytes according to
        /// ByteOrdering.
        /// </summary>
        public ulong ULongWord
        {
            get { return (ulong)GetValue(ULongWordProperty); }
            set { SetValue(ULongWordProperty, value); }
        }

        public byte ByteW0
        {
            get { return (byte)GetValue(ByteW0Property); }
            set { SetValue(ByteW0Property, value); }
        }

        public byte ByteW1
        {
            get { return (byte)GetValue(ByteW1Property); }
            set { SetValue(ByteW1Property, value); }
        }

        public byte ByteW2
        {
            get { return (byte)GetValue(ByteW2Property); }
            set { SetValue(ByteW2Property, value); }
        }

        public byte ByteW3
        {
            get { return (byte)GetValue(ByteW3Property); }
            set { SetValue(ByteW3Property, value); }
        }

        public byte ByteW4
        {
            get { return (byte)GetValue(ByteW4Property); }
            set { SetValue(ByteW4Property, value); }
        }

        public byte ByteW5
        {
            get { return (byte)GetValue(ByteW5Property); }
            set { SetValue(ByteW5Property, value); }
        }

        public byte ByteW6
        {
            get { return (byte)GetValue(ByteW6Property); }
            set { SetValue(ByteW6Property, value); }
        }

        public byte ByteW7
        {
            get { return (byte)GetValue(ByteW7Property); }
            set { SetValue(ByteW7Property, value); }
        }

        #endregion

        #region PrivateMethods

        private static void LongWordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ULongToCheckBoxes;

            if(!control.DisableULongWordUpdate)
            {
                // BitConverter lays the bytes out in machine order, so on a little-endian machine
                // index 0 is the least significant byte.
                var bitsToSet = BitConverter.GetBytes((ulong)e.NewValue);
                control.SetBytes(bitsToSet);
            }
        }

        private static void WordChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as ULongToCheckBoxes;

            if(!control.DisableWordUpdate)
            {
                // Raised before ULongWord is written below, so LongWordChanged skips re-splitting;
                // the other byte properties already hold their bytes.
                control.DisableULongWordUpdate = true;
                
                // DependencyProperty.ToString returns the registered name, such as "ByteW7", and
                // BytePropertyToShift turns that name into an index into the byte array.
                int shiftIndex = BytePropertyToShift(e.Property.ToString(), control.ByteOrdering);

                // Starts from the current value so that only one byte changes. For example, with
                // right ordering, ULongWord 0 and ByteW7 set to 1 give index 0, so on a
                // little-endian machine ULongWord becomes 1.
                var byteArray = BitConverter.GetBytes(control.ULongWord);
                byteArray[shiftIndex] = (byte)e.NewValue;

                control.ULongWord = BitConverter.ToUInt64(byteArray, 0);
                control.DisableULongWordUpdate = false;
            }
        }

        /// <summary>
        /// Expects the 8-byte array from BitConverter.GetBytes; indexing past a shorter array would
        /// throw.
        /// </summary>
        private void SetBytes(byte[] bytesToSet)
        {
            this.DisableWordUpdate = true;

            // Left ordering puts byte n into ByteWn; right ordering puts it into ByteW(7-n), so
            // byte 0 goes to ByteW7. This mapping has to stay the inverse of BytePropertyToShift,
            // or a round trip through WordChanged would move bytes.
            for (int iteration = 0; iteration < 8; iteration++)
            {
                switch(iteration)
                {
                    case 0:
                        if(this.ByteOrdering == LargestBit.left)
                            this.ByteW0 = bytesToSet[iteration];
                        else
                            this.ByteW7 = bytesToSet[iteration];
                        break;
                    case 1:
                        if (this.ByteOrdering == LargestBit.left)
                            this.ByteW1 = bytesToSet[iteration];
                        else
                            this.ByteW6 = bytesToSet[iteration];
                        break;
                    case 2:
                        if (this.ByteOrdering == LargestBit.left)
                            this.ByteW2 = bytesToSet[iteration];
                        else
                            this.ByteW5 = bytesToSet[iteration];
                        break;
                    case 3:
                        if (this.ByteOrdering == LargestBit.left)
                            this.ByteW3 = bytesToSet[iteration];
                        else
                            this.ByteW4 = bytesToSet[iteration];
                        break;
                    case 4:
                        if (this.ByteOrdering == LargestBit.left)
                            this.ByteW4 = bytesToSet[iteration];
                        else
                            this.ByteW3 = bytesToSet[iteration];
                        break;
                    case 5:
                        if (this.ByteOrdering == LargestBit.left)
                            this.ByteW5 = bytesToSet[iteration];
                        else
                            this.ByteW2 = bytesToSet[iteration];
                        break;
                    case 6:
                        if (this.ByteOrdering == LargestBit.left)
                            this.ByteW6 = bytesToSet[iteration];
                        else
                            this.ByteW1 = bytesToSet[iteration];
                        break;
                    case 7:
                        if (this.ByteOrdering == LargestBit.left)
                            this.ByteW7 = bytesToSet[iteration];
                        else
                            this.ByteW0 = bytesToSet[iteration];
                        break;
                    default:
                        break;
                }
            }

            this.DisableWordUpdate = false;
        }

        /// <summary>
        /// Returns the byte index for a ByteW property: n for ByteWn under left ordering, 7-n under
        /// right. An unrecognised name gives 0, or 7 under right.
        /// </summary>
        private static int BytePropertyToShift(string propName, LargestBit order)
        {
            int shifts = 0;

            switch (propName)
            {
                case "ByteW0":
                    shifts = 0;
                    break;
                case "ByteW1":
                    shifts = 1;
                    break;
                case "ByteW2":
                    shifts = 2;
                    break;
                case "ByteW3":
                    shifts = 3;
                    break;
                case "ByteW4":
                    shifts = 4;
                    break;
                case "ByteW5":
                    shifts = 5;
                    break;
                case "ByteW6":
                    shifts = 6;
                    break;
                case "ByteW7":
                    shifts = 7;
                    break;
                default:
                    break;
            }

            if (order == LargestBit.right)
            {
                // Subtracting 7 and taking the absolute value gives 7-n for n in 0–7; for example,
                // ByteW2 gives 5.
                shifts -= 7;
                shifts = Math.Abs(shifts);
            }
                
            return shifts;
        }

        /// <summary>
        /// Each label is a slot count times the integer value of Time, followed by "ms". The first
        /// row marks slots 0, 16 and 32 and the second row 33, 49 and 65. IsHighWord adds 66 to
        /// each, so the high range runs from slot 66 to 131.
        /// </summary>
        private void UpdateLabels()
        {
            int highstart = 0;

            if (this.IsHighWord)
            {
                highstart = 66;
            }

            // With IsHighWord true, for example, this gives 66 × (int)Time and MidText gives 82 ×
            // (int)Time.
            this.StartText = string.Format("{0}ms", highstart * (int)this.Time);
            this.MidText = string.Format("{0}ms", (highstart + 16) * (int)this.Time);
            this.EndText = string.Format("{0}ms", (highstart + 32) * (int)this.Time);

            this.R2StartText = string.Format("{0}ms", (highstart + 33) * (int)this.Time);
            this.R2MidText = string.Format("{0}ms", (highstart + 49) * (int)this.Time);
            this.R2EndText = string.Format("{0}ms", (highstart + 65) * (int)this.Time);
        }
        #endregion
    }
}
