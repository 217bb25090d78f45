/*
 * Main window of the program. On load it creates one AlbevoDiscover that lives as long as the form
 * and subscribes to its end-of-search event. Find starts a search, and the handler rebinds the
 * grid to the wrapped results on the UI thread. Signal sends a signalisation request for the
 * device behind the selected row, and the discoverer is disposed when the form closes.
 */
using libbouyerdiscover.net;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TorvoNor
{
    public partial class MainForm : Form
    {
        private AlbevoDiscover albevoDiscover = null;

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            albevoDiscover = new AlbevoDiscover();
            albevoDiscover.OnEndFindProcess += albevoDiscover_OnEndFindProcess;

            // A discoverer that is not READY, for instance because the port is held by another
            // socket, gets Find disabled and the reason shown; Signal is left as it is.
            if (albevoDiscover.State != BOUYERDISCOVER_STATE.BOUYERDISCOVER_STATE_READY)
            {
                labelState.Text = "UDP port 5151 is already in use: no device can be found.";
                buttonFind.Enabled = false;
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            albevoDiscover.Dispose();
        }

        /// <summary>
        /// Runs on the search thread: each device is wrapped and the new list goes to the UI
        /// thread.
        /// </summary>
        private void albevoDiscover_OnEndFindProcess(object sender, List<AlbevoDiscoverData> bouyerdiscoverdatas)
        {
            List<BindingAlbevoDiscoverData> bindingdatas = bouyerdiscoverdatas.ConvertAll(item => new BindingAlbevoDiscoverData(item));
            // BeginInvoke posts the assignment to the UI thread without blocking the search
            // thread, and each search gives the grid a new list.
            BeginInvoke(new Action(() => dataGridViewDevices.DataSource = bindingdatas));
        }

        private void buttonFind_Click(object sender, EventArgs e)
        {
            albevoDiscover.Find();
        }

        private void buttonSignal_Click(object sender, EventArgs e)
        {
            if (dataGridViewDevices.CurrentRow != null)
            {
                BindingAlbevoDiscoverData bindingdata = (BindingAlbevoDiscoverData)dataGridViewDevices.CurrentRow.DataBoundItem;
                albevoDiscover.SendSignalisation(bindingdata.GetTag());
            }
        }
    }
}
