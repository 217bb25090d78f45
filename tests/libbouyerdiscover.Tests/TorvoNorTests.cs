/*
 * Tests of the TorvoNor window. The binding wrapper's grid columns are checked without a network.
 * The form itself is driven on the test LAN by clicking Find until both devices are listed, then
 * clicking Signal for the selected row.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using libbouyerdiscover.net;
using TorvoNor;
using Xunit;

namespace libbouyerdiscover.Tests
{
    public class BindingAlbevoDiscoverDataTests
    {
        [Fact]
        public void ShowsDeviceFieldsUnderTheirTitles()
        {
            AlbevoDiscoverData data = AlbevoDiscoverData.Parse("SENSOR|192.0.2.2|001122334455");
            BindingAlbevoDiscoverData binding = new BindingAlbevoDiscoverData(data);
            // Columns are read through TypeDescriptor as a bound grid reads them. A version 1
            // device shows an empty user id, and a default AlbevoDiscoverData shows an empty
            // string in every column.
            PropertyDescriptor[] columns = TypeDescriptor.GetProperties(binding).Cast<PropertyDescriptor>().ToArray();

            Assert.Equal(new[] { "Type", "Ip Address", "Mac Address", "User ID" }, columns.Select(item => item.DisplayName));
            Assert.Equal(new object[] { "SENSOR", "192.0.2.2", "00:11:22:33:44:55", "" }, columns.Select(item => item.GetValue(binding)));
            Assert.Equal(new object[] { "", "", "", "" }, columns.Select(item => item.GetValue(new BindingAlbevoDiscoverData(new AlbevoDiscoverData()))));
            Assert.Same(data, binding.GetTag());
        }
    }

    [Collection("Test LAN")]
    public class MainFormTests
    {
        readonly TestLan lan;

        public MainFormTests(TestLan lan)
        {
            this.lan = lan;
        }

        /// <summary>
        /// Clicks and the BeginInvoke posted from the search thread run only while the message
        /// queue is pumped, so DoEvents is called every 50 ms; 3000 gives 60 rounds.
        /// </summary>
        static void PumpEvents(int milliseconds)
        {
            for (int i = 0; i < milliseconds / 50; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void FindListsTheDevicesAndSignalReachesTheSelectedOne()
        {
            int from = lan.StandInLines().Length;
            using (MainForm form = new MainForm())
            {
                form.Show();
                Button find = (Button)form.Controls["buttonFind"];
                DataGridView grid = (DataGridView)form.Controls["dataGridViewDevices"];

                // Find is ignored until the search thread is up: click again until the grid fills.
                for (int i = 0; (i < 10) && (grid.Rows.Count < 2); i++)
                {
                    find.PerformClick();
                    PumpEvents(3000);
                }
                // Cells[0] is the Type column, and sorting makes the check independent of reply
                // order.
                Assert.Equal(new[] { "GATEWAY", "SENSOR" }, grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[0].Value).OrderBy(item => item));

                // Setting CurrentCell selects the row that buttonSignal_Click reads through
                // CurrentRow.
                grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(row => (string)row.Cells[0].Value == "SENSOR").Cells[0];
                ((Button)form.Controls["buttonSignal"]).PerformClick();

                lan.WaitForStandInLine(TestLan.SensorSignals, from);
                form.Close();
            }
        }
    }
}
