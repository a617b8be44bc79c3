/*
 * Shows a 16-bit value as two rows of eight check boxes and keeps the value and the rows in step.
 * A change to BitField is split into bytes that are written to the Word of the Upper and Lower
 * controls, and a change to UpperByte or LowerByte is merged back into BitField. Two private flags
 * stop each direction of this sync from feeding back into the other. AvailableInputs chooses which
 * input numbers, 1 to 16, get a visible labelled check box, and a row with none of them is hidden.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// Interaction logic for ExtendedInRead.xaml
    /// </summary>
    public partial class ExtendedInRead : UserControl
    {
        #region DependencyProperties

        /// <summary>
        /// Both byte properties default to 0, and through BytesUpdated each change is merged into
        /// the matching half of BitField.
        /// </summary>
        public static readonly DependencyProperty LowerByteProperty =
            DependencyProperty.Register
                (
                "LowerByte", typeof(byte), typeof(ExtendedInRead), new PropertyMetadata((byte)0, BytesUpdated));

        public static readonly DependencyProperty UpperByteProperty =
            DependencyProperty.Register
                (
                "UpperByte", typeof(byte), typeof(ExtendedInRead), new PropertyMetadata((byte)0, BytesUpdated));

        /// <summary>
        /// Defaults to 0; BitFieldUpdated pushes each change out to the two byte rows.
        /// </summary>
        public static readonly DependencyProperty BitFieldProperty =
            DependencyProperty.Register
                (
                "BitField", typeof(UInt16), typeof(ExtendedInRead), new PropertyMetadata((UInt16)0, BitFieldUpdated));

        /// <summary>
        /// The default is a list holding only input 1. WPF does not invoke the change callback for
        /// a default value, so InputsUpdated first runs when AvailableInputs is actually set.
        /// </summary>
        public static readonly DependencyProperty AvailableInputsProperty =
            DependencyProperty.Register
                (
                "AvailableInputs", typeof(List<int>), typeof(ExtendedInRead), new PropertyMetadata(new List<int> { 1 }, InputsUpdated));

        #endregion

        #region constructors
        public ExtendedInRead()
        {
            this.InitializeComponent();

            // Both guards start cleared so that the first changes sync in both directions.
            DisableBitFieldUpdate = false;
            DisableControls = false;

            this.Upper.BitOrdering = LargestBit.right;
            this.Lower.BitOrdering = LargestBit.right;

            // Thickness is a struct, so each Margin assignment receives its own copy of this
            // five-unit margin.
            var thickness = new Thickness(5);
            this.Upper.cb0.Margin = thickness;
            this.Upper.cb1.Margin = thickness;
            this.Upper.cb2.Margin = thickness;
            this.Upper.cb3.Margin = thickness;
            this.Upper.cb4.Margin = thickness;
            this.Upper.cb5.Margin = thickness;
            this.Upper.cb6.Margin = thickness;
            this.Upper.cb7.Margin = thickness;
            this.Lower.cb0.Margin = thickness;
            this.Lower.cb1.Margin = thickness;
            this.Lower.cb2.Margin = thickness;
            this.Lower.cb3.Margin = thickness;
            this.Lower.cb4.Margin = thickness;
            this.Lower.cb5.Margin = thickness;
            this.Lower.cb6.Margin = thickness;
            this.Lower.cb7.Margin = thickness;
        }
        #endregion




        #region dependency property everything
        public byte LowerByte
        {
            get { return (byte)GetValue(LowerByteProperty); }
            set { SetValue(LowerByteProperty, value); }
        }

        public byte UpperByte
        {
            get { return (byte)GetValue(UpperByteProperty); }
            set { SetValue(UpperByteProperty, value); }
        }

        /// <summary>
        /// Rebuilds BitField from its current bytes with only the changed half replaced. Example on
        /// a little-endian host: BitField 0x1234 gives {0x34, 0x12}; a new UpperByte of 0xAB makes
        /// {0x34, 0xAB}, and BitField becomes 0xAB34.
        /// </summary>
        private static void BytesUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // this is static, access the user control by casting the parameter.
            ExtendedInRead me = d as ExtendedInRead;

            var tempArray = BitConverter.GetBytes(me.BitField);

            // DisableControls is set while BitFieldUpdated writes the rows, and during that time
            // incoming byte changes are ignored rather than folded back into BitField.
            if (!me.DisableControls)
            {
                // Setting this flag first makes the BitField assignment below skip
                // BitFieldUpdated, so the new value is not pushed back to the rows it came from.
                // The flag is cleared again afterwards.
                me.DisableBitFieldUpdate = true;
                // DependencyProperty.ToString returns the registered name, so any property other
                // than UpperByte is treated as the lower byte.
                if (e.Property.ToString() == "UpperByte")
                {
                    tempArray[1] = (byte)e.NewValue;
                }
                else
                {
                    tempArray[0] = (byte)e.NewValue;
                }

                me.BitField = BitConverter.ToUInt16(tempArray, 0);
                me.DisableBitFieldUpdate = false;
            }
        }

        public UInt16 BitField
        {
            get { return (UInt16)GetValue(BitFieldProperty); }
            set { SetValue(BitFieldProperty, value); }
        }

        /// <summary>
        /// Splits the new value into bytes and writes them to the Word of each row. Example on a
        /// little-endian host: 0x0180 gives Upper.Word 0x01 and Lower.Word 0x80.
        /// </summary>
        private static void BitFieldUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // this is static, access the user control by casting the parameter.
            ExtendedInRead me = d as ExtendedInRead;

            // Skipped when the change came from BytesUpdated, because the rows already hold those
            // bytes.
            if (!me.DisableBitFieldUpdate)
            {
                me.DisableControls = true;

                var tempArray = BitConverter.GetBytes((UInt16)e.NewValue);

                me.Upper.Word = tempArray[1];
                me.Lower.Word = tempArray[0];

                me.DisableControls = false;
            }
        }

        /// <summary>
        /// Re-entrancy guards. DisableBitFieldUpdate is set only inside BytesUpdated and
        /// DisableControls only inside BitFieldUpdated, and each is cleared when its update ends.
        /// </summary>
        private bool DisableBitFieldUpdate { get; set; }
        private bool DisableControls { get; set; }


        public List<int> AvailableInputs
        {
            get { return (List<int>)GetValue(AvailableInputsProperty); }
            set { SetValue(AvailableInputsProperty, value); }
        }

        /// <summary>
        /// Rebuilds check box visibility from scratch: everything is hidden, then each listed input
        /// from 1 to 16 reveals one box labelled with its number. A null list leaves the current
        /// layout untouched, numbers outside 1 to 16 are ignored, a duplicate reveals the same box
        /// again, and an empty list hides both rows.
        /// </summary>
        private static void InputsUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // this is static, access the user control by casting the parameter.
            ExtendedInRead me = d as ExtendedInRead;

            if (e.NewValue != null)
            {
                // Hiding first makes the new list replace the shown inputs rather than add to
                // them. A box shown for the old list stays hidden unless the new list names it.
                me.HideAllCheckBoxes();

                var newBytes = e.NewValue as List<int>;

                bool showUpper = false;
                bool showLower = false;

                foreach (var bit in newBytes)
                {
                    // Within each row the input number runs against the box index. Inputs 1 to 8
                    // map to Lower cb7 down to cb0, and inputs 9 to 16 map to Upper cb7 down to
                    // cb0, so input 1 lands on Lower.cb7 and input 16 on Upper.cb0.
                    switch (bit)
                    {
                        case 9:
                            me.Upper.cb7.Visibility = Visibility.Visible;
                            me.Upper.cb7.Content = bit;
                            showUpper = true;
                            break;

                        case 10:
                            me.Upper.cb6.Visibility = Visibility.Visible;
                            me.Upper.cb6.Content = bit;
                            showUpper = true;
                            break;

                        case 11:
                            me.Upper.cb5.Visibility = Visibility.Visible;
                            me.Upper.cb5.Content = bit;
                            showUpper = true;
                            break;

                        case 12:
                            me.Upper.cb4.Visibility = Visibility.Visible;
                            me.Upper.cb4.Content = bit;
                            showUpper = true;
                            break;

                        case 13:
                            me.Upper.cb3.Visibility = Visibility.Visible;
                            me.Upper.cb3.Content = bit;
                            showUpper = true;
                            break;

                        case 14:
                            me.Upper.cb2.Visibility = Visibility.Visible;
                            me.Upper.cb2.Content = bit;
                            showUpper = true;
                            break;

                        case 15:
                            me.Upper.cb1.Visibility = Visibility.Visible;
                            me.Upper.cb1.Content = bit;
                            showUpper = true;
                            break;

                        case 16:
                            me.Upper.cb0.Visibility = Visibility.Visible;
                            me.Upper.cb0.Content = bit;
                            showUpper = true;
                            break;

                        case 1:
                            me.Lower.cb7.Visibility = Visibility.Visible;
                            me.Lower.cb7.Content = bit;
                            showLower = true;
                            break;

                        case 2:
                            me.Lower.cb6.Visibility = Visibility.Visible;
                            me.Lower.cb6.Content = bit;
                            showLower = true;
                            break;

                        case 3:
                            me.Lower.cb5.Visibility = Visibility.Visible;
                            me.Lower.cb5.Content = bit;
                            showLower = true;
                            break;

                        case 4:
                            me.Lower.cb4.Visibility = Visibility.Visible;
                            me.Lower.cb4.Content = bit;
                            showLower = true;
                            break;

                        case 5:
                            me.Lower.cb3.Visibility = Visibility.Visible;
                            me.Lower.cb3.Content = bit;
                            showLower = true;
                            break;

                        case 6:
                            me.Lower.cb2.Visibility = Visibility.Visible;
                            me.Lower.cb2.Content = bit;
                            showLower = true;
                            break;

                        case 7:
                            me.Lower.cb1.Visibility = Visibility.Visible;
                            me.Lower.cb1.Content = bit;
                            showLower = true;
                            break;

                        case 8:
                            me.Lower.cb0.Visibility = Visibility.Visible;
                            me.Lower.cb0.Content = bit;
                            showLower = true;
                            break;


                    }
                }
                // A row becomes visible only if at least one of its inputs was listed, so a list
                // of 1 to 8 leaves the Upper row collapsed.
                if (showUpper)
                {
                    me.Upper.Visibility = Visibility.Visible;
                }
                if (showLower)
                {
                    me.Lower.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion

        #region private functions

        /// <summary>
        /// Collapses both rows as well as every box, so a row with no listed inputs takes no space;
        /// InputsUpdated then re-shows only what the list names.
        /// </summary>
        private void HideAllCheckBoxes()
        {
            this.Upper.Visibility = Visibility.Collapsed;
            this.Upper.cb0.Visibility = Visibility.Collapsed;
            this.Upper.cb1.Visibility = Visibility.Collapsed;
            this.Upper.cb2.Visibility = Visibility.Collapsed;
            this.Upper.cb3.Visibility = Visibility.Collapsed;
            this.Upper.cb4.Visibility = Visibility.Collapsed;
            this.Upper.cb5.Visibility = Visibility.Collapsed;
            this.Upper.cb6.Visibility = Visibility.Collapsed;
            this.Upper.cb7.Visibility = Visibility.Collapsed;

            this.Lower.Visibility = Visibility.Collapsed;
            this.Lower.cb0.Visibility = Visibility.Collapsed;
            this.Lower.cb1.Visibility = Visibility.Collapsed;
            this.Lower.cb2.Visibility = Visibility.Collapsed;
            this.Lower.cb3.Visibility = Visibility.Collapsed;
            this.Lower.cb4.Visibility = Visibility.Collapsed;
            this.Lower.cb5.Visibility = Visibility.Collapsed;
            this.Lower.cb6.Visibility = Visibility.Collapsed;
            this.Lower.cb7.Visibility = Visibility.Collapsed;
        }
        #endregion
    }
}
