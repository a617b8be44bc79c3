/*
 * Shows one byte as eight check boxes and keeps the byte property Word and the boxes in agreement.
 * Setting Word runs WordUpdated, which splits it into eight flags that SetUnSetBits applies to the
 * boxes through CurrentOrdering. Ticking a box runs cb_Checked, which sets or clears one bit of
 * Word. DisableCheckedCallback is raised while SetUnSetBits writes the boxes, so those writes
 * don't come back as bit edits. BitOrdering chooses whether bit 0 is cb0 or cb7, and
 * HighlightedBit colours the box for a bit using the same table.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// Interaction logic for WordCheckBoxes.xaml
    /// </summary>
    public partial class WordCheckBoxes : UserControl
    {
        /// <summary>
        /// Bit-to-box table for left ordering, with bit 0 at cb0.
        /// </summary>
        private Dictionary<int, CheckBox> _MSBLeft;
        /// <summary>
        /// Bit-to-box table for right ordering, with bit 0 at cb7 and bit 7 at cb0.
        /// </summary>
        private Dictionary<int, CheckBox> _MSBRight;
        /// <summary>
        /// Bit 0–7 whose box is coloured, or -1 for none.
        /// </summary>
        private int _HighlightedBit;

        public WordCheckBoxes()
        {
            InitializeComponent();
            this._MSBLeft = new Dictionary<int, CheckBox>();
            this._MSBLeft.Add(0, this.cb0);
            this._MSBLeft.Add(1, this.cb1);
            this._MSBLeft.Add(2, this.cb2);
            this._MSBLeft.Add(3, this.cb3);
            this._MSBLeft.Add(4, this.cb4);
            this._MSBLeft.Add(5, this.cb5);
            this._MSBLeft.Add(6, this.cb6);
            this._MSBLeft.Add(7, this.cb7);

            this._MSBRight = new Dictionary<int, CheckBox>();
            this._MSBRight.Add(7, this.cb0);
            this._MSBRight.Add(6, this.cb1);
            this._MSBRight.Add(5, this.cb2);
            this._MSBRight.Add(4, this.cb3);
            this._MSBRight.Add(3, this.cb4);
            this._MSBRight.Add(2, this.cb5);
            this._MSBRight.Add(1, this.cb6);
            this._MSBRight.Add(0, this.cb7);

            // Lets bindings on tbDesc resolve against this control's own properties.
            this.tbDesc.DataContext = this;
            // Must follow building both tables, because the setter stores one of them.
            this.BitOrdering = LargestBit.left;
            this.DisableCheckedCallback = false;
            // Assigned to the field directly, so no box has its background reset by the setter.
            this._HighlightedBit = -1;

        }

        /// <summary>
        /// Values outside -1–7 are ignored. The old box is set to White rather than back to its
        /// earlier brush, and the new box turns YellowGreen.
        /// </summary>
        public int HighlightedBit
        {
            get
            {
                return _HighlightedBit;
            }
            set
            {
                if (value >= -1 && value <= 7)
                {
                    if (_HighlightedBit != -1)
                    {
                        this.CurrentOrdering[_HighlightedBit].Background = Brushes.White;
                    }

                    if(value >= 0)
                    {
                        this.CurrentOrdering[value].Background = Brushes.YellowGreen;
                    }

                    _HighlightedBit = value;
                }
            }
        }

        public LargestBit BitOrdering
        {
            get
            {
                // Reference comparison against the left table; any other table reads as right.
                if(this.CurrentOrdering != this._MSBLeft)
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
                if(value == LargestBit.left)
                {
                    this.CurrentOrdering = this._MSBLeft;
                }
                else
                {
                    this.CurrentOrdering = this._MSBRight;
                }
            }
        }

        #region AutoUpdateFields
        /// <summary>
        /// Public, so callers can also mute cb_Checked; SetUnSetBits raises it while it writes the
        /// boxes.
        /// </summary>
        public bool DisableCheckedCallback { get; set; }
        private Dictionary<int, CheckBox> CurrentOrdering { get; set; }

        #endregion

        #region DependencyProperty_Accessors
        public Visibility DescriptionVisibility
        {
            get { return (Visibility)(GetValue(DescriptionVisibilityProperty)); }
            set { SetValue(DescriptionVisibilityProperty, value); }
        }

        public int CheckBoxMargin
        {
            get { return (int)GetValue(CheckBoxMarginProperty); }
            set { SetValue(CheckBoxMarginProperty, value); }
        }

        public HorizontalAlignment TextAlign
        {
            get { return (HorizontalAlignment)GetValue(TextAlignProperty); }
            set { SetValue(TextAlignProperty, value); }
        }

        #endregion

        #region DescriptionAccessors

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        #endregion

        #region DependencyProperties
        public static readonly DependencyProperty DescriptionVisibilityProperty =
            DependencyProperty.Register("DescriptionVisibility", typeof(Visibility), typeof(WordCheckBoxes), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty CheckBoxMarginProperty =
            DependencyProperty.Register("CheckBoxMargin", typeof(int), typeof(WordCheckBoxes), new PropertyMetadata(2));

        public static readonly DependencyProperty TextAlignProperty =
            DependencyProperty.Register("TextAlign", typeof(HorizontalAlignment), typeof(WordCheckBoxes), new PropertyMetadata(HorizontalAlignment.Center));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(WordCheckBoxes), new PropertyMetadata(""));

        public static readonly DependencyProperty WordProperty =
            DependencyProperty.Register("Word", typeof(byte), typeof(WordCheckBoxes), new PropertyMetadata((byte)0,WordUpdated));
        #endregion

        #region AccessorMethodsForLConversionLogicControl
        public byte Word
        {
            get { return (byte)GetValue(WordProperty); }
            set { SetValue(WordProperty, value); }
        }

        #endregion

        #region PrivateMethods
        /// <summary>
        /// Handles both states: IsChecked true sets the box's bit, and anything else clears it. Tag
        /// must parse as an integer. Under right ordering it maps to 7 minus the tag, so Tag 2
        /// gives bit 5 and mask 0x20.
        /// </summary>
        private void cb_Checked(object sender, RoutedEventArgs e)
        {
            if(sender is CheckBox && !this.DisableCheckedCallback)
            {
                CheckBox cb = sender as CheckBox;

                int cb_index = int.Parse(cb.Tag.ToString());

                if (this.BitOrdering == LargestBit.right)
                {
                    cb_index -= 7;
                    cb_index = Math.Abs(cb_index);
                }

                int shiftBits = 1 << cb_index;

                if(cb.IsChecked == true)
                {
                    // Writing Word fires WordUpdated, which rewrites all boxes with this callback
                    // muted, so the handler is not re-entered.
                    this.Word |= (byte)shiftBits;
                }
                else
                {
                    // Casting the inverted mask to byte keeps every other bit; for example, 0xFF
                    // with mask 0x20 becomes 0xDF.
                    this.Word &= (byte)~shiftBits;
                }
                
            }
        }

        public static void WordUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // bits[i] is bit i of the new byte. For example, 5 sets bits 0 and 2, which are cb0
            // and cb2 under left ordering and cb7 and cb5 under right.
            int wordvalue = (byte)e.NewValue;
            bool[] bits = new bool[8];

            for (int i = 0; i < 8; ++i)
            {
                bits[i] = (wordvalue & (1 << i)) == (1 << i);
            }

            (d as WordCheckBoxes).SetUnSetBits(bits);
        }

        private void SetUnSetBits(bool[] onOff)
        {
            // Without this flag, each IsChecked write would fire cb_Checked and rewrite Word
            // partway through the loop.
            this.DisableCheckedCallback = true;

            for (int i = 0; i < 8; ++i)
            {
                this.CurrentOrdering[i].IsChecked = onOff[i];
            }

            this.DisableCheckedCallback = false;
        }

        #endregion
    }
}
