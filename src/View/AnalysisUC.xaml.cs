/*
 * Chart view that switches the chart's DataSource between a power history and 33 temperature
 * histories on the view model, numbered 0 to 32. The view model comes from DataContext when the
 * control loads, and until then the selection handlers do nothing. The species box chooses power
 * at position 0 or temperature at any higher position. The channel box chooses which temperature
 * collection to show: ModularSelectionChange_Click uses its position, and SpeciesChange_Click uses
 * the selected item's channelInt. Each handler only replaces DataSource and leaves the collections
 * themselves untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Charts;
using System.Windows.Threading;
using SolteZo.ViewModel;

namespace SolteZo.View
{
    /// <summary>
    /// AnalysisUC.xaml 的交互逻辑
    /// </summary>
    public partial class AnalysisUC : UserControl
    {
        /// <summary>
        /// Set only in UserControl_Loaded. It stays null when DataContext is not an
        /// AnalysisUCViewModel, and every selection handler returns early while it is null.
        /// </summary>
        private AnalysisUCViewModel mAnalysisVm;
        TimeSpan gtime = TimeSpan.Zero;

        /// <summary>
        /// Only builds the XAML tree; the view model is picked up later in UserControl_Loaded, not
        /// here.
        /// </summary>
        public AnalysisUC()
        {
            InitializeComponent();           
        }

        /// <summary>
        /// WPF can raise Loaded again when the control is re-added to the visual tree. Each run
        /// re-reads DataContext and puts the chart back on the power history, whatever the two
        /// boxes then show.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The as cast gives null instead of throwing when DataContext is missing or of another
            // type, and the chart is then left as it was.
            mAnalysisVm = this.DataContext as AnalysisUCViewModel;
            // The species box starts on Power, so the power history shows from the start.
            if (mAnalysisVm != null)
            {
                // Every handler in this control follows the same pattern: the chart points at one
                // view-model collection at a time.
                chart.DataSource = mAnalysisVm.PowerCollections;
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs when the channel box selection changes. The box position, not its item, chooses the
        /// temperature collection, and the species box decides whether temperature is shown at all.
        /// </summary>
        private void ModularSelectionChange_Click(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire before Loaded, for example when XAML sets an initial
            // selection. With no view model yet, the event is ignored and the chart keeps its
            // current source.
            if (mAnalysisVm == null)
            {
                return;
            }
            ComboBox comboBox = sender as ComboBox;

            //确定当前组合框的索引
            int channelIndex = comboBox.SelectedIndex;

            // Position 0 is handled first. Position -1, when the box has no selection, fails both
            // this test and the later channelIndex > 0 test, so nothing changes.
            if (channelIndex == 0)
            {
                // Species position 0 means power, so picking channel 0 while power is shown
                // assigns the power history again, and the channel choice has no visible effect.
                if (comboBoxSpecies.SelectedIndex == 0)
                {
                    chart.DataSource = mAnalysisVm.PowerCollections;
                }
                else if (comboBoxSpecies.SelectedIndex > 0)
                {
                    // channelIndex is 0 on this path, so this switch selects Tem0Collections.
                    // Example: species position 1 with channel position 0 shows Tem0Collections.
                    switch (channelIndex)
                    {
                        case 0:
                            // Case N assigns TemNCollections in every switch here, so collection
                            // numbers match channel numbers 0 to 32.
                            chart.DataSource = mAnalysisVm.Tem0Collections;
                            break;
                        case 1:
                            chart.DataSource = mAnalysisVm.Tem1Collections;
                            break;
                        case 2:
                            chart.DataSource = mAnalysisVm.Tem2Collections;
                            break;
                        case 3:
                            chart.DataSource = mAnalysisVm.Tem3Collections;
                            break;
                        case 4:
                            chart.DataSource = mAnalysisVm.Tem4Collections;
                            break;
                        case 5:
                            chart.DataSource = mAnalysisVm.Tem5Collections;
                            break;
                        case 6:
                            chart.DataSource = mAnalysisVm.Tem6Collections;
                            break;
                        case 7:
                            chart.DataSource = mAnalysisVm.Tem7Collections;
                            break;
                        case 8:
                            chart.DataSource = mAnalysisVm.Tem8Collections;
                            break;
                        case 9:
                            chart.DataSource = mAnalysisVm.Tem9Collections;
                            break;
                        case 10:
                            chart.DataSource = mAnalysisVm.Tem10Collections;
                            break;
                        case 11:
                            chart.DataSource = mAnalysisVm.Tem11Collections;
                            break;
                        case 12:
                            chart.DataSource = mAnalysisVm.Tem12Collections;
                            break;
                        case 13:
                            chart.DataSource = mAnalysisVm.Tem13Collections;
                            break;
                        case 14:
                            chart.DataSource = mAnalysisVm.Tem14Collections;
                            break;
                        case 15:
                            chart.DataSource = mAnalysisVm.Tem15Collections;
                            break;
                        case 16:
                            chart.DataSource = mAnalysisVm.Tem16Collections;
                            break;
                        case 17:
                            chart.DataSource = mAnalysisVm.Tem17Collections;
                            break;
                        case 18:
                            chart.DataSource = mAnalysisVm.Tem18Collections;
                            break;
                        case 19:
                            chart.DataSource = mAnalysisVm.Tem19Collections;
                            break;
                        case 20:
                            chart.DataSource = mAnalysisVm.Tem20Collections;
                            break;
                        case 21:
                            chart.DataSource = mAnalysisVm.Tem21Collections;
                            break;
                        case 22:
                            chart.DataSource = mAnalysisVm.Tem22Collections;
                            break;
                        case 23:
                            chart.DataSource = mAnalysisVm.Tem23Collections;
                            break;
                        case 24:
                            chart.DataSource = mAnalysisVm.Tem24Collections;
                            break;
                        case 25:
                            chart.DataSource = mAnalysisVm.Tem25Collections;
                            break;
                        case 26:
                            chart.DataSource = mAnalysisVm.Tem26Collections;
                            break;
                        case 27:
                            chart.DataSource = mAnalysisVm.Tem27Collections;
                            break;
                        case 28:
                            chart.DataSource = mAnalysisVm.Tem28Collections;
                            break;
                        case 29:
                            chart.DataSource = mAnalysisVm.Tem29Collections;
                            break;
                        case 30:
                            chart.DataSource = mAnalysisVm.Tem30Collections;
                            break;
                        case 31:
                            chart.DataSource = mAnalysisVm.Tem31Collections;
                            break;
                        case 32:
                            chart.DataSource = mAnalysisVm.Tem32Collections;
                            break;
                    }
                }
            }
            // While the species box shows temperature, positions 1 to 32 pick the matching
            // TemNCollections; with power shown the chart stays on power. Positions above 32, and
            // -1 when nothing is selected, leave DataSource unchanged.
            if (channelIndex > 0 && comboBoxSpecies.SelectedIndex > 0)
            {
                // Example: species position 1 with channel position 7 gives Tem7Collections.
                // Species position 0 with channel 7 never reaches here, and the power history
                // stays shown.
                switch (channelIndex)
                {
                    case 0:
                        chart.DataSource = mAnalysisVm.Tem0Collections;
                        break;
                    case 1:
                        chart.DataSource = mAnalysisVm.Tem1Collections;
                        break;
                    case 2:
                        chart.DataSource = mAnalysisVm.Tem2Collections;
                        break;
                    case 3:
                        chart.DataSource = mAnalysisVm.Tem3Collections;
                        break;
                    case 4:
                        chart.DataSource = mAnalysisVm.Tem4Collections;
                        break;
                    case 5:
                        chart.DataSource = mAnalysisVm.Tem5Collections;
                        break;
                    case 6:
                        chart.DataSource = mAnalysisVm.Tem6Collections;
                        break;
                    case 7:
                        chart.DataSource = mAnalysisVm.Tem7Collections;
                        break;
                    case 8:
                        chart.DataSource = mAnalysisVm.Tem8Collections;
                        break;
                    case 9:
                        chart.DataSource = mAnalysisVm.Tem9Collections;
                        break;
                    case 10:
                        chart.DataSource = mAnalysisVm.Tem10Collections;
                        break;
                    case 11:
                        chart.DataSource = mAnalysisVm.Tem11Collections;
                        break;
                    case 12:
                        chart.DataSource = mAnalysisVm.Tem12Collections;
                        break;
                    case 13:
                        chart.DataSource = mAnalysisVm.Tem13Collections;
                        break;
                    case 14:
                        chart.DataSource = mAnalysisVm.Tem14Collections;
                        break;
                    case 15:
                        chart.DataSource = mAnalysisVm.Tem15Collections;
                        break;
                    case 16:
                        // Position is used directly as the channel number, so this mapping depends
                        // on the channel box listing channels in order starting from 0.
                        chart.DataSource = mAnalysisVm.Tem16Collections;
                        break;
                    case 17:
                        chart.DataSource = mAnalysisVm.Tem17Collections;
                        break;
                    case 18:
                        chart.DataSource = mAnalysisVm.Tem18Collections;
                        break;
                    case 19:
                        chart.DataSource = mAnalysisVm.Tem19Collections;
                        break;
                    case 20:
                        chart.DataSource = mAnalysisVm.Tem20Collections;
                        break;
                    case 21:
                        chart.DataSource = mAnalysisVm.Tem21Collections;
                        break;
                    case 22:
                        chart.DataSource = mAnalysisVm.Tem22Collections;
                        break;
                    case 23:
                        chart.DataSource = mAnalysisVm.Tem23Collections;
                        break;
                    // Adding a channel means adding a new case here and in the other two switches,
                    // plus a matching TemNCollections property on the view model.
                    case 24:
                        chart.DataSource = mAnalysisVm.Tem24Collections;
                        break;
                    case 25:
                        chart.DataSource = mAnalysisVm.Tem25Collections;
                        break;
                    case 26:
                        chart.DataSource = mAnalysisVm.Tem26Collections;
                        break;
                    case 27:
                        chart.DataSource = mAnalysisVm.Tem27Collections;
                        break;
                    case 28:
                        chart.DataSource = mAnalysisVm.Tem28Collections;
                        break;
                    case 29:
                        chart.DataSource = mAnalysisVm.Tem29Collections;
                        break;
                    case 30:
                        chart.DataSource = mAnalysisVm.Tem30Collections;
                        break;
                    case 31:
                        chart.DataSource = mAnalysisVm.Tem31Collections;
                        break;
                    case 32:
                        // Position 32 is the last one handled. A 34th or later entry in the
                        // channel box would leave the chart on whatever source it had before.
                        chart.DataSource = mAnalysisVm.Tem32Collections;
                        break;
                }
            }
        }

        /// <summary>
        /// Species selection: index 0 shows the power history, and any higher index shows the
        /// temperature history of the channel chosen in comboBoxChannel.
        /// </summary>
        private void SpeciesChange_Click(object sender, SelectionChangedEventArgs e)
        {
            // Same early return as the channel handler: a species change before Loaded has no view
            // model to read from.
            if (mAnalysisVm == null)
            {
                return;
            }
            ComboBox comboBox = sender as ComboBox;
            // Position 0 of the species box is power, and the channel box is not read at all on
            // this branch.
            if (comboBox.SelectedIndex == 0)
            {
                chart.DataSource = mAnalysisVm.PowerCollections;
            }
            else if (comboBox.SelectedIndex > 0)
            {
                // The channel comes from channelInt on the selected item, not from its position.
                // Before a laser has listed its channels (RDN) the main module's, 0, is shown.
                ChannelItem channel = comboBoxChannel.SelectedItem as ChannelItem;
                int indexmod = channel != null ? channel.channelInt : 0;
                // Example: a selected item with channelInt 5 shows Tem5Collections, and no
                // selected item shows Tem0Collections. A channelInt below 0 or above 32 matches no
                // case.
                switch (indexmod)
                {
                    case 0:
                        // Case 0 is reached both for an item with channelInt 0 and for the
                        // fallback used when no ChannelItem is selected.
                        chart.DataSource = mAnalysisVm.Tem0Collections;
                        break;
                    case 1:
                        chart.DataSource = mAnalysisVm.Tem1Collections;
                        break;
                    case 2:
                        chart.DataSource = mAnalysisVm.Tem2Collections;
                        break;
                    case 3:
                        chart.DataSource = mAnalysisVm.Tem3Collections;
                        break;
                    case 4:
                        chart.DataSource = mAnalysisVm.Tem4Collections;
                        break;
                    case 5:
                        chart.DataSource = mAnalysisVm.Tem5Collections;
                        break;
                    case 6:
                        chart.DataSource = mAnalysisVm.Tem6Collections;
                        break;
                    case 7:
                        chart.DataSource = mAnalysisVm.Tem7Collections;
                        break;
                    case 8:
                        chart.DataSource = mAnalysisVm.Tem8Collections;
                        break;
                    case 9:
                        chart.DataSource = mAnalysisVm.Tem9Collections;
                        break;
                    case 10:
                        chart.DataSource = mAnalysisVm.Tem10Collections;
                        break;
                    case 11:
                        chart.DataSource = mAnalysisVm.Tem11Collections;
                        break;
                    case 12:
                        chart.DataSource = mAnalysisVm.Tem12Collections;
                        break;
                    case 13:
                        chart.DataSource = mAnalysisVm.Tem13Collections;
                        break;
                    case 14:
                        chart.DataSource = mAnalysisVm.Tem14Collections;
                        break;
                    case 15:
                        chart.DataSource = mAnalysisVm.Tem15Collections;
                        break;
                    case 16:
                        chart.DataSource = mAnalysisVm.Tem16Collections;
                        break;
                    case 17:
                        chart.DataSource = mAnalysisVm.Tem17Collections;
                        break;
                    case 18:
                        chart.DataSource = mAnalysisVm.Tem18Collections;
                        break;
                    case 19:
                        chart.DataSource = mAnalysisVm.Tem19Collections;
                        break;
                    case 20:
                        chart.DataSource = mAnalysisVm.Tem20Collections;
                        break;
                    case 21:
                        chart.DataSource = mAnalysisVm.Tem21Collections;
                        break;
                    case 22:
                        chart.DataSource = mAnalysisVm.Tem22Collections;
                        break;
                    case 23:
                        chart.DataSource = mAnalysisVm.Tem23Collections;
                        break;
                    case 24:
                        chart.DataSource = mAnalysisVm.Tem24Collections;
                        break;
                    case 25:
                        chart.DataSource = mAnalysisVm.Tem25Collections;
                        break;
                    case 26:
                        chart.DataSource = mAnalysisVm.Tem26Collections;
                        break;
                    case 27:
                        chart.DataSource = mAnalysisVm.Tem27Collections;
                        break;
                    case 28:
                        chart.DataSource = mAnalysisVm.Tem28Collections;
                        break;
                    case 29:
                        chart.DataSource = mAnalysisVm.Tem29Collections;
                        break;
                    case 30:
                        chart.DataSource = mAnalysisVm.Tem30Collections;
                        break;
                    case 31:
                        chart.DataSource = mAnalysisVm.Tem31Collections;
                        break;
                    case 32:
                        // When no case matches, DataSource keeps its old value. Switching from
                        // power to temperature with such a channel therefore leaves the power
                        // history on screen.
                        chart.DataSource = mAnalysisVm.Tem32Collections;
                        break;
                }
            }
        }
    }
}
