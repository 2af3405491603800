/*
 * Shows patch server details in a fixed-size borderless window and lets the user start or stop a
 * patch sync through CSyncCore, using buttons or Ctrl shortcuts. When a sync is started, or is
 * found already running, a background thread animates a progress label. It keeps going until the
 * core reports the sync has ended or eThreadState is set to SCHEDULE_STOP. That field is how the
 * UI thread tells the worker to stop. The worker touches controls only through Invoke back onto
 * the UI thread. Hit tests on the form surface are reported as caption, so the window can be
 * dragged without a title bar.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace syncutil
{
    public class MainForm : System.Windows.Forms.Form
    {
        private static readonly PELVEMEX.Logging.TRACE_LEVEL LogTraceLevel = PELVEMEX.Logging.TRACE_LEVEL.ERROR;
        private static readonly string strAppName = "syncutil";
        private static readonly string strLogFileName = @"C:\Logs\syncutil.log";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.Windows.Forms.Button m_Btn_Start_Sync;
        private System.Windows.Forms.Button m_Btn_Stop_Sync;
        private System.Windows.Forms.Button m_Btn_Filters;
        private System.Windows.Forms.Button m_btn_Cancel;
        private System.Windows.Forms.GroupBox m_Grpbx_PatchDetails;
        private System.Windows.Forms.GroupBox m_Grpbx_PatchSyncBtns;
        private System.Windows.Forms.Label m_Stc_Head_Title;
        private System.Windows.Forms.Label m_Stc_Last_Sync_Value;
        private System.Windows.Forms.Label m_Stc_Uss_Type_value;
        private System.Windows.Forms.Label m_Stc_Uss_Value;
        private System.Windows.Forms.Label m_Stc_Server_Add_Value;
        private System.Windows.Forms.Label m_Stc_Last_Sync;
        private System.Windows.Forms.Label M_Stc_Uss_Type;
        private System.Windows.Forms.Label m_Stc_Uss;
        private System.Windows.Forms.Label m_Stc_Server_Address;
        private System.Windows.Forms.Label m_Stc_Filter_Info;
        private System.Windows.Forms.Label m_Stc_Patch_Stop_Info;
        private System.Windows.Forms.Label m_Stc_Patch_Sync_Info;
        private System.Windows.Forms.Label m_Stc_Copyright;
        private System.Windows.Forms.Label m_Stc_Patch_Sync_Progress;

        /// <summary>
        /// Shared by the UI thread and the animation thread. It moves from INITIAL to IN_PROGRESS
        /// when the animation starts. A stop request sets SCHEDULE_STOP, and the worker sets
        /// STOPPED when it exits. The worker reacts to SCHEDULE_STOP only.
        /// </summary>
        public THREAD_STATE eThreadState = THREAD_STATE.THREAD_STATE_INITIAL;
        /// <summary>
        /// Holds the animation thread, replaced by a new Thread each time a sync is started or
        /// found in progress.
        /// </summary>
        public Thread SyncProgress;
        /// <summary>
        /// WM_NCHITTEST is the Win32 hit-test message; answering HT_CAPTION makes Windows treat the
        /// point as the title bar.
        /// </summary>
        private const int WM_NCHITTEST = 132;
        private const int HT_CLIENT = 1;
        private const int HT_CAPTION = 2;

        private Button m_Btn_Minimize;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Order matters: controls must exist before InitControls sets their texts, and
        /// UpdateLabelInfo may start the worker, which writes to the progress label.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            InitControls();
            UpdateLabelInfo();      
        }

        /// <summary>
        /// If the animation thread is still running, it is asked to stop and then waited for. Join
        /// returns after the worker's next check of eThreadState, which happens up to about 2.1 s
        /// later. Any exception is swallowed.
        /// </summary>
        ~MainForm()
        {
            try
            {
                if (SyncProgress != null && eThreadState == THREAD_STATE.THREAD_STATE_IN_PROGRESS)
                {
                    eThreadState = THREAD_STATE.THREAD_STATE_SCHEDULE_STOP;
                    SyncProgress.Join();
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Texts come from the resource table. If one lookup throws, the remaining controls keep
        /// their designer texts.
        /// </summary>
        public void InitControls()
        {
            this.CenterToScreen();
            try
            {
                m_Btn_Start_Sync.Text = OpatchRes.ResourceManager.GetString("STR_START_SYNC");
                m_Btn_Stop_Sync.Text = OpatchRes.ResourceManager.GetString("STR_STOP_SYNC");
                m_Btn_Filters.Text = OpatchRes.ResourceManager.GetString("STR_FILTERS");
                m_Stc_Server_Address.Text = OpatchRes.ResourceManager.GetString("STR_SERVER_ADDRESS_LBL");
                m_Stc_Uss.Text = OpatchRes.ResourceManager.GetString("STR_USS_ADDRESS");
                M_Stc_Uss_Type.Text = OpatchRes.ResourceManager.GetString("STR_USS_SERVER_TYPE");
                m_Stc_Last_Sync.Text = OpatchRes.ResourceManager.GetString("STR_LAST_SYNC_LBL");
                m_Stc_Filter_Info.Text = OpatchRes.ResourceManager.GetString("STR_FILTER_BTN_INFO");
                m_Stc_Patch_Sync_Info.Text = OpatchRes.ResourceManager.GetString("STR_START_SYNC_BTN_INFO");
                m_Stc_Patch_Stop_Info.Text = OpatchRes.ResourceManager.GetString("STR_STOP_SYNC_BTN_INFO");                
                m_Stc_Head_Title.Text = OpatchRes.ResourceManager.GetString("STR_MAINFORM_TITLE");
                m_Stc_Copyright.Text = OpatchRes.ResourceManager.GetString("STR_COPYRIGHT");
                m_Grpbx_PatchSyncBtns.Text = OpatchRes.ResourceManager.GetString("STR_GRP_PATCH_SYNC");
                m_Grpbx_PatchDetails.Text = OpatchRes.ResourceManager.GetString("STR_GRP_PATCH_SERVER_INFO");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Loads the server details into the four value labels only when GetPatchServerInfoCore
        /// returns true; otherwise the designer placeholders stay. If the core says a sync is
        /// already running, it starts the animation and disables Start Sync. Returns false if
        /// anything throws.
        /// </summary>
        private Boolean UpdateLabelInfo()
        {
            try
            {
                Boolean bRetVal;
                Boolean bInProgress;
                PatchServerInfo patchServerInfo = new PatchServerInfo();
                CSyncCore csyncCore = new CSyncCore();
                bRetVal = csyncCore.GetPatchServerInfoCore(patchServerInfo);
                if (bRetVal)
                {
                    m_Stc_Server_Add_Value.Text = patchServerInfo.PmServerUrl;
                    m_Stc_Uss_Value.Text = patchServerInfo.UpstreamUrl;
                    m_Stc_Uss_Type_value.Text = patchServerInfo.UpstreamType;
                    m_Stc_Last_Sync_Value.Text = patchServerInfo.LastSyncAnchor;
                }
                //Update the sync button display based on status of sync thread.

                bRetVal = csyncCore.IsPatchSyncInProgressCore(out bInProgress);
                // Only the out flag decides here; the returned bool is not checked.
                if (bInProgress)
                {
                    SyncProgress = new Thread(ThreadProc);
                    eThreadState = THREAD_STATE.THREAD_STATE_IN_PROGRESS;
                    SyncProgress.Start();
                    m_Btn_Start_Sync.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        
        /// <summary>
        /// Checks the licence first and reports PATCH_ERR_SYNC_START_LIC_NOT_AVAILABLE without
        /// contacting the sync start if it fails. Otherwise uiErrCode comes from
        /// StartPatchSyncCore. Only on success is the animation thread started, Start Sync disabled
        /// and the state set. Any exception maps to ERROR_SYNC_START_FAILED.
        /// </summary>
        public Boolean StartPatchSync(out uint uiErrCode)
        {
            try
            {
                Boolean bRetVal;
                CSyncCore csyncCore = new CSyncCore();
                bRetVal = csyncCore.IsEPSLicValidCore();
                if (bRetVal == false)
                {
                    uiErrCode = (uint)ErrorEvent.PATCH_ERR_SYNC_START_LIC_NOT_AVAILABLE;
                    return false;
                }
                bRetVal = csyncCore.StartPatchSyncCore(out uiErrCode);
                if (!bRetVal)
                {
                    return false;
                }                
                SyncProgress = new Thread(ThreadProc);
                SyncProgress.Start();
                m_Btn_Start_Sync.Enabled = false;
                eThreadState = THREAD_STATE.THREAD_STATE_IN_PROGRESS;
            }            
            catch (Exception ex)
            {
                uiErrCode = (uint)ErrorEvent.ERROR_SYNC_START_FAILED;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns the result of StartPatchSync into a message box, with the title taken from the
        /// main form title resource.
        /// </summary>
        void OnPatchSync(object sender, EventArgs e)
        {
            Boolean bRetVal;
            uint uiErrCode;
            bRetVal = StartPatchSync(out uiErrCode);
            if (bRetVal)
            {
                MessageBox.Show(OpatchRes.ResourceManager.GetString("STR_PATCH_SYNC_SUCCESS"),
                    OpatchRes.ResourceManager.GetString("STR_MAINFORM_TITLE"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                // A sync already running is treated like a successful start: the user is told, and
                // the animation is attached to it.
                if (uiErrCode == (uint)ErrorEvent.PATCH_ERR_UPDATE_FAILED_IN_PROGRESS)
                {
                    MessageBox.Show(OpatchRes.ResourceManager.GetString("STR_PATCH_SYNC_IN_PROGRESS"),
                    OpatchRes.ResourceManager.GetString("STR_MAINFORM_TITLE"),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                    SyncProgress = new Thread(ThreadProc);
                    SyncProgress.Start();
                    m_Btn_Start_Sync.Enabled = false;
                    eThreadState = THREAD_STATE.THREAD_STATE_IN_PROGRESS; 
                    
                }
                else if (uiErrCode == (uint)ErrorEvent.PATCH_ERR_SYNC_START_LIC_NOT_AVAILABLE)
                {
                    MessageBox.Show(OpatchRes.ResourceManager.GetString("STR_PATCH_INVALID_EPS_LIC"),
                    OpatchRes.ResourceManager.GetString("STR_MAINFORM_TITLE"),
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    MessageBox.Show(OpatchRes.ResourceManager.GetString("STR_PATCH_SYNC_FAILED"),
                    OpatchRes.ResourceManager.GetString("STR_MAINFORM_TITLE"),
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);               
                }
            }
        }

        /// <summary>
        /// The state becomes SCHEDULE_STOP only after the core accepts the stop. The worker then
        /// clears the label and re-enables Start Sync on its next check. An exception reports
        /// ERROR_SYNC_START_FAILED.
        /// </summary>
        public Boolean StopPatchSync( out uint uiErrCode)
        {
            try
            {
                Boolean bRetVal;
                CSyncCore csyncCore = new CSyncCore();
                bRetVal = csyncCore.StopPatchSyncCore(out uiErrCode);
                if (!bRetVal)
                {
                    return false;
                }
                eThreadState = THREAD_STATE.THREAD_STATE_SCHEDULE_STOP;
           }
            catch (Exception ex)
            {
                uiErrCode = (uint)ErrorEvent.ERROR_SYNC_START_FAILED; 
                return false;
            }
            return true;
        }

        void OnStopSync(object sender, EventArgs e)
        {
            Boolean bRetVal;
            uint uiErrCode;
            bRetVal = StopPatchSync(out uiErrCode);
            if (bRetVal)
            {
                MessageBox.Show(OpatchRes.ResourceManager.GetString("STR_STOP_PATCH_SYNC_SUCCESS"),
                    OpatchRes.ResourceManager.GetString("STR_MAINFORM_TITLE"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);                
            }
            else
            {
                // PATCH_ERR_SYNC_NOT_IN_PROGRESS gets its own warning. Every other failure code
                // shows the generic stop-failed error.
                if (uiErrCode == (uint)ErrorEvent.PATCH_ERR_SYNC_NOT_IN_PROGRESS)
                {
                    MessageBox.Show(OpatchRes.ResourceManager.GetString("STR_PATCH_SYNC_NOT_IN_PROGRESS"),
                    OpatchRes.ResourceManager.GetString("STR_MAINFORM_TITLE"),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show(OpatchRes.ResourceManager.GetString("STR_STOP_PATCH_SYNC_FAILED"),
                    OpatchRes.ResourceManager.GetString("STR_MAINFORM_TITLE"),
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

        }

        /// <summary>
        /// Opens the filters form modeless with this form as its Owner. This form is hidden rather
        /// than closed, so its state and any running animation thread survive.
        /// </summary>
        void OnShowFilters(object sender, EventArgs e)
        {
            FiltersForm filterForm = new FiltersForm();
            filterForm.Owner = this;
            filterForm.Show();
            this.Hide();
        }

        void OnButtonClose(object sender, EventArgs e)
        {
            this.Close();
        }

        private void OnKeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            
            // KeyPreview is on, so these shortcuts reach the form even when a child control has
            // focus. Ctrl+F opens filters, Ctrl+S starts a sync and Ctrl+T stops it. Ctrl+S does
            // nothing while Start Sync is disabled, as the button does.
            if (e.Control && e.KeyCode == Keys.F)
            {
                OnShowFilters(sender, e);
            }
            if (e.Control && e.KeyCode == Keys.S && m_Btn_Start_Sync.Enabled)
            {
                OnPatchSync(sender, e);
            }
            // Unlike Ctrl+S, this has no enabled check, so a stop is always attempted and the
            // core's answer picks the message.
            if (e.Control && e.KeyCode == Keys.T)
            {
                OnStopSync(sender, e);
            }
        }

        /// <summary>
        /// Default processing runs first, then the hit-test answer is overwritten with HT_CAPTION.
        /// Dragging the form's own surface therefore moves the borderless window. Child controls
        /// receive their own hit tests, so buttons still click.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m) 
        {
            base.WndProc(ref m);
            if (m.Msg == WM_NCHITTEST) m.Result = (IntPtr)(HT_CAPTION);
        }

        private void m_Btn_Minimize_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }
        /// <summary>
        /// Matches DisplayProgress so the worker can marshal label updates onto the UI thread with
        /// Control.Invoke.
        /// </summary>
        private delegate void DisplayProgressDelegate(string str);
        /// <summary>
        /// Runs on the UI thread. An empty string is the end signal: it re-enables Start Sync as
        /// well as clearing the label.
        /// </summary>
        private void DisplayProgress(string str)
        {
            if (str.CompareTo("") == 0)
            {
                m_Btn_Start_Sync.Enabled = true;
            }
            m_Stc_Patch_Sync_Progress.Text = str;
        }

        /// <summary>
        /// Runs off the UI thread and animates the progress label until the sync ends or a stop is
        /// asked for. Each pass shows the text with no, one and two dots for 700 ms each, so 2100
        /// ms per pass. After 10 passes, about 21 s, it asks the sync core whether the sync is
        /// still running. Closing the window ends it too.
        /// </summary>
        public void ThreadProc()
        {
            Boolean bInProgress;
            String strpatchInProgress, strpatchInProgress1, strpatchInProgress2;
            CSyncCore csyncCore = new CSyncCore();

            strpatchInProgress = OpatchRes.ResourceManager.GetString("STR_STC_PATCH_SYNC_PROGRESS");
            // The three animation frames are the resource text followed by zero, one and two dots.
            strpatchInProgress1 = strpatchInProgress + ".";
            strpatchInProgress2 = strpatchInProgress1 + ".";
            try
            {
                while (true)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        // Stop requests are seen only here, once per 2100 ms pass, so stopping can
                        // take up to about 2.1 s to show.
                        if (THREAD_STATE.THREAD_STATE_SCHEDULE_STOP == eThreadState)
                        {
                            eThreadState = THREAD_STATE.THREAD_STATE_STOPPED;
                            // Invoke blocks until the UI thread has run DisplayProgress. If the
                            // form's controls are gone, it throws InvalidOperationException, which
                            // the catch below handles.
                            m_Stc_Patch_Sync_Progress.Invoke(new DisplayProgressDelegate(this.DisplayProgress), "");
                            return;
                        }
                        m_Stc_Patch_Sync_Progress.Invoke(new DisplayProgressDelegate(this.DisplayProgress), strpatchInProgress);
                        System.Threading.Thread.Sleep(700);
                        m_Stc_Patch_Sync_Progress.Invoke(new DisplayProgressDelegate(this.DisplayProgress), strpatchInProgress1);
                        System.Threading.Thread.Sleep(700);
                        m_Stc_Patch_Sync_Progress.Invoke(new DisplayProgressDelegate(this.DisplayProgress), strpatchInProgress2);
                        System.Threading.Thread.Sleep(700);
                    }
                    //Check weather Patch Sync is still in Progress
                    csyncCore.IsPatchSyncInProgressCore(out bInProgress);
                    // The core is asked only after 10 passes. A sync that ends early is therefore
                    // noticed up to about 21 s later.
                    if(bInProgress == false)
                    {
                        m_Stc_Patch_Sync_Progress.Invoke(new DisplayProgressDelegate(this.DisplayProgress), "");
                        eThreadState = THREAD_STATE.THREAD_STATE_STOPPED;
                        return;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // The window was closed, and its controls with it: the animation ends too.
                eThreadState = THREAD_STATE.THREAD_STATE_STOPPED;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases designer components only when called from Dispose, not from finalization;
            // the base class disposes the controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.m_Btn_Start_Sync = new System.Windows.Forms.Button();
            this.m_Btn_Stop_Sync = new System.Windows.Forms.Button();
            this.m_Btn_Filters = new System.Windows.Forms.Button();
            this.m_btn_Cancel = new System.Windows.Forms.Button();
            this.m_Grpbx_PatchDetails = new System.Windows.Forms.GroupBox();
            this.m_Stc_Last_Sync_Value = new System.Windows.Forms.Label();
            this.m_Stc_Uss_Type_value = new System.Windows.Forms.Label();
            this.m_Stc_Uss_Value = new System.Windows.Forms.Label();
            this.m_Stc_Server_Add_Value = new System.Windows.Forms.Label();
            this.m_Stc_Last_Sync = new System.Windows.Forms.Label();
            this.M_Stc_Uss_Type = new System.Windows.Forms.Label();
            this.m_Stc_Uss = new System.Windows.Forms.Label();
            this.m_Stc_Server_Address = new System.Windows.Forms.Label();
            this.m_Grpbx_PatchSyncBtns = new System.Windows.Forms.GroupBox();
            this.m_Stc_Patch_Sync_Progress = new System.Windows.Forms.Label();
            this.m_Stc_Filter_Info = new System.Windows.Forms.Label();
            this.m_Stc_Patch_Stop_Info = new System.Windows.Forms.Label();
            this.m_Stc_Patch_Sync_Info = new System.Windows.Forms.Label();
            this.m_Stc_Head_Title = new System.Windows.Forms.Label();
            this.m_Stc_Copyright = new System.Windows.Forms.Label();
            this.m_Btn_Minimize = new System.Windows.Forms.Button();
            this.m_Grpbx_PatchDetails.SuspendLayout();
            this.m_Grpbx_PatchSyncBtns.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_Btn_Start_Sync
            // 
            this.m_Btn_Start_Sync.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Btn_Start_Sync.Location = new System.Drawing.Point(450, 62);
            this.m_Btn_Start_Sync.Name = "m_Btn_Start_Sync";
            this.m_Btn_Start_Sync.Size = new System.Drawing.Size(100, 32);
            this.m_Btn_Start_Sync.TabIndex = 1;
            this.m_Btn_Start_Sync.Text = "Start Sync";
            this.m_Btn_Start_Sync.UseVisualStyleBackColor = true;
            this.m_Btn_Start_Sync.Click += new System.EventHandler(this.OnPatchSync);
            // 
            // m_Btn_Stop_Sync
            // 
            this.m_Btn_Stop_Sync.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Btn_Stop_Sync.Location = new System.Drawing.Point(450, 99);
            this.m_Btn_Stop_Sync.Name = "m_Btn_Stop_Sync";
            this.m_Btn_Stop_Sync.Size = new System.Drawing.Size(100, 32);
            this.m_Btn_Stop_Sync.TabIndex = 2;
            this.m_Btn_Stop_Sync.Text = "Stop Sync";
            this.m_Btn_Stop_Sync.UseVisualStyleBackColor = true;
            this.m_Btn_Stop_Sync.Click += new System.EventHandler(this.OnStopSync);
            // 
            // m_Btn_Filters
            // 
            this.m_Btn_Filters.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Btn_Filters.Location = new System.Drawing.Point(450, 25);
            this.m_Btn_Filters.Name = "m_Btn_Filters";
            this.m_Btn_Filters.Size = new System.Drawing.Size(100, 32);
            this.m_Btn_Filters.TabIndex = 3;
            this.m_Btn_Filters.Text = "&Filters...";
            this.m_Btn_Filters.UseVisualStyleBackColor = true;
            this.m_Btn_Filters.Click += new System.EventHandler(this.OnShowFilters);
            // 
            // m_btn_Cancel
            // 
            this.m_btn_Cancel.BackColor = System.Drawing.Color.Transparent;
            this.m_btn_Cancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btn_Cancel.FlatAppearance.BorderSize = 0;
            this.m_btn_Cancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.m_btn_Cancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.m_btn_Cancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_btn_Cancel.Image = ((System.Drawing.Image)(resources.GetObject("m_btn_Cancel.Image")));
            this.m_btn_Cancel.Location = new System.Drawing.Point(586, 5);
            this.m_btn_Cancel.Name = "m_btn_Cancel";
            this.m_btn_Cancel.Size = new System.Drawing.Size(16, 20);
            this.m_btn_Cancel.TabIndex = 4;
            this.m_btn_Cancel.UseVisualStyleBackColor = false;
            this.m_btn_Cancel.Click += new System.EventHandler(this.OnButtonClose);
            // 
            // m_Grpbx_PatchDetails
            // 
            this.m_Grpbx_PatchDetails.BackColor = System.Drawing.Color.Transparent;
            this.m_Grpbx_PatchDetails.Controls.Add(this.m_Stc_Last_Sync_Value);
            this.m_Grpbx_PatchDetails.Controls.Add(this.m_Stc_Uss_Type_value);
            this.m_Grpbx_PatchDetails.Controls.Add(this.m_Stc_Uss_Value);
            this.m_Grpbx_PatchDetails.Controls.Add(this.m_Stc_Server_Add_Value);
            this.m_Grpbx_PatchDetails.Controls.Add(this.m_Stc_Last_Sync);
            this.m_Grpbx_PatchDetails.Controls.Add(this.M_Stc_Uss_Type);
            this.m_Grpbx_PatchDetails.Controls.Add(this.m_Stc_Uss);
            this.m_Grpbx_PatchDetails.Controls.Add(this.m_Stc_Server_Address);
            this.m_Grpbx_PatchDetails.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Grpbx_PatchDetails.Location = new System.Drawing.Point(21, 87);
            this.m_Grpbx_PatchDetails.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.m_Grpbx_PatchDetails.Name = "m_Grpbx_PatchDetails";
            this.m_Grpbx_PatchDetails.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.m_Grpbx_PatchDetails.Size = new System.Drawing.Size(565, 163);
            this.m_Grpbx_PatchDetails.TabIndex = 5;
            this.m_Grpbx_PatchDetails.TabStop = false;
            this.m_Grpbx_PatchDetails.Text = "Patch Server Information";
            // 
            // m_Stc_Last_Sync_Value
            // 
            this.m_Stc_Last_Sync_Value.AutoSize = true;
            this.m_Stc_Last_Sync_Value.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Last_Sync_Value.Location = new System.Drawing.Point(327, 115);
            this.m_Stc_Last_Sync_Value.MaximumSize = new System.Drawing.Size(240, 46);
            this.m_Stc_Last_Sync_Value.Name = "m_Stc_Last_Sync_Value";
            this.m_Stc_Last_Sync_Value.Size = new System.Drawing.Size(46, 16);
            this.m_Stc_Last_Sync_Value.TabIndex = 7;
            this.m_Stc_Last_Sync_Value.Text = "lable4";
            // 
            // m_Stc_Uss_Type_value
            // 
            this.m_Stc_Uss_Type_value.AutoSize = true;
            this.m_Stc_Uss_Type_value.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Uss_Type_value.Location = new System.Drawing.Point(327, 86);
            this.m_Stc_Uss_Type_value.Name = "m_Stc_Uss_Type_value";
            this.m_Stc_Uss_Type_value.Size = new System.Drawing.Size(46, 16);
            this.m_Stc_Uss_Type_value.TabIndex = 6;
            this.m_Stc_Uss_Type_value.Text = "lable3";
            // 
            // m_Stc_Uss_Value
            // 
            this.m_Stc_Uss_Value.AutoSize = true;
            this.m_Stc_Uss_Value.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Uss_Value.Location = new System.Drawing.Point(327, 57);
            this.m_Stc_Uss_Value.Name = "m_Stc_Uss_Value";
            this.m_Stc_Uss_Value.Size = new System.Drawing.Size(46, 16);
            this.m_Stc_Uss_Value.TabIndex = 5;
            this.m_Stc_Uss_Value.Text = "label2";
            // 
            // m_Stc_Server_Add_Value
            // 
            this.m_Stc_Server_Add_Value.AutoSize = true;
            this.m_Stc_Server_Add_Value.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Server_Add_Value.Location = new System.Drawing.Point(327, 28);
            this.m_Stc_Server_Add_Value.Name = "m_Stc_Server_Add_Value";
            this.m_Stc_Server_Add_Value.Size = new System.Drawing.Size(46, 16);
            this.m_Stc_Server_Add_Value.TabIndex = 4;
            this.m_Stc_Server_Add_Value.Text = "label1";
            // 
            // m_Stc_Last_Sync
            // 
            this.m_Stc_Last_Sync.AutoSize = true;
            this.m_Stc_Last_Sync.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Last_Sync.Location = new System.Drawing.Point(28, 115);
            this.m_Stc_Last_Sync.Name = "m_Stc_Last_Sync";
            this.m_Stc_Last_Sync.Size = new System.Drawing.Size(158, 16);
            this.m_Stc_Last_Sync.TabIndex = 3;
            this.m_Stc_Last_Sync.Text = "Last Patch Sync Result:";
            // 
            // M_Stc_Uss_Type
            // 
            this.M_Stc_Uss_Type.AutoSize = true;
            this.M_Stc_Uss_Type.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.M_Stc_Uss_Type.Location = new System.Drawing.Point(28, 86);
            this.M_Stc_Uss_Type.Name = "M_Stc_Uss_Type";
            this.M_Stc_Uss_Type.Size = new System.Drawing.Size(153, 16);
            this.M_Stc_Uss_Type.TabIndex = 2;
            this.M_Stc_Uss_Type.Text = "Upstream Server Type:";
            // 
            // m_Stc_Uss
            // 
            this.m_Stc_Uss.AutoSize = true;
            this.m_Stc_Uss.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Uss.Location = new System.Drawing.Point(28, 57);
            this.m_Stc_Uss.Name = "m_Stc_Uss";
            this.m_Stc_Uss.Size = new System.Drawing.Size(118, 16);
            this.m_Stc_Uss.TabIndex = 1;
            this.m_Stc_Uss.Text = "Upstream Server:";
            // 
            // m_Stc_Server_Address
            // 
            this.m_Stc_Server_Address.AutoSize = true;
            this.m_Stc_Server_Address.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Server_Address.Location = new System.Drawing.Point(28, 28);
            this.m_Stc_Server_Address.Name = "m_Stc_Server_Address";
            this.m_Stc_Server_Address.Size = new System.Drawing.Size(109, 16);
            this.m_Stc_Server_Address.TabIndex = 0;
            this.m_Stc_Server_Address.Text = "Server Address:";
            // 
            // m_Grpbx_PatchSyncBtns
            // 
            this.m_Grpbx_PatchSyncBtns.BackColor = System.Drawing.Color.Transparent;
            this.m_Grpbx_PatchSyncBtns.Controls.Add(this.m_Stc_Patch_Sync_Progress);
            this.m_Grpbx_PatchSyncBtns.Controls.Add(this.m_Stc_Filter_Info);
            this.m_Grpbx_PatchSyncBtns.Controls.Add(this.m_Stc_Patch_Stop_Info);
            this.m_Grpbx_PatchSyncBtns.Controls.Add(this.m_Stc_Patch_Sync_Info);
            this.m_Grpbx_PatchSyncBtns.Controls.Add(this.m_Btn_Start_Sync);
            this.m_Grpbx_PatchSyncBtns.Controls.Add(this.m_Btn_Stop_Sync);
            this.m_Grpbx_PatchSyncBtns.Controls.Add(this.m_Btn_Filters);
            this.m_Grpbx_PatchSyncBtns.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Grpbx_PatchSyncBtns.Location = new System.Drawing.Point(21, 256);
            this.m_Grpbx_PatchSyncBtns.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.m_Grpbx_PatchSyncBtns.Name = "m_Grpbx_PatchSyncBtns";
            this.m_Grpbx_PatchSyncBtns.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.m_Grpbx_PatchSyncBtns.Size = new System.Drawing.Size(565, 168);
            this.m_Grpbx_PatchSyncBtns.TabIndex = 6;
            this.m_Grpbx_PatchSyncBtns.TabStop = false;
            this.m_Grpbx_PatchSyncBtns.Text = "Patch Synchronization";
            // 
            // m_Stc_Patch_Sync_Progress
            // 
            this.m_Stc_Patch_Sync_Progress.AutoSize = true;
            this.m_Stc_Patch_Sync_Progress.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Patch_Sync_Progress.Location = new System.Drawing.Point(82, 138);
            this.m_Stc_Patch_Sync_Progress.Name = "m_Stc_Patch_Sync_Progress";
            this.m_Stc_Patch_Sync_Progress.Size = new System.Drawing.Size(0, 16);
            this.m_Stc_Patch_Sync_Progress.TabIndex = 7;
            // 
            // m_Stc_Filter_Info
            // 
            this.m_Stc_Filter_Info.AutoSize = true;
            this.m_Stc_Filter_Info.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Filter_Info.Location = new System.Drawing.Point(31, 32);
            this.m_Stc_Filter_Info.Name = "m_Stc_Filter_Info";
            this.m_Stc_Filter_Info.Size = new System.Drawing.Size(46, 16);
            this.m_Stc_Filter_Info.TabIndex = 6;
            this.m_Stc_Filter_Info.Text = "label3";
            // 
            // m_Stc_Patch_Stop_Info
            // 
            this.m_Stc_Patch_Stop_Info.AutoSize = true;
            this.m_Stc_Patch_Stop_Info.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Patch_Stop_Info.Location = new System.Drawing.Point(31, 105);
            this.m_Stc_Patch_Stop_Info.Name = "m_Stc_Patch_Stop_Info";
            this.m_Stc_Patch_Stop_Info.Size = new System.Drawing.Size(46, 16);
            this.m_Stc_Patch_Stop_Info.TabIndex = 5;
            this.m_Stc_Patch_Stop_Info.Text = "label2";
            // 
            // m_Stc_Patch_Sync_Info
            // 
            this.m_Stc_Patch_Sync_Info.AutoSize = true;
            this.m_Stc_Patch_Sync_Info.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Patch_Sync_Info.Location = new System.Drawing.Point(31, 68);
            this.m_Stc_Patch_Sync_Info.Name = "m_Stc_Patch_Sync_Info";
            this.m_Stc_Patch_Sync_Info.Size = new System.Drawing.Size(46, 16);
            this.m_Stc_Patch_Sync_Info.TabIndex = 4;
            this.m_Stc_Patch_Sync_Info.Text = "label1";
            // 
            // m_Stc_Head_Title
            // 
            this.m_Stc_Head_Title.AutoSize = true;
            this.m_Stc_Head_Title.BackColor = System.Drawing.Color.Transparent;
            this.m_Stc_Head_Title.Cursor = System.Windows.Forms.Cursors.Default;
            this.m_Stc_Head_Title.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Bold);
            this.m_Stc_Head_Title.ForeColor = System.Drawing.Color.White;
            this.m_Stc_Head_Title.Location = new System.Drawing.Point(64, 18);
            this.m_Stc_Head_Title.Name = "m_Stc_Head_Title";
            this.m_Stc_Head_Title.Size = new System.Drawing.Size(276, 26);
            this.m_Stc_Head_Title.TabIndex = 7;
            this.m_Stc_Head_Title.Text = "Renvovo Patch Syncronizer";
            // 
            // m_Stc_Copyright
            // 
            this.m_Stc_Copyright.AutoSize = true;
            this.m_Stc_Copyright.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Copyright.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_Stc_Copyright.Location = new System.Drawing.Point(20, 449);
            this.m_Stc_Copyright.Name = "m_Stc_Copyright";
            this.m_Stc_Copyright.Size = new System.Drawing.Size(46, 16);
            this.m_Stc_Copyright.TabIndex = 8;
            this.m_Stc_Copyright.Text = "label1";
            // 
            // m_Btn_Minimize
            // 
            this.m_Btn_Minimize.BackColor = System.Drawing.Color.Transparent;
            this.m_Btn_Minimize.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_Btn_Minimize.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_Btn_Minimize.FlatAppearance.BorderSize = 0;
            this.m_Btn_Minimize.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.m_Btn_Minimize.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.m_Btn_Minimize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_Btn_Minimize.Image = ((System.Drawing.Image)(resources.GetObject("m_Btn_Minimize.Image")));
            this.m_Btn_Minimize.Location = new System.Drawing.Point(567, 5);
            this.m_Btn_Minimize.Name = "m_Btn_Minimize";
            this.m_Btn_Minimize.Size = new System.Drawing.Size(16, 20);
            this.m_Btn_Minimize.TabIndex = 9;
            this.m_Btn_Minimize.UseVisualStyleBackColor = false;
            this.m_Btn_Minimize.Click += new System.EventHandler(this.m_Btn_Minimize_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(610, 488);
            this.ControlBox = false;
            this.Controls.Add(this.m_Btn_Minimize);
            this.Controls.Add(this.m_Stc_Copyright);
            this.Controls.Add(this.m_Stc_Head_Title);
            this.Controls.Add(this.m_Grpbx_PatchSyncBtns);
            this.Controls.Add(this.m_Grpbx_PatchDetails);
            this.Controls.Add(this.m_btn_Cancel);
            this.Font = new System.Drawing.Font("Arial", 10F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(610, 488);
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "Renvovo Patch Synchronizer";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.m_Grpbx_PatchDetails.ResumeLayout(false);
            this.m_Grpbx_PatchDetails.PerformLayout();
            this.m_Grpbx_PatchSyncBtns.ResumeLayout(false);
            this.m_Grpbx_PatchSyncBtns.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
