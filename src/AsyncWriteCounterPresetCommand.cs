/*
 * Sends a counter preset for one input through a static delegate shared by all instances, as a
 * register address plus a 32-bit value split into two 16-bit halves. Execution claims the shared
 * Caller slot and swaps the clicked control's caption to the cancel text. It disables the matching
 * send control on the input while the write is awaited, then re-enables it and restores the
 * caption and Caller.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    public class AsyncWriteCounterPresetCommand : AsyncCommand
    {
        /// <summary>
        /// Arguments are the register, the high word, the low word and the flag computed in each
        /// branch.
        /// </summary>
        public static Func<ushort, ushort, ushort, bool, Task> PresetWriteDelegate { get; set; }
        private MHInput TheInput { get; set; }

        public AsyncWriteCounterPresetCommand(MHInput input) : base (null)
        {
            TheInput = input;
        }

        public override async void Execute(object param)
        {
            if(Caller == null)
            {
                Caller = this;
                CommandManager.InvalidateRequerySuggested();
                Button tcast = null;
                MenuItem titem = null;
                string prevContent = string.Empty;
                if (param != null && param is Button)
                {
                    tcast = param as Button;
                    prevContent = tcast.Content.ToString();
                    tcast.Content = MultihopConfigurationTool.ViewModels.BaseVM.CancelVerbiage;
                }
                else if (param is MenuItem)
                {
                    titem = param as MenuItem;
                    prevContent = titem.Header.ToString();
                    titem.Header = MultihopConfigurationTool.ViewModels.BaseVM.CancelVerbiage;
                }

                // Universal or analog inputs take priority over digital ones; an input with none
                // of the three flags uses the general preset register and value.
                if(TheInput.HasUniversal || TheInput.HasAnalog)
                {
                    // Disabled before the await and re-enabled after it, so the send control stays
                    // off for the whole write.
                    TheInput.SendUniversalPresetControlEnabled = false;
                    var reg = TheInput.UniversalCounterPresetRegister;
                    // Splits the preset into 16-bit words: for example, 0x00012345 gives high
                    // 0x0001 and low 0x2345.
                    var high = (ushort)((TheInput.UniversalPresetCounterValue & 0xFFFF0000) >> 16);
                    var low = (ushort)(TheInput.UniversalPresetCounterValue & 0x0000FFFF);
                    // Always true in this branch because it repeats the branch condition; the
                    // digital branch also passes true, and the last branch passes false because
                    // HasUniversal is known to be false there.
                    var settier = TheInput.HasUniversal || TheInput.HasAnalog;
                    await PresetWriteDelegate(reg, high, low, settier);
                    TheInput.SendUniversalPresetControlEnabled = true;
                }
                else if (TheInput.HasDigital)
                {
                    TheInput.SendDiscretePresetControlEnabled = false;
                    var reg = TheInput.DiscreteCounterPresetRegister;
                    var high = (ushort)((TheInput.DiscretePresetCounterValue & 0xFFFF0000) >> 16);
                    var low = (ushort)(TheInput.DiscretePresetCounterValue & 0x0000FFFF);
                    var settier = TheInput.HasDigital;
                    await PresetWriteDelegate(reg, high, low, settier);
                    TheInput.SendDiscretePresetControlEnabled = true;
                }
                else
                {
                    TheInput.PresetControlEnabled = false;
                    var reg = TheInput.CounterPresetRegister;
                    var high = (ushort)((TheInput.CounterPresetValue & 0xFFFF0000) >> 16);
                    var low = (ushort)(TheInput.CounterPresetValue & 0x0000FFFF);
                    var settier = TheInput.HasUniversal;
                    await PresetWriteDelegate(reg, high, low, settier);
                    TheInput.PresetControlEnabled = true;
                }

                if(tcast != null)
                    tcast.Content = prevContent;
                else if (titem != null)
                    titem.Header = prevContent;
                Caller = null;
                CommandManager.InvalidateRequerySuggested();
            }
            else if(Caller == this)
            {
                CancellationAction();
            }
        }
    }
}
