/*
 * Drives the sync utility's forms in process against the server's database. XDisplay gives the
 * forms an X display, starting its own Xvfb when none is set; xUnit shares one instance across the
 * test class. The helpers reach designer controls and handlers by reflection, pump the message
 * loop so clicks and form openings take effect, and read and close message boxes as they appear.
 * Database helpers open a connection for each statement using the PMDB connection string. Each
 * test snapshots the rows it touches, such as the sync filter, the upstream type, or the sync
 * history, licence and server rows, and restores them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MySqlConnector;
using syncutil;
using Xunit;

namespace SyncUtil.Tests
{
    /// <summary>
    /// The display the forms need: when DISPLAY is not set, an Xvfb of its own on a free display number.
    /// </summary>
    public sealed class XDisplay : IDisposable
    {
        /// <summary>
        /// Stays null when DISPLAY was already set, and Dispose then does nothing.
        /// </summary>
        private readonly Process m_Xvfb;

        public XDisplay()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            // Starts at display 90 and skips every number whose X socket file already exists.
            int iDisplay = 90;
            while (File.Exists("/tmp/.X11-unix/X" + iDisplay))
                iDisplay++;
            m_Xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + iDisplay + " -nolisten tcp") { UseShellExecute = false });
            // Waits up to 100 × 100 ms, about 10 seconds, for the socket to appear, and carries on
            // even if it never does.
            for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + iDisplay); i++)
                Thread.Sleep(100);
            // Set for the whole process, so every form created afterwards connects to this
            // display.
            Environment.SetEnvironmentVariable("DISPLAY", ":" + iDisplay);
        }

        public void Dispose()
        {
            if (m_Xvfb != null && !m_Xvfb.HasExited)
            {
                // SIGTERM, so that Xvfb removes its lock and socket
                Process.Start("kill", m_Xvfb.Id.ToString()).WaitForExit();
                // Waits for Xvfb to exit, so its socket file is gone before the next run looks for
                // a free display number.
                m_Xvfb.WaitForExit();
            }
        }
    }

    /// <summary>
    /// syncutil's windows driven through their buttons and handlers against scripts/start-server's database.
    /// Message boxes are read back and closed. Every test puts back the rows it changes.
    /// </summary>
    public class SyncUtilTests : IClassFixture<XDisplay>
    {
        private static readonly Guid SECURITY_UPDATES = new Guid("0fa1201d-4330-4fa8-8ae9-b877473b6441");
        private static readonly Guid WINDOWS_10 = new Guid("a3c2375d-0c8a-42f9-bce0-28333e198407");
        /// <summary>
        /// Includes non-public instance members, so private designer fields and event handlers can
        /// be reached.
        /// </summary>
        private const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        #region Helpers

        /// <summary>
        /// Looks up the field on the runtime type. A wrong name makes GetField return null and the
        /// call then throws NullReferenceException.
        /// </summary>
        private static T Field<T>(object obj, string strName)
        {
            return (T)obj.GetType().GetField(strName, ANY).GetValue(obj);
        }

        /// <summary>Runs an action of the UI and returns the texts of the message boxes it showed, closing each.</summary>
        private static List<string> Messages(Action action)
        {
            // A WinForms timer ticks only while messages are pumped, which a modal message box's
            // own loop does. Each tick reads msgbox_text from every open form whose type is named
            // MessageBoxForm and closes it. Once action returns the timer is disposed, so a box
            // shown later is not handled, and an action that shows no box returns an empty list.
            List<string> lstTexts = new List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (form.GetType().Name == "MessageBoxForm")
                        {
                            lstTexts.Add(Field<string>(form, "msgbox_text"));
                            form.Close();
                        }
                    }
                };
                timer.Start();
                action();
            }
            return lstTexts;
        }

        private static void Pump(int iMilliseconds)
        {
            // Runs DoEvents in 20 ms steps until the time is up, so queued UI work such as a form
            // opening or a handler running happens on the test thread.
            for (DateTime dtEnd = DateTime.Now.AddMilliseconds(iMilliseconds); DateTime.Now < dtEnd; Thread.Sleep(20))
                Application.DoEvents();
        }

        private static List<object[]> Rows(string strSql)
        {
            // Each row comes back as an object[] in column order.
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["PMDB"].ConnectionString))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    List<object[]> lstRows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] arrRow = new object[reader.FieldCount];
                        reader.GetValues(arrRow);
                        lstRows.Add(arrRow);
                    }
                    return lstRows;
                }
            }
        }

        private static void Sql(string strSql, params object[] args)
        {
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["PMDB"].ConnectionString))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
                {
                    // Arguments alternate name and value. An odd trailing argument is ignored; for
                    // example, ("@t", 3, "@v") adds only @t.
                    for (int i = 0; i + 1 < args.Length; i += 2)
                        cmd.Parameters.AddWithValue((string)args[i], args[i + 1]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Runs a test body and puts the saved sync filter back as it was.</summary>
        private static void KeepingFilter(Action body)
        {
            // Takes a snapshot of every filter row, ChangedTime included. The finally block
            // deletes all rows and reinserts the snapshot, so the saved filter is restored even
            // when an assertion in the body fails.
            List<object[]> lstFilter = Rows("SELECT FilterType, FilterValue, ChangedTime FROM pm_sync_filter");
            try
            {
                body();
            }
            finally
            {
                Sql("DELETE FROM pm_sync_filter");
                foreach (object[] arrRow in lstFilter)
                    Sql("INSERT INTO pm_sync_filter (FilterType, FilterValue, ChangedTime) VALUES (@t, @v, @c)", "@t", arrRow[0], "@v", arrRow[1], "@c", arrRow[2]);
            }
        }

        private static List<string> SavedFilter()
        {
            // Each row becomes "type:value" and the list is sorted on that text, so comparisons do
            // not depend on insertion order.
            return Rows("SELECT CONCAT(FilterType, ':', FilterValue) FROM pm_sync_filter ORDER BY 1").Select(r => (string)r[0]).ToList();
        }

        /// <summary>The filters window as the main window's Filters button opens it.</summary>
        private static FiltersForm OpenFilters(MainForm mainForm)
        {
            // The click opens the filters window; the pump lets it appear, and Last picks the most
            // recently opened FiltersForm.
            Field<Button>(mainForm, "m_Btn_Filters").PerformClick();
            Pump(200);
            return Application.OpenForms.OfType<FiltersForm>().Last();
        }

        /// <summary>A click on a tree node's check image.</summary>
        private static void ClickImage(FiltersForm form, string strTree, string strHandler, TreeNode node)
        {
            node.TreeView.SelectedNode = node;
            System.Drawing.Rectangle rcText = node.Bounds;
            // X is 8 pixels left of the node's text bounds, where the check image is drawn; Y is
            // the text's vertical middle. The private click handler is then called directly with
            // these arguments instead of through a real mouse event.
            TreeNodeMouseClickEventArgs args = new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, rcText.X - 8, rcText.Y + rcText.Height / 2);
            typeof(FiltersForm).GetMethod(strHandler, ANY).Invoke(form, new object[] { Field<TreeView>(form, strTree), args });
        }

        private static TreeNode Node(TreeView tree, string strText)
        {
            // Returns the first node with that text in pre-order under the first root; a missing
            // text throws.
            return Flatten(tree.Nodes[0]).First(n => n.Text == strText);
        }

        private static IEnumerable<TreeNode> Flatten(TreeNode node)
        {
            // Pre-order: the node, then each child's subtree in order. The catalogue assertions
            // rely on this order.
            return new[] { node }.Concat(node.Nodes.Cast<TreeNode>().SelectMany(Flatten));
        }

        #endregion

        [Fact]
        public void MainWindowShowsServerUpstreamAndLastSync()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                Assert.Equal(OpatchRes.STR_SERVER_ADDRESS_LBL, Field<Label>(form, "m_Stc_Server_Address").Text);
                // Host and port are fixed expected values, not read from configuration.
                Assert.Equal("127.0.0.1:8530", Field<Label>(form, "m_Stc_Server_Add_Value").Text);
                // The upstream as configured (the seed: Microsoft Update, no URL).
                object[] arrUss = Rows("SELECT UssServerUrl, UssType FROM wu_dss_config").Single();
                // An empty upstream URL is shown as a fixed label; any other value is shown as
                // stored.
                Assert.Equal((string)arrUss[0] == "" ? "Microsoft Server URL" : arrUss[0], Field<Label>(form, "m_Stc_Uss_Value").Text);
                // UssType indexes four labels, and types 2 and 3 show the same text; a value
                // outside 0–3 throws.
                Assert.Equal(new[] { OpatchRes.STR_USS_SERVER_MS, OpatchRes.STR_USS_SERVER_WSUS, OpatchRes.STR_SERVER_LOCAL, OpatchRes.STR_SERVER_LOCAL }[Convert.ToInt32(arrUss[1])],
                             Field<Label>(form, "m_Stc_Uss_Type_value").Text);
                // Checks only the shape of the last-sync text: "Sync", one or two words, then a
                // date and a bracketed time.
                Assert.Matches(@"^Sync \w+( \w+)? \(\d\d \w+ \d\d, \[\d\d:\d\d:\d\d\]\)$", Field<Label>(form, "m_Stc_Last_Sync_Value").Text);
            }
        }

        [Fact]
        public void StartSyncWithoutLicenceShowsLicenceMessage()
        {
            // This test assumes no licence rows exist.
            Assert.Empty(Rows("SELECT * FROM pm_eps_license"));
            using (MainForm form = new MainForm())
            {
                form.Show();
                List<string> lstMessages = Messages(() => Field<Button>(form, "m_Btn_Start_Sync").PerformClick());

                Assert.Equal(new[] { OpatchRes.STR_PATCH_INVALID_EPS_LIC }, lstMessages);
                // After the licence message the start button must stay enabled, and no sync
                // history row with status 3 may have been written.
                Assert.True(Field<Button>(form, "m_Btn_Start_Sync").Enabled);
                Assert.Empty(Rows("SELECT * FROM wu_sync_history WHERE Status = 3"));
            }
        }

        /// <summary>
        /// Sends a GET when strJson is null and otherwise POSTs the JSON; the host and port are
        /// fixed here.
        /// </summary>
        private static string Pmint(string strRoute, string strJson)
        {
            using (WebClient client = new WebClient())
            {
                string strUrl = "http://127.0.0.1:8530/pmsvc/PMInterface.svc/" + strRoute;
                if (strJson == null)
                    return client.DownloadString(strUrl);
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(strUrl, strJson);
            }
        }

        [Fact]
        public void StartAndStopSyncWithLicenceFromPmintsrv()
        {
            Guid epsGuid = Guid.NewGuid();
            // The highest SyncId (0 when the table is empty) and the last sync time are saved, so
            // the cleanup can remove the syncs this test starts.
            object objLastSync = Rows("SELECT IFNULL(MAX(SyncId), 0) FROM wu_sync_history").Single()[0];
            object objLastSyncTime = Rows("SELECT LastSyncTime FROM wu_dss_config").Single()[0];
            // Set only for this test and cleared in finally.
            Environment.SetEnvironmentVariable("BACKEND_SYNC_SECONDS", "60");
            try
            {
                // The console registers, then gives a licence that runs for a month.
                Pmint("GetServerSettings", "{\"EPSServerGuid\":\"" + epsGuid + "\",\"EPSBaseUrl\":\"http://127.0.0.1:8540/\"}");
                // The expiry is expressed as milliseconds since the Unix epoch for the
                // "\/Date(ms)\/" JSON form; the doubled backslashes in the C# string produce "\/"
                // in the JSON.
                long lExpiry = (long)(DateTime.UtcNow.AddDays(30) - new DateTime(1970, 1, 1)).TotalMilliseconds;
                Pmint("SetEPSLicenseInfo", "{\"EPSServerID\":\"" + epsGuid + "\",\"IsExpired\":false,\"ExpiryDate\":\"\\/Date(" + lExpiry + ")\\/\"}");

                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Button btnStart = Field<Button>(form, "m_Btn_Start_Sync"), btnStop = Field<Button>(form, "m_Btn_Stop_Sync");
                    Label lblProgress = Field<Label>(form, "m_Stc_Patch_Sync_Progress");

                    Assert.Equal(new[] { OpatchRes.STR_PATCH_SYNC_SUCCESS }, Messages(() => btnStart.PerformClick()));
                    // The pump lets the sync start and update the button and the progress label.
                    Pump(300);
                    Assert.False(btnStart.Enabled);
                    Assert.StartsWith(OpatchRes.STR_STC_PATCH_SYNC_PROGRESS, lblProgress.Text);
                    // pmintsrv's history reports the running sync as the last, unfinished one.
                    Assert.Contains("\"IsLastSyncFailed\":true", Pmint("GetPatchSyncHistory?anchor=0", null));

                    Assert.Equal(new[] { OpatchRes.STR_STOP_PATCH_SYNC_SUCCESS }, Messages(() => btnStop.PerformClick()));
                    // Waits up to 50 × 100 ms, about 5 seconds, for the progress thread to end.
                    for (int i = 0; i < 50 && form.SyncProgress.IsAlive; i++)
                        Pump(100);
                    Assert.Equal("", lblProgress.Text);
                    Assert.True(btnStart.Enabled);
                    // A second stop with nothing running must show the not-in-progress message.
                    Assert.Equal(new[] { OpatchRes.STR_PATCH_SYNC_NOT_IN_PROGRESS }, Messages(() => btnStop.PerformClick()));

                    // Closing the window while a sync is shown in progress ends the animation with it.
                    Assert.Equal(new[] { OpatchRes.STR_PATCH_SYNC_SUCCESS }, Messages(() => btnStart.PerformClick()));
                    // The thread is captured before closing, because the form is disposed by
                    // Close.
                    Thread animation = form.SyncProgress;
                    form.Close();
                    for (int i = 0; i < 50 && animation.IsAlive; i++)
                        Pump(100);
                    Assert.False(animation.IsAlive);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("BACKEND_SYNC_SECONDS", null);
                // Removes the syncs started here, resets the last sync time and deletes the
                // licence and server rows registered for this test's GUID.
                Sql("DELETE FROM wu_sync_history WHERE SyncId > @id", "@id", objLastSync);
                Sql("UPDATE wu_dss_config SET LastSyncTime = @time", "@time", objLastSyncTime);
                Sql("DELETE FROM pm_eps_license WHERE EPSServerId = @eps", "@eps", epsGuid.ToString());
                Sql("DELETE FROM pm_eps_server WHERE EPSServerGuid = @eps", "@eps", epsGuid.ToString());
            }
        }

        [Fact]
        public void FiltersListCatalogueAndApplySavesTheChoice()
        {
            KeepingFilter(() =>
            {
                using (MainForm mainForm = new MainForm())
                {
                    mainForm.Show();
                    FiltersForm form = OpenFilters(mainForm);
                    TreeView treeProducts = Field<TreeView>(form, "m_treeView_products");
                    TreeView treeCategories = Field<TreeView>(form, "m_Treeview_Categories");
                    Panel panelLanguages = Field<Panel>(form, "m_Panel_Languages");
                    // The main window hides while the filters window is open and shows again after
                    // Apply.
                    Assert.False(mainForm.Visible);
                    Assert.Equal(new[] { "All Products", "Windows", "Windows 10", "Windows 11" }, Flatten(treeProducts.Nodes[0]).Select(n => n.Text));
                    Assert.Equal(new[] { "All Categories", "Critical Updates", "Security Updates", "Updates" }, Flatten(treeCategories.Nodes[0]).Select(n => n.Text));
                    // The language checkboxes are listed in panel order.
                    Assert.Equal(new[] { "German", "English", "French" }, panelLanguages.Controls.Cast<Control>().Select(c => c.Text));

                    // Windows 10 ticked: its family shows mixed; one category and English.
                    ClickImage(form, "m_treeView_products", "OnItemClickProducts", Node(treeProducts, "Windows 10"));
                    ClickImage(form, "m_Treeview_Categories", "OnItemClickCategories", Node(treeCategories, "Security Updates"));
                    ((CheckBox)panelLanguages.Controls["1033"]).Checked = true;
                    // ImageIndex 2 marks a mixed node; here the family has one of its two products
                    // ticked.
                    Assert.Equal(2, Node(treeProducts, "Windows").ImageIndex);

                    List<string> lstMessages = Messages(() => Field<Button>(form, "m_Btn_Apply").PerformClick());
                    Assert.Equal(new[] { OpatchRes.STR_FILTER_SAVE_SUCCESS }, lstMessages);
                    // A successful Apply disposes the filters window.
                    Assert.True(form.IsDisposed);
                    Assert.True(mainForm.Visible);
                    // The saved rows use type 1 for the language LCID, 2 for the classification id
                    // and 3 for the product id.
                    Assert.Equal(new[] { "1:1033", "2:" + SECURITY_UPDATES, "3:" + WINDOWS_10 }, SavedFilter());

                    // Opened again, the saved choice is ticked.
                    form = OpenFilters(mainForm);
                    treeProducts = Field<TreeView>(form, "m_treeView_products");
                    // 1 marks ticked and 0 marks clear.
                    Assert.Equal(1, Node(treeProducts, "Windows 10").ImageIndex);
                    Assert.Equal(0, Node(treeProducts, "Windows 11").ImageIndex);
                    Assert.Equal(2, Node(treeProducts, "Windows").ImageIndex);
                    Assert.Equal(1, Node(Field<TreeView>(form, "m_Treeview_Categories"), "Security Updates").ImageIndex);
                    Assert.Equal(new[] { "English" }, Field<Panel>(form, "m_Panel_Languages").Controls.OfType<CheckBox>().Where(c => c.Checked).Select(c => c.Text));
                    form.Close();
                }
            });
        }

        [Fact]
        public void FilterCollectionRules()
        {
            KeepingFilter(() =>
            {
                using (MainForm mainForm = new MainForm())
                {
                    mainForm.Show();
                    FiltersForm form = OpenFilters(mainForm);
                    TreeView treeProducts = Field<TreeView>(form, "m_treeView_products");
                    TreeView treeCategories = Field<TreeView>(form, "m_Treeview_Categories");
                    uint uiError;

                    // Nothing chosen: nothing is saved and the user is told.
                    List<string> lstSaved = SavedFilter();
                    Assert.Equal(new[] { OpatchRes.STR_MSG_NO_FILTER_SELECTED }, Messages(() => Field<Button>(form, "m_Btn_Apply").PerformClick()));
                    // Nothing may have been written to the saved filter.
                    Assert.Equal(lstSaved, SavedFilter());

                    // Products and categories but no language: still no filter.
                    ClickImage(form, "m_treeView_products", "OnItemClickProducts", Node(treeProducts, "Windows"));
                    ClickImage(form, "m_Treeview_Categories", "OnItemClickCategories", Node(treeCategories, "Updates"));
                    // ApplyFilters is called directly here, so its return value and error code can
                    // be checked without a message box.
                    Assert.False(form.ApplyFilters(out uiError));
                    Assert.Equal((uint)PMTypes.SyncSettingsRetCode.SyncSettingsRetCode_NOFILTER, uiError);

                    // A family ticks its products and the root; the root (no id) is not saved. "All" saves language 0.
                    Assert.Equal(1, Node(treeProducts, "Windows 11").ImageIndex);
                    Assert.Equal(1, treeProducts.Nodes[0].ImageIndex);
                    Field<RadioButton>(form, "m_Rbtn_all_lang").Checked = true;
                    Assert.True(form.ApplyFilters(out uiError));
                    Assert.Equal(0u, uiError);
                    // Five rows: language 0 for all languages, the classification, the family and
                    // both products; the root has no id and is left out.
                    Assert.Equal(new[] { "1:0", "2:cd5ffd1e-e932-4e3a-bf74-18bf0b1bbd83", "3:6964aab4-c5b5-43bd-a17d-ffb4346a8e1d",
                                         "3:72e7624a-5b00-45d2-b92f-e561c0a6a160", "3:" + WINDOWS_10 }, SavedFilter());

                    // Unticking one product leaves its family mixed, and a mixed node is not saved.
                    ClickImage(form, "m_treeView_products", "OnItemClickProducts", Node(treeProducts, "Windows 11"));
                    Assert.Equal(2, Node(treeProducts, "Windows").ImageIndex);
                    Assert.True(form.ApplyFilters(out uiError));
                    Assert.Equal(new[] { "1:0", "2:cd5ffd1e-e932-4e3a-bf74-18bf0b1bbd83", "3:" + WINDOWS_10 }, SavedFilter());
                    form.Close();

                    // A WSUS upstream locks the categories, "all languages" and every language but English.
                    object objUssType = Rows("SELECT UssType FROM wu_dss_config").Single()[0];
                    Sql("UPDATE wu_dss_config SET UssType = @type", "@type", (int)PMTypes.USSType.WSUS);
                    try
                    {
                        form = OpenFilters(mainForm);
                        // Selecting individual languages is what makes the enabled state of each
                        // language checkbox meaningful to check.
                        Field<RadioButton>(form, "m_Rbtn_selected_lang").Checked = true;
                        Assert.False(Field<TreeView>(form, "m_Treeview_Categories").Enabled);
                        Assert.False(Field<RadioButton>(form, "m_Rbtn_all_lang").Enabled);
                        Assert.Equal(new[] { "English" }, Field<Panel>(form, "m_Panel_Languages").Controls.Cast<Control>().Where(c => c.Enabled).Select(c => c.Text));
                        form.Close();
                    }
                    finally
                    {
                        Sql("UPDATE wu_dss_config SET UssType = @type", "@type", objUssType);
                    }
                }
            });
        }
    }
}
