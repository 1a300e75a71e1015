/*
 * Lists the devices found on the network and keeps the list current. UpdateList starts a
 * DeviceFinder after the form is shown, on F5 or the menu item, and on each one-second timer tick,
 * unless a search is already running. Finder callbacks arrive on the worker thread and are
 * marshalled to the UI with Invoke. Entries are reconciled by mark-and-sweep on each record's Tag:
 * a search marks every entry stale, replies clear the mark, and entries still marked when the
 * search ends are removed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Obbelix.Device.PulsarEthernet
{
    public partial class MainForm : Form
    {
        /// <summary>Механизм поиска устройств.</summary>
        private DeviceFinder finder;

        /// <summary>Конструктор класса.</summary>
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>Обновить список.</summary>
        /// <param name="manual">Обновление по запросу пользователя, а не раз в секунду.</param>
        public void UpdateList(bool manual)
        {
            // Only one search runs at a time; finder is reset to null in the state callback when
            // the search ends.
            if (finder != null) return;

            finder = new DeviceFinder(
                (state) =>
                {
                    this.Invoke(
                        new Action(
                        () =>
                        {
                            searchPanel.Visible = state;
                            // The timer is off during a search and back on afterwards, so
                            // automatic searches follow one another about one second apart.
                            updateTimer.Enabled = !state;

                            // A non-null Tag on the stored record means stale, and false is the
                            // mark set here.
                            if (state)
                            {
                                // Пометка устройств как "устаревших"
                                foreach (ListViewItem item in deviceList.Items)
                                    (item.Tag as DeviceFinder.BaseDeviceItem).Tag = false;
                            }
                            else
                            {
                                // Clearing finder lets the next UpdateList start a new search.
                                finder = null;

                                // Удаление "устаревших" устройств
                                for (int i = deviceList.Items.Count - 1; i >= 0; i--)
                                    if ((deviceList.Items[i].Tag as DeviceFinder.BaseDeviceItem).Tag != null)
                                        deviceList.Items.RemoveAt(i);
                            }
                        }));
                },
                (items) =>
                {
                    this.Invoke(new Action(
                        () =>
                        {
                            deviceList.BeginUpdate();

                            try
                            {
                                foreach (DeviceFinder.DeviceItemV1 item in items)
                                {
                                    // Rows are matched by MAC through Equals.
                                    foreach(ListViewItem lvItem in deviceList.Items)
                                        if ((lvItem.Tag as DeviceFinder.DeviceItemV1).Equals(item))
                                        {
                                            // Setting true records the match for the check below,
                                            // and the row now holds the fresh record in place of
                                            // the stale-marked one.
                                            item.Tag = true;
                                            lvItem.Tag = item;
                                            lvItem.Text = item.IP;
                                            lvItem.SubItems[1].Text = item.MAC;
                                            lvItem.SubItems[2].Text = item.Name;
                                            lvItem.SubItems[3].Text = item.Firmware;
                                            break;
                                        }

                                    // Resetting to null makes the fresh record count as current
                                    // during the sweep.
                                    if (item.Tag != null)
                                    {
                                        // Устройство уже есть в списке: снятие пометки "устаревшего"
                                        item.Tag = null;
                                        continue;
                                    }

                                    // A new record's Tag is null from construction, so the sweep
                                    // keeps it.
                                    ListViewItem newLvItem = deviceList.Items.Add(item.IP);
                                    newLvItem.UseItemStyleForSubItems = false;
                                    newLvItem.Tag = item;
                                    newLvItem.ImageIndex = 0;
                                    newLvItem.SubItems.Add(item.MAC);
                                    newLvItem.SubItems.Add(item.Name);
                                    // The colour applies only because UseItemStyleForSubItems was
                                    // turned off above.
                                    newLvItem.SubItems.Add(item.Firmware).ForeColor = SystemColors.Highlight;
                                }
                            }
                            finally 
                            {
                                deviceList.EndUpdate(); 
                            }
                        }
                    ));
                },
                (msg) =>
                {
                    // Errors are shown only for manual searches; failures of timer-driven searches
                    // stay silent.
                    if (manual)
                        this.Invoke(new Action(
                            () =>
                            {
                                MessageBox.Show(msg, "Pulsar Ethernet Lookup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        ));
                }
                );
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            UpdateList(true);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (finder == null || !finder.Active) return;
            finder.Stop();
        }

        private void deviceList_DoubleClick(object sender, EventArgs e)
        {
            if (deviceList.SelectedItems.Count == 0) return;

            System.Diagnostics.Process.Start(string.Format("http://{0}", deviceList.SelectedItems[0].Text));
        }

        private void MainForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Both the list and the form send KeyUp here, so F5 works wherever focus is.
            if (e.KeyCode == Keys.F5) tsUpdate_Click(sender, EventArgs.Empty);
        }

        private void tsUpdate_Click(object sender, EventArgs e)
        {
            UpdateList(true);
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            UpdateList(false);
        }
    }
}
