/*
 * Runs a Windows Forms window where the user picks a device row, an output file and a set of
 * receive/transmit channel checkboxes, then starts and stops a recording thread. A 200 ms timer
 * drives the screen: each tick refreshes the device list, copies the status text and the
 * per-channel counters out of DeviceThreads into labels, derives per-second rates, and calls
 * setButtons to pick one of three control states. Record packs the checkboxes into a bit mask,
 * parses the selected row's first column as a bus location, and passes them with the dialog's file
 * name to startRecord. That call resets every counter and starts a thread. Stop only sets a flag
 * that the thread is expected to see. DeviceThreads keeps the counters in plain fields that the
 * recording thread writes and the UI timer reads.
 */
using System;
using System.Runtime.ExceptionServices;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace DbwLogger
{
    public partial class FormMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// When false, the Tx checkboxes for HS2, PSCM and HS1 stay disabled in every button state;
        /// only Priv Tx can be toggled.
        /// </summary>
        private bool unlocked = false;
        private System.Windows.Forms.Button btnRecord;
        /// <summary>
        /// Ticks every 200 ms, so five ticks make a second; the rate labels multiply each per-tick
        /// difference by 5 on that basis.
        /// </summary>
        private System.Windows.Forms.Timer timerUsb;
        private System.Windows.Forms.ListView listDevices;
        private System.Windows.Forms.ColumnHeader colBus;
        private System.Windows.Forms.ColumnHeader colDevice;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.TextBox txtStatus;
        private System.Windows.Forms.CheckBox cbAutoSelect;
        private System.Windows.Forms.CheckBox cbAutoRecord;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Label lblHeaderRx;
        private System.Windows.Forms.Label lblHeaderTx;
        private System.Windows.Forms.Label lblHeaderRate;
        private System.Windows.Forms.Label lblHeaderCount;
        private System.Windows.Forms.Label lblHeaderHS2;
        private System.Windows.Forms.Label lblHeaderPSCM;
        private System.Windows.Forms.Label lblHeaderPriv;
        private System.Windows.Forms.Label lblHeaderHS1;
        private System.Windows.Forms.Label lblHeaderTotal;
        private System.Windows.Forms.Label labelHeaderErrRx;
        private System.Windows.Forms.Label labelHeaderErrTx;
        private System.Windows.Forms.CheckBox cbRxHS2;
        private System.Windows.Forms.CheckBox cbRxPSCM;
        private System.Windows.Forms.CheckBox cbRxPriv;
        private System.Windows.Forms.CheckBox cbRxHS1;
        private System.Windows.Forms.CheckBox cbTxHS2;
        private System.Windows.Forms.CheckBox cbTxPSCM;
        private System.Windows.Forms.CheckBox cbTxPriv;
        private System.Windows.Forms.CheckBox cbTxHS1;
        private System.Windows.Forms.Label lblRateHS2;
        private System.Windows.Forms.Label lblRatePSCM;
        private System.Windows.Forms.Label lblRatePriv;
        private System.Windows.Forms.Label lblRateHS1;
        private System.Windows.Forms.Label lblRateTotal;
        private System.Windows.Forms.Label lblCountHS2;
        private System.Windows.Forms.Label lblCountPSCM;
        private System.Windows.Forms.Label lblCountPriv;
        private System.Windows.Forms.Label lblCountHS1;
        private System.Windows.Forms.Label lblCountTotal;
        private System.Windows.Forms.Label lblFileName;
        private System.Windows.Forms.Label lblErrRxTotal;
        private System.Windows.Forms.Label lblErrRxHS2;
        private System.Windows.Forms.Label lblErrRxPriv;
        private System.Windows.Forms.Label lblErrRxPSCM;
        private System.Windows.Forms.Label lblErrRxHS1;
        private System.Windows.Forms.Label lblErrTxHS1;
        private System.Windows.Forms.Label lblErrTxPSCM;
        private System.Windows.Forms.Label lblErrTxPriv;
        private System.Windows.Forms.Label lblErrTxHS2;
        private System.Windows.Forms.Label lblErrTxTotal;
        private System.Windows.Forms.ColumnHeader colVersion;
        /// <summary>
        /// Owns the timer, among others; it is disposed in stopAndDisposeComponents after the
        /// recording thread has been asked to stop.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the recording thread, its status text and all counters; the form never touches the
        /// device itself and only polls this object on timer ticks.
        /// </summary>
        private readonly DeviceThreads device_thread_;

        /// <summary>
        /// Only sets the stop flag and does not wait for the thread to end, then disposes the
        /// container so the timer stops ticking.
        /// </summary>
        private void stopAndDisposeComponents()
        {
            device_thread_.threadRequestStop();
            if (components != null)
            {
                components.Dispose();
            }
        }

        /// <summary>
        /// Builds the layout. cbAutoRecord's CheckedChanged is wired to
        /// cbAutoSelect_CheckedChanged, and every channel checkbox shares cb_CheckedChanged. All
        /// eight channel checkboxes and the Auto Select box start checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.btnRecord = new System.Windows.Forms.Button();
            this.timerUsb = new System.Windows.Forms.Timer(this.components);
            this.listDevices = new System.Windows.Forms.ListView();
            this.colBus = new System.Windows.Forms.ColumnHeader();
            this.colDevice = new System.Windows.Forms.ColumnHeader();
            this.colVersion = new System.Windows.Forms.ColumnHeader();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.cbAutoSelect = new System.Windows.Forms.CheckBox();
            this.cbAutoRecord = new System.Windows.Forms.CheckBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.cbRxHS1 = new System.Windows.Forms.CheckBox();
            this.lblHeaderRx = new System.Windows.Forms.Label();
            this.lblHeaderRate = new System.Windows.Forms.Label();
            this.lblHeaderCount = new System.Windows.Forms.Label();
            this.lblRateHS1 = new System.Windows.Forms.Label();
            this.lblCountHS1 = new System.Windows.Forms.Label();
            this.cbTxHS1 = new System.Windows.Forms.CheckBox();
            this.lblHeaderTx = new System.Windows.Forms.Label();
            this.lblHeaderHS1 = new System.Windows.Forms.Label();
            this.cbRxPSCM = new System.Windows.Forms.CheckBox();
            this.cbTxPSCM = new System.Windows.Forms.CheckBox();
            this.lblHeaderPSCM = new System.Windows.Forms.Label();
            this.lblRatePSCM = new System.Windows.Forms.Label();
            this.lblCountPSCM = new System.Windows.Forms.Label();
            this.cbRxPriv = new System.Windows.Forms.CheckBox();
            this.cbTxPriv = new System.Windows.Forms.CheckBox();
            this.lblHeaderPriv = new System.Windows.Forms.Label();
            this.lblRatePriv = new System.Windows.Forms.Label();
            this.lblCountPriv = new System.Windows.Forms.Label();
            this.cbRxHS2 = new System.Windows.Forms.CheckBox();
            this.cbTxHS2 = new System.Windows.Forms.CheckBox();
            this.lblHeaderHS2 = new System.Windows.Forms.Label();
            this.lblRateHS2 = new System.Windows.Forms.Label();
            this.lblCountHS2 = new System.Windows.Forms.Label();
            this.lblHeaderTotal = new System.Windows.Forms.Label();
            this.lblRateTotal = new System.Windows.Forms.Label();
            this.lblCountTotal = new System.Windows.Forms.Label();
            this.lblFileName = new System.Windows.Forms.Label();
            this.labelHeaderErrRx = new System.Windows.Forms.Label();
            this.lblErrRxTotal = new System.Windows.Forms.Label();
            this.lblErrRxHS2 = new System.Windows.Forms.Label();
            this.lblErrRxPriv = new System.Windows.Forms.Label();
            this.lblErrRxPSCM = new System.Windows.Forms.Label();
            this.lblErrRxHS1 = new System.Windows.Forms.Label();
            this.lblErrTxHS1 = new System.Windows.Forms.Label();
            this.lblErrTxPSCM = new System.Windows.Forms.Label();
            this.lblErrTxPriv = new System.Windows.Forms.Label();
            this.lblErrTxHS2 = new System.Windows.Forms.Label();
            this.lblErrTxTotal = new System.Windows.Forms.Label();
            this.labelHeaderErrTx = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnRecord
            // 
            this.btnRecord.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.btnRecord.Location = new System.Drawing.Point(304, 46);
            this.btnRecord.Name = "btnRecord";
            this.btnRecord.Size = new System.Drawing.Size(75, 23);
            this.btnRecord.TabIndex = 3;
            this.btnRecord.Text = "Record";
            this.btnRecord.UseVisualStyleBackColor = true;
            this.btnRecord.Click += new System.EventHandler(this.btnRecord_Click);
            // 
            // timerUsb
            // 
            this.timerUsb.Interval = 200;
            this.timerUsb.Tick += new System.EventHandler(this.timerUsb_Tick);
            // 
            // listDevices
            // 
            this.listDevices.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.listDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colBus,
            this.colDevice,
            this.colVersion});
            this.listDevices.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listDevices.FullRowSelect = true;
            this.listDevices.GridLines = true;
            this.listDevices.HideSelection = false;
            this.listDevices.Location = new System.Drawing.Point(12, 12);
            this.listDevices.MultiSelect = false;
            this.listDevices.Name = "listDevices";
            this.listDevices.Size = new System.Drawing.Size(288, 152);
            this.listDevices.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listDevices.TabIndex = 5;
            this.listDevices.UseCompatibleStateImageBehavior = false;
            this.listDevices.View = System.Windows.Forms.View.Details;
            this.listDevices.SelectedIndexChanged += new System.EventHandler(this.listDevices_SelectedIndexChanged);
            // 
            // colBus
            // 
            this.colBus.Text = "BUS";
            this.colBus.Width = 69;
            // 
            // colDevice
            // 
            this.colDevice.Text = "Device";
            this.colDevice.Width = 130;
            // 
            // colVersion
            // 
            this.colVersion.Text = "Version";
            this.colVersion.Width = 85;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.btnBrowse.Location = new System.Drawing.Point(304, 17);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 6;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnStop
            // 
            this.btnStop.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.btnStop.Location = new System.Drawing.Point(304, 75);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(75, 23);
            this.btnStop.TabIndex = 10;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // txtStatus
            // 
            this.txtStatus.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.txtStatus.Location = new System.Drawing.Point(304, 145);
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.Size = new System.Drawing.Size(425, 20);
            this.txtStatus.TabIndex = 11;
            // 
            // cbAutoSelect
            // 
            this.cbAutoSelect.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cbAutoSelect.AutoSize = true;
            this.cbAutoSelect.Checked = true;
            this.cbAutoSelect.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAutoSelect.Location = new System.Drawing.Point(303, 104);
            this.cbAutoSelect.Name = "cbAutoSelect";
            this.cbAutoSelect.Size = new System.Drawing.Size(81, 17);
            this.cbAutoSelect.TabIndex = 12;
            this.cbAutoSelect.Text = "Auto Select";
            this.cbAutoSelect.UseVisualStyleBackColor = true;
            this.cbAutoSelect.CheckedChanged += new System.EventHandler(this.cbAutoSelect_CheckedChanged);
            // 
            // cbAutoRecord
            // 
            this.cbAutoRecord.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cbAutoRecord.AutoSize = true;
            this.cbAutoRecord.Location = new System.Drawing.Point(304, 127);
            this.cbAutoRecord.Name = "cbAutoRecord";
            this.cbAutoRecord.Size = new System.Drawing.Size(86, 17);
            this.cbAutoRecord.TabIndex = 12;
            this.cbAutoRecord.Text = "Auto Record";
            this.cbAutoRecord.UseVisualStyleBackColor = true;
            this.cbAutoRecord.CheckedChanged += new System.EventHandler(this.cbAutoSelect_CheckedChanged);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "DBW files|*.dbw|All files|*.*";
            this.saveFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.saveFileDialog1_FileOk);
            // 
            // cbRxHS1
            // 
            this.cbRxHS1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cbRxHS1.AutoSize = true;
            this.cbRxHS1.Checked = true;
            this.cbRxHS1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbRxHS1.Location = new System.Drawing.Point(478, 93);
            this.cbRxHS1.Name = "cbRxHS1";
            this.cbRxHS1.Size = new System.Drawing.Size(15, 14);
            this.cbRxHS1.TabIndex = 13;
            this.cbRxHS1.UseVisualStyleBackColor = true;
            this.cbRxHS1.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // lblHeaderRx
            // 
            this.lblHeaderRx.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblHeaderRx.AutoSize = true;
            this.lblHeaderRx.Location = new System.Drawing.Point(473, 14);
            this.lblHeaderRx.Name = "lblHeaderRx";
            this.lblHeaderRx.Size = new System.Drawing.Size(22, 13);
            this.lblHeaderRx.TabIndex = 14;
            this.lblHeaderRx.Text = "RX";
            // 
            // lblHeaderRate
            // 
            this.lblHeaderRate.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblHeaderRate.AutoSize = true;
            this.lblHeaderRate.Location = new System.Drawing.Point(524, 14);
            this.lblHeaderRate.Name = "lblHeaderRate";
            this.lblHeaderRate.Size = new System.Drawing.Size(45, 13);
            this.lblHeaderRate.TabIndex = 14;
            this.lblHeaderRate.Text = "Count/s";
            // 
            // lblHeaderCount
            // 
            this.lblHeaderCount.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblHeaderCount.AutoSize = true;
            this.lblHeaderCount.Location = new System.Drawing.Point(590, 14);
            this.lblHeaderCount.Name = "lblHeaderCount";
            this.lblHeaderCount.Size = new System.Drawing.Size(35, 13);
            this.lblHeaderCount.TabIndex = 14;
            this.lblHeaderCount.Text = "Count";
            // 
            // lblRateHS1
            // 
            this.lblRateHS1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblRateHS1.Location = new System.Drawing.Point(520, 93);
            this.lblRateHS1.Name = "lblRateHS1";
            this.lblRateHS1.Size = new System.Drawing.Size(49, 13);
            this.lblRateHS1.TabIndex = 14;
            this.lblRateHS1.Text = "0";
            this.lblRateHS1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblCountHS1
            // 
            this.lblCountHS1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblCountHS1.Location = new System.Drawing.Point(574, 93);
            this.lblCountHS1.Name = "lblCountHS1";
            this.lblCountHS1.Size = new System.Drawing.Size(49, 13);
            this.lblCountHS1.TabIndex = 14;
            this.lblCountHS1.Text = "0";
            this.lblCountHS1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cbTxHS1
            // 
            this.cbTxHS1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cbTxHS1.AutoSize = true;
            this.cbTxHS1.Checked = true;
            this.cbTxHS1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTxHS1.Location = new System.Drawing.Point(499, 93);
            this.cbTxHS1.Name = "cbTxHS1";
            this.cbTxHS1.Size = new System.Drawing.Size(15, 14);
            this.cbTxHS1.TabIndex = 13;
            this.cbTxHS1.UseVisualStyleBackColor = true;
            this.cbTxHS1.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // lblHeaderTx
            // 
            this.lblHeaderTx.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblHeaderTx.AutoSize = true;
            this.lblHeaderTx.Location = new System.Drawing.Point(494, 14);
            this.lblHeaderTx.Name = "lblHeaderTx";
            this.lblHeaderTx.Size = new System.Drawing.Size(21, 13);
            this.lblHeaderTx.TabIndex = 14;
            this.lblHeaderTx.Text = "TX";
            // 
            // lblHeaderHS1
            // 
            this.lblHeaderHS1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblHeaderHS1.AutoSize = true;
            this.lblHeaderHS1.Location = new System.Drawing.Point(400, 93);
            this.lblHeaderHS1.Name = "lblHeaderHS1";
            this.lblHeaderHS1.Size = new System.Drawing.Size(72, 13);
            this.lblHeaderHS1.TabIndex = 14;
            this.lblHeaderHS1.Text = "RESERVED4";
            // 
            // cbRxPSCM
            // 
            this.cbRxPSCM.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cbRxPSCM.AutoSize = true;
            this.cbRxPSCM.Checked = true;
            this.cbRxPSCM.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbRxPSCM.Location = new System.Drawing.Point(478, 53);
            this.cbRxPSCM.Name = "cbRxPSCM";
            this.cbRxPSCM.Size = new System.Drawing.Size(15, 14);
            this.cbRxPSCM.TabIndex = 13;
            this.cbRxPSCM.UseVisualStyleBackColor = true;
            this.cbRxPSCM.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // cbTxPSCM
            // 
            this.cbTxPSCM.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cbTxPSCM.AutoSize = true;
            this.cbTxPSCM.Checked = true;
            this.cbTxPSCM.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTxPSCM.Location = new System.Drawing.Point(499, 53);
            this.cbTxPSCM.Name = "cbTxPSCM";
            this.cbTxPSCM.Size = new System.Drawing.Size(15, 14);
            this.cbTxPSCM.TabIndex = 13;
            this.cbTxPSCM.UseVisualStyleBackColor = true;
            this.cbTxPSCM.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // lblHeaderPSCM
            // 
            this.lblHeaderPSCM.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblHeaderPSCM.AutoSize = true;
            this.lblHeaderPSCM.Location = new System.Drawing.Point(400, 53);
            this.lblHeaderPSCM.Name = "lblHeaderPSCM";
            this.lblHeaderPSCM.Size = new System.Drawing.Size(72, 13);
            this.lblHeaderPSCM.TabIndex = 14;
            this.lblHeaderPSCM.Text = "RESERVED2";
            // 
            // lblRatePSCM
            // 
            this.lblRatePSCM.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblRatePSCM.Location = new System.Drawing.Point(520, 53);
            this.lblRatePSCM.Name = "lblRatePSCM";
            this.lblRatePSCM.Size = new System.Drawing.Size(49, 13);
            this.lblRatePSCM.TabIndex = 14;
            this.lblRatePSCM.Text = "0";
            this.lblRatePSCM.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblCountPSCM
            // 
            this.lblCountPSCM.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblCountPSCM.Location = new System.Drawing.Point(574, 53);
            this.lblCountPSCM.Name = "lblCountPSCM";
            this.lblCountPSCM.Size = new System.Drawing.Size(49, 13);
            this.lblCountPSCM.TabIndex = 14;
            this.lblCountPSCM.Text = "0";
            this.lblCountPSCM.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cbRxPriv
            // 
            this.cbRxPriv.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cbRxPriv.AutoSize = true;
            this.cbRxPriv.Checked = true;
            this.cbRxPriv.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbRxPriv.Location = new System.Drawing.Point(478, 73);
            this.cbRxPriv.Name = "cbRxPriv";
            this.cbRxPriv.Size = new System.Drawing.Size(15, 14);
            this.cbRxPriv.TabIndex = 13;
            this.cbRxPriv.UseVisualStyleBackColor = true;
            this.cbRxPriv.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // cbTxPriv
            // 
            this.cbTxPriv.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cbTxPriv.AutoSize = true;
            this.cbTxPriv.Checked = true;
            this.cbTxPriv.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTxPriv.Location = new System.Drawing.Point(499, 73);
            this.cbTxPriv.Name = "cbTxPriv";
            this.cbTxPriv.Size = new System.Drawing.Size(15, 14);
            this.cbTxPriv.TabIndex = 13;
            this.cbTxPriv.UseVisualStyleBackColor = true;
            this.cbTxPriv.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // lblHeaderPriv
            // 
            this.lblHeaderPriv.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblHeaderPriv.AutoSize = true;
            this.lblHeaderPriv.Location = new System.Drawing.Point(434, 73);
            this.lblHeaderPriv.Name = "lblHeaderPriv";
            this.lblHeaderPriv.Size = new System.Drawing.Size(37, 13);
            this.lblHeaderPriv.TabIndex = 14;
            this.lblHeaderPriv.Text = "USER";
            // 
            // lblRatePriv
            // 
            this.lblRatePriv.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblRatePriv.Location = new System.Drawing.Point(520, 73);
            this.lblRatePriv.Name = "lblRatePriv";
            this.lblRatePriv.Size = new System.Drawing.Size(49, 13);
            this.lblRatePriv.TabIndex = 14;
            this.lblRatePriv.Text = "0";
            this.lblRatePriv.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblCountPriv
            // 
            this.lblCountPriv.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblCountPriv.Location = new System.Drawing.Point(574, 73);
            this.lblCountPriv.Name = "lblCountPriv";
            this.lblCountPriv.Size = new System.Drawing.Size(49, 13);
            this.lblCountPriv.TabIndex = 14;
            this.lblCountPriv.Text = "0";
            this.lblCountPriv.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cbRxHS2
            // 
            this.cbRxHS2.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cbRxHS2.AutoSize = true;
            this.cbRxHS2.Checked = true;
            this.cbRxHS2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbRxHS2.Location = new System.Drawing.Point(478, 32);
            this.cbRxHS2.Name = "cbRxHS2";
            this.cbRxHS2.Size = new System.Drawing.Size(15, 14);
            this.cbRxHS2.TabIndex = 13;
            this.cbRxHS2.UseVisualStyleBackColor = true;
            this.cbRxHS2.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // cbTxHS2
            // 
            this.cbTxHS2.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cbTxHS2.AutoSize = true;
            this.cbTxHS2.Checked = true;
            this.cbTxHS2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTxHS2.Location = new System.Drawing.Point(499, 32);
            this.cbTxHS2.Name = "cbTxHS2";
            this.cbTxHS2.Size = new System.Drawing.Size(15, 14);
            this.cbTxHS2.TabIndex = 13;
            this.cbTxHS2.UseVisualStyleBackColor = true;
            this.cbTxHS2.CheckedChanged += new System.EventHandler(this.cb_CheckedChanged);
            // 
            // lblHeaderHS2
            // 
            this.lblHeaderHS2.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblHeaderHS2.AutoSize = true;
            this.lblHeaderHS2.Location = new System.Drawing.Point(400, 32);
            this.lblHeaderHS2.Name = "lblHeaderHS2";
            this.lblHeaderHS2.Size = new System.Drawing.Size(72, 13);
            this.lblHeaderHS2.TabIndex = 14;
            this.lblHeaderHS2.Text = "RESERVED1";
            // 
            // lblRateHS2
            // 
            this.lblRateHS2.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblRateHS2.Location = new System.Drawing.Point(520, 32);
            this.lblRateHS2.Name = "lblRateHS2";
            this.lblRateHS2.Size = new System.Drawing.Size(49, 13);
            this.lblRateHS2.TabIndex = 14;
            this.lblRateHS2.Text = "0";
            this.lblRateHS2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblCountHS2
            // 
            this.lblCountHS2.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblCountHS2.Location = new System.Drawing.Point(574, 32);
            this.lblCountHS2.Name = "lblCountHS2";
            this.lblCountHS2.Size = new System.Drawing.Size(49, 13);
            this.lblCountHS2.TabIndex = 14;
            this.lblCountHS2.Text = "0";
            this.lblCountHS2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblHeaderTotal
            // 
            this.lblHeaderTotal.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblHeaderTotal.AutoSize = true;
            this.lblHeaderTotal.Location = new System.Drawing.Point(430, 113);
            this.lblHeaderTotal.Name = "lblHeaderTotal";
            this.lblHeaderTotal.Size = new System.Drawing.Size(42, 13);
            this.lblHeaderTotal.TabIndex = 14;
            this.lblHeaderTotal.Text = "TOTAL";
            // 
            // lblRateTotal
            // 
            this.lblRateTotal.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblRateTotal.Location = new System.Drawing.Point(520, 113);
            this.lblRateTotal.Name = "lblRateTotal";
            this.lblRateTotal.Size = new System.Drawing.Size(49, 13);
            this.lblRateTotal.TabIndex = 14;
            this.lblRateTotal.Text = "0";
            this.lblRateTotal.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblCountTotal
            // 
            this.lblCountTotal.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblCountTotal.Location = new System.Drawing.Point(574, 113);
            this.lblCountTotal.Name = "lblCountTotal";
            this.lblCountTotal.Size = new System.Drawing.Size(49, 13);
            this.lblCountTotal.TabIndex = 14;
            this.lblCountTotal.Text = "0";
            this.lblCountTotal.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblFileName
            // 
            this.lblFileName.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.lblFileName.AutoSize = true;
            this.lblFileName.Location = new System.Drawing.Point(12, 167);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Size = new System.Drawing.Size(157, 13);
            this.lblFileName.TabIndex = 15;
            this.lblFileName.Text = "Click Browse to select *.dbw file";
            // 
            // labelHeaderErrRx
            // 
            this.labelHeaderErrRx.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.labelHeaderErrRx.AutoSize = true;
            this.labelHeaderErrRx.Location = new System.Drawing.Point(643, 14);
            this.labelHeaderErrRx.Name = "labelHeaderErrRx";
            this.labelHeaderErrRx.Size = new System.Drawing.Size(36, 13);
            this.labelHeaderErrRx.TabIndex = 16;
            this.labelHeaderErrRx.Text = "Rx Err";
            // 
            // lblErrRxTotal
            // 
            this.lblErrRxTotal.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblErrRxTotal.Location = new System.Drawing.Point(629, 113);
            this.lblErrRxTotal.Name = "lblErrRxTotal";
            this.lblErrRxTotal.Size = new System.Drawing.Size(49, 13);
            this.lblErrRxTotal.TabIndex = 17;
            this.lblErrRxTotal.Text = "0";
            this.lblErrRxTotal.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblErrRxHS2
            // 
            this.lblErrRxHS2.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblErrRxHS2.Location = new System.Drawing.Point(629, 32);
            this.lblErrRxHS2.Name = "lblErrRxHS2";
            this.lblErrRxHS2.Size = new System.Drawing.Size(49, 13);
            this.lblErrRxHS2.TabIndex = 18;
            this.lblErrRxHS2.Text = "0";
            this.lblErrRxHS2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblErrRxPriv
            // 
            this.lblErrRxPriv.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblErrRxPriv.Location = new System.Drawing.Point(629, 73);
            this.lblErrRxPriv.Name = "lblErrRxPriv";
            this.lblErrRxPriv.Size = new System.Drawing.Size(49, 13);
            this.lblErrRxPriv.TabIndex = 19;
            this.lblErrRxPriv.Text = "0";
            this.lblErrRxPriv.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblErrRxPSCM
            // 
            this.lblErrRxPSCM.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblErrRxPSCM.Location = new System.Drawing.Point(629, 53);
            this.lblErrRxPSCM.Name = "lblErrRxPSCM";
            this.lblErrRxPSCM.Size = new System.Drawing.Size(49, 13);
            this.lblErrRxPSCM.TabIndex = 20;
            this.lblErrRxPSCM.Text = "0";
            this.lblErrRxPSCM.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblErrRxHS1
            // 
            this.lblErrRxHS1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblErrRxHS1.Location = new System.Drawing.Point(629, 93);
            this.lblErrRxHS1.Name = "lblErrRxHS1";
            this.lblErrRxHS1.Size = new System.Drawing.Size(49, 13);
            this.lblErrRxHS1.TabIndex = 21;
            this.lblErrRxHS1.Text = "0";
            this.lblErrRxHS1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblErrTxHS1
            // 
            this.lblErrTxHS1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblErrTxHS1.Location = new System.Drawing.Point(680, 93);
            this.lblErrTxHS1.Name = "lblErrTxHS1";
            this.lblErrTxHS1.Size = new System.Drawing.Size(49, 13);
            this.lblErrTxHS1.TabIndex = 21;
            this.lblErrTxHS1.Text = "0";
            this.lblErrTxHS1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblErrTxPSCM
            // 
            this.lblErrTxPSCM.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblErrTxPSCM.Location = new System.Drawing.Point(680, 53);
            this.lblErrTxPSCM.Name = "lblErrTxPSCM";
            this.lblErrTxPSCM.Size = new System.Drawing.Size(49, 13);
            this.lblErrTxPSCM.TabIndex = 20;
            this.lblErrTxPSCM.Text = "0";
            this.lblErrTxPSCM.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblErrTxPriv
            // 
            this.lblErrTxPriv.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblErrTxPriv.Location = new System.Drawing.Point(680, 73);
            this.lblErrTxPriv.Name = "lblErrTxPriv";
            this.lblErrTxPriv.Size = new System.Drawing.Size(49, 13);
            this.lblErrTxPriv.TabIndex = 19;
            this.lblErrTxPriv.Text = "0";
            this.lblErrTxPriv.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblErrTxHS2
            // 
            this.lblErrTxHS2.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblErrTxHS2.Location = new System.Drawing.Point(680, 32);
            this.lblErrTxHS2.Name = "lblErrTxHS2";
            this.lblErrTxHS2.Size = new System.Drawing.Size(49, 13);
            this.lblErrTxHS2.TabIndex = 18;
            this.lblErrTxHS2.Text = "0";
            this.lblErrTxHS2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblErrTxTotal
            // 
            this.lblErrTxTotal.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lblErrTxTotal.Location = new System.Drawing.Point(680, 113);
            this.lblErrTxTotal.Name = "lblErrTxTotal";
            this.lblErrTxTotal.Size = new System.Drawing.Size(49, 13);
            this.lblErrTxTotal.TabIndex = 17;
            this.lblErrTxTotal.Text = "0";
            this.lblErrTxTotal.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelHeaderErrTx
            // 
            this.labelHeaderErrTx.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.labelHeaderErrTx.AutoSize = true;
            this.labelHeaderErrTx.Location = new System.Drawing.Point(694, 14);
            this.labelHeaderErrTx.Name = "labelHeaderErrTx";
            this.labelHeaderErrTx.Size = new System.Drawing.Size(35, 13);
            this.labelHeaderErrTx.TabIndex = 16;
            this.labelHeaderErrTx.Text = "Tx Err";
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(737, 186);
            this.Controls.Add(this.labelHeaderErrTx);
            this.Controls.Add(this.lblErrTxTotal);
            this.Controls.Add(this.labelHeaderErrRx);
            this.Controls.Add(this.lblErrTxHS2);
            this.Controls.Add(this.lblErrRxTotal);
            this.Controls.Add(this.lblErrTxPriv);
            this.Controls.Add(this.lblErrRxHS2);
            this.Controls.Add(this.lblErrTxPSCM);
            this.Controls.Add(this.lblErrRxPriv);
            this.Controls.Add(this.lblErrTxHS1);
            this.Controls.Add(this.lblErrRxPSCM);
            this.Controls.Add(this.lblErrRxHS1);
            this.Controls.Add(this.lblFileName);
            this.Controls.Add(this.lblHeaderCount);
            this.Controls.Add(this.lblCountTotal);
            this.Controls.Add(this.lblCountHS2);
            this.Controls.Add(this.lblCountPriv);
            this.Controls.Add(this.lblCountPSCM);
            this.Controls.Add(this.lblCountHS1);
            this.Controls.Add(this.lblRateTotal);
            this.Controls.Add(this.lblRateHS2);
            this.Controls.Add(this.lblRatePriv);
            this.Controls.Add(this.lblRatePSCM);
            this.Controls.Add(this.lblRateHS1);
            this.Controls.Add(this.lblHeaderRate);
            this.Controls.Add(this.lblHeaderTx);
            this.Controls.Add(this.lblHeaderTotal);
            this.Controls.Add(this.lblHeaderHS2);
            this.Controls.Add(this.lblHeaderPriv);
            this.Controls.Add(this.lblHeaderPSCM);
            this.Controls.Add(this.lblHeaderHS1);
            this.Controls.Add(this.lblHeaderRx);
            this.Controls.Add(this.cbTxHS2);
            this.Controls.Add(this.cbTxPriv);
            this.Controls.Add(this.cbTxPSCM);
            this.Controls.Add(this.cbTxHS1);
            this.Controls.Add(this.cbRxHS2);
            this.Controls.Add(this.cbRxPriv);
            this.Controls.Add(this.cbRxPSCM);
            this.Controls.Add(this.cbRxHS1);
            this.Controls.Add(this.cbAutoRecord);
            this.Controls.Add(this.cbAutoSelect);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.listDevices);
            this.Controls.Add(this.btnRecord);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(618, 222);
            this.Name = "FormMain";
            this.Text = "Drive-By-Wire Logger v2.0";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Locks the three gated Tx boxes before the first state is set. setButtonsNoSelection
            // then keeps them tied to unlocked.
            cbTxHS2.Enabled = false;
            cbTxPSCM.Enabled = false;
            cbTxHS1.Enabled = false;
            // Starts in the most restrictive non-recording state until a file and a row exist.
            setButtonsNoSelection();
            refreshList(cbAutoSelect.Checked, true);
            // The list is filled once before the timer starts, so the first tick already has rows
            // to compare against.
            timerUsb.Enabled = true;
        }

        private void timerUsb_Tick(object sender, EventArgs e)
        {
            refreshList(cbAutoSelect.Checked, false);
            // Status is copied on every tick, so messages from setStatus show up within 200 ms.
            txtStatus.Text = device_thread_.getStatus();
            bool running = device_thread_.threadRunning();
            // Reading the flag also clears it, so when it is set the counter block runs for
            // exactly one extra tick after the thread stops and the labels get the final values.
            bool justFinished = device_thread_.getJustFinished();

            if(running || justFinished)
            {
                // Pair i covers channels 2i (Rx) and 2i+1 (Tx): 0 is HS2, 1 is PSCM, 2 is Priv and
                // 3 is HS1. This matches the bit order in getChannelBits.
                for (uint i = 0; i < 4; i++)
                {
                    Label lCount;
                    Label lRate;
                    Label lErrorRx;
                    Label lErrorTx;
                    switch (i)
                    {
                        case 0:
                            lCount = lblCountHS2;
                            lRate = lblRateHS2;
                            lErrorRx = lblErrRxHS2;
                            lErrorTx = lblErrTxHS2;
                            break;
                        case 1:
                            lCount = lblCountPSCM;
                            lRate = lblRatePSCM;
                            lErrorRx = lblErrRxPSCM;
                            lErrorTx = lblErrTxPSCM;
                            break;
                        case 2:
                            lCount = lblCountPriv;
                            lRate = lblRatePriv;
                            lErrorRx = lblErrRxPriv;
                            lErrorTx = lblErrTxPriv;
                            break;
                        case 3:
                            lCount = lblCountHS1;
                            lRate = lblRateHS1;
                            lErrorRx = lblErrRxHS1;
                            lErrorTx = lblErrTxHS1;
                            break;
                        default:
                            continue;
                    }

                    uint chan = i * 2;

                    // The count column shows Rx and Tx together. For example, channel 2 at 40 and
                    // channel 3 at 15 show 55 for PSCM.
                    uint count = device_thread_.getCount(chan + 1) + device_thread_.getCount(chan);
                    // Errors are split by direction: the even channel feeds the Rx error column
                    // and the odd channel feeds the Tx column.
                    uint errorRx = device_thread_.getError(chan);
                    uint errorTx = device_thread_.getError(chan + 1);

                    // Rates are refreshed only while the thread is alive, so the just-finished
                    // tick leaves the last measured rate on screen.
                    if (running)
                    {
                        // The count label still holds the previous tick's value, so it must be
                        // read before it is overwritten below. For example, 100 shown and 130 now
                        // gives (130 − 100) × 5 = 150 per second.
                        uint value = (count - Convert.ToUInt32(lCount.Text)) * 5;
                        String text = Convert.ToString(value);
                        // Text is assigned only when it differs, which avoids repainting unchanged
                        // labels five times a second.
                        if (lRate.Text != text)
                        {
                            lRate.Text = text;
                        }

                    }
                    {
                        String text = Convert.ToString(count);
                        if (lCount.Text != text)
                        {
                            lCount.Text = text;
                        }
                    }
                    {
                        String text = Convert.ToString(errorRx);
                        if (lErrorRx.Text != text)
                        {
                            lErrorRx.Text = text;
                        }
                    }
                    {
                        String text = Convert.ToString(errorTx);
                        if (lErrorTx.Text != text)
                        {
                            lErrorTx.Text = text;
                        }
                    }
                }
                {
                    // Totals come straight from DeviceThreads' own running sums rather than from
                    // adding the label values.
                    uint countTotal = device_thread_.getCountTotal();
                    uint errorRxTotal = device_thread_.getErrorTotalRx();
                    uint errorTxTotal = device_thread_.getErrorTotalTx();
                    if (running)
                    {
                        // Same rate rule as the per-pair rows: the difference from the previous
                        // tick's total label, times five ticks per second.
                        uint value = (countTotal - Convert.ToUInt32(lblCountTotal.Text)) * 5;
                        String text = Convert.ToString(value);
                        if (lblRateTotal.Text != text)
                        {
                            lblRateTotal.Text = text;
                        }
                    }
                    {
                        String text = Convert.ToString(countTotal);
                        if (lblCountTotal.Text != text)
                        {
                            lblCountTotal.Text = text;
                        }
                    }
                    {
                        String text = Convert.ToString(errorRxTotal);
                        if (lblErrRxTotal.Text != text)
                        {
                            lblErrRxTotal.Text = text;
                        }
                    }
                    {
                        String text = Convert.ToString(errorTxTotal);
                        if (lblErrTxTotal.Text != text)
                        {
                            lblErrTxTotal.Text = text;
                        }
                    }
                }

            }
            // Runs on every tick, whether or not the counter block ran, so the controls follow the
            // thread starting or ending without any event from it.
            setButtons();
        }

        /// <summary>
        /// Bit layout: even bits are Rx and odd bits are Tx, with HS2 at bits 0–1, PSCM at 2–3,
        /// Priv at 4–5 and HS1 at 6–7. For example, Rx HS2 plus Rx Priv gives 0x11. A result of 0
        /// means no channel is selected.
        /// </summary>
        private byte getChannelBits()
        {
            return (byte)
                ((cbTxHS1.Checked ? 0x80 : 0x00)
                | (cbRxHS1.Checked ? 0x40 : 0x00)
                | (cbTxPriv.Checked ? 0x20 : 0x00)
                | (cbRxPriv.Checked ? 0x10 : 0x00)
                | (cbTxPSCM.Checked ? 0x08 : 0x00)
                | (cbRxPSCM.Checked ? 0x04 : 0x00)
                | (cbTxHS2.Checked ? 0x02 : 0x00)
                | (cbRxHS2.Checked ? 0x01 : 0x00));
        }

        /// <summary>
        /// Browsing and channel choice stay open but Record is off, because a file, a row or a
        /// channel is still missing.
        /// </summary>
        private void setButtonsNoSelection()
        {
            btnBrowse.Enabled   = true;
            btnRecord.Enabled   = false;
            btnStop.Enabled     = false;
            cbRxHS2.Enabled     = true;
            cbTxHS2.Enabled     = unlocked;
            cbRxPSCM.Enabled    = true;
            cbTxPSCM.Enabled    = unlocked;
            cbRxPriv.Enabled    = true;
            cbTxPriv.Enabled    = true;
            cbRxHS1.Enabled     = true;
            cbTxHS1.Enabled     = unlocked;
            listDevices.Enabled = true;
        }

        /// <summary>
        /// Same as the no-selection state except that Record is enabled; setButtons picks this
        /// state only when every precondition holds.
        /// </summary>
        private void setButtonsReady()
        {
            btnBrowse.Enabled   = true;
            btnRecord.Enabled   = true;
            btnStop.Enabled     = false;
            cbRxHS2.Enabled     = true;
            cbTxHS2.Enabled     = unlocked;
            cbRxPSCM.Enabled    = true;
            cbTxPSCM.Enabled    = unlocked;
            cbRxPriv.Enabled    = true;
            cbTxPriv.Enabled    = true;
            cbRxHS1.Enabled     = true;
            cbTxHS1.Enabled     = unlocked;
            listDevices.Enabled = true;
        }

        /// <summary>
        /// While a thread runs, only Stop stays usable, so the file, device and channel mask cannot
        /// change under the recording.
        /// </summary>
        private void setButtonsRecording()
        {
            btnBrowse.Enabled   = false;
            btnRecord.Enabled   = false;
            btnStop.Enabled     = true;
            cbRxHS2.Enabled     = false;
            cbTxHS2.Enabled     = false;
            cbRxPSCM.Enabled    = false;
            cbTxPSCM.Enabled    = false;
            cbRxPriv.Enabled    = false;
            cbTxPriv.Enabled    = false;
            cbRxHS1.Enabled     = false;
            cbTxHS1.Enabled     = false;
            listDevices.Enabled = false;
        }

        /// <summary>
        /// Priority order: a live thread always wins. Otherwise Record needs a non-empty file name,
        /// a selected row with more than one column, and a non-zero channel mask. Any missing piece
        /// falls back to the no-selection state.
        /// </summary>
        private void setButtons()
        {
            if (device_thread_.threadRunning())
            {
                setButtonsRecording();
            }
            else if (saveFileDialog1.FileName.Length > 0)
            {
                if (listDevices.SelectedIndices.Count > 0)
                {                        
                    int selected_primary = listDevices.SelectedIndices[0];
                    // A row holding only its first column does not count as a usable device.
                    if (listDevices.Items[selected_primary].SubItems.Count > 1)
                    {
                        if (getChannelBits() != 0)
                        {
                            setButtonsReady();
                        }
                        else
                        {
                            setButtonsNoSelection();
                        }
                    }
                    else
                    {
                        setButtonsNoSelection();
                    }
                }
                else
                {
                    setButtonsNoSelection();
                }
            }
            else
            {
                setButtonsNoSelection();
            }
        }

        private void cb_CheckedChanged(object sender, EventArgs e)
        {
            setButtons();
        }

        /// <summary>
        /// Expects three colon-separated numbers, such as "1:12:3". In that example first is 1 and
        /// ir is 4, so the middle part is Substring(2, 2), which gives "12". The method returns 0
        /// when the second colon is missing or the first or last part is empty. Each part must fit
        /// in a byte, or Convert.ToByte throws.
        /// </summary>
        private uint locationFromString(String str)
        {
            {
                // A null string throws here. An empty middle part, as in "1::3", passes the check
                // below and reaches Convert.ToByte with "", which throws a FormatException.
                int first = str.IndexOf(":");

                int il = first + 1;
                int ir = str.IndexOf(":", il);

                // 0 < first rejects an empty first part. first < ir fails when ir is −1, meaning
                // there is no second colon. The last test rejects an empty last part.
                if (0 < first && first < ir && ir < str.Length - 1)
                {
                    return packBusLocation
                        (Convert.ToByte(str.Substring(0, first))
                        , Convert.ToByte(str.Substring(il, ir - first - 1))
                        , Convert.ToByte(str.Substring(ir + 1)));
                }
            }
            // Callers get 0 for any malformed text instead of an exception.
            return 0;
        }

        private void listDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The guard keeps the do-while from indexing an empty selection; with MultiSelect off,
            // the loop runs at most once.
            if(0 < listDevices.SelectedIndices.Count)
            {
                int i = 0;
                do
                {
                    refreshListItem(listDevices.Items, listDevices.SelectedIndices[i], false);
                    ++i;
                }
                while (i < listDevices.SelectedIndices.Count);
            }

            // A selection change can make the Record button usable or unusable, so the state is
            // re-derived right away.
            setButtons();
        }

        private void cbAutoSelect_CheckedChanged(object sender, EventArgs e)
        {
            // Serves both Auto checkboxes. Auto Record is usable only while Auto Select is
            // checked. Unchecking Auto Select disables Auto Record but leaves its check mark
            // unchanged.
            cbAutoRecord.Enabled = cbAutoSelect.Checked;
        }

        private void btnRecord_Click(object sender, EventArgs e)
        {
            if (listDevices.SelectedIndices.Count > 0)
            {
                int i = 0;
                do
                {
                    // Builds the same byte as getChannelBits, listed from the low bit upward.
                    byte bits = (byte)(
                          (cbRxHS2.Checked ? 0x01 : 0x00)
                        | (cbTxHS2.Checked ? 0x02 : 0x00)
                        | (cbRxPSCM.Checked ? 0x04 : 0x00)
                        | (cbTxPSCM.Checked ? 0x08 : 0x00)
                        | (cbRxPriv.Checked ? 0x10 : 0x00)
                        | (cbTxPriv.Checked ? 0x20 : 0x00)
                        | (cbRxHS1.Checked ? 0x40 : 0x00)
                        | (cbTxHS1.Checked ? 0x80 : 0x00)
                        );
                    if (bits != 0)
                    {
                        // Controls are locked before the thread starts. If startRecord returns
                        // false, the next tick's setButtons still derives the right state from
                        // threadRunning.
                        setButtonsRecording();
                        // The first column of the selected row is parsed as a bus location.
                        // startRecord ignores the call if a thread is already running. When it
                        // starts one, the count labels go back to zero with the counters, so the
                        // first tick's rate is measured from zero.
                        if (device_thread_.startRecord(locationFromString(listDevices.Items[listDevices.SelectedIndices[i]].SubItems[0].Text), saveFileDialog1.FileName, bits))
                        {
                            lblCountHS2.Text = "0";
                            lblCountPSCM.Text = "0";
                            lblCountPriv.Text = "0";
                            lblCountHS1.Text = "0";
                            lblCountTotal.Text = "0";
                        }
                    }
                    else
                    {
                        // setStatus drops the text while a thread runs, so this only appears when
                        // idle.
                        device_thread_.setStatus("No channels selected");
                    }
                    ++i;
                }
                while (i < listDevices.SelectedIndices.Count);
            }
            else
            {
                // Shown in txtStatus on the next tick.
                device_thread_.setStatus("No device selected");
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // Only sets the flag. The controls return to the ready state on a later tick, once
            // threadRunning reports the thread is no longer alive.
            device_thread_.threadRequestStop();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // The result is ignored. A chosen file is handled in the FileOk handler, and
            // cancelling leaves FileName as it was.
            saveFileDialog1.ShowDialog();
        }

        private void saveFileDialog1_FileOk(object sender, CancelEventArgs e)
        {
            // Once set, FileName is non-empty, which is the first thing setButtons checks before
            // it allows Record.
            lblFileName.Text = saveFileDialog1.FileName;
            setButtons();
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // Nested finally blocks make each later step run even when an earlier one throws. The
            // order is: stop requested and components disposed, then the form, then DeviceThreads.
            if (disposing)
            {
                try
                {
                    this.stopAndDisposeComponents();
                }
                finally
                {
                    try
                    {
                        base.Dispose(true);
                    }
                    finally
                    {
                        device_thread_.Dispose();
                    }
                }
            }
            else
            {
                // The finalizer path touches no managed members, including device_thread_.
                base.Dispose(false);
            }
        }


        private partial class DeviceThreads : IDisposable
        {
            /// <summary>
            /// Set by startRecord. threadRunning treats it as running only while the thread object
            /// is alive.
            /// </summary>
            private System.Threading.Thread thread_;
            /// <summary>
            /// Set by threadRequestStop and cleared by startRecord before each new thread starts.
            /// </summary>
            private bool stop_;
            /// <summary>
            /// Read-and-clear flag that gives the UI one final counter refresh. startRecord clears
            /// it before starting a new thread.
            /// </summary>
            private bool just_finished_;

            private uint count_total_;
            /// <summary>
            /// Per-channel frame counts: even indexes are Rx and odd are Tx, in pairs HS2, PSCM,
            /// Priv and HS1. While only incCount changes them, count_total_ equals their sum.
            /// </summary>
            private uint count_0_;
            private uint count_1_;
            private uint count_2_;
            private uint count_3_;
            private uint count_4_;
            private uint count_5_;
            private uint count_6_;
            private uint count_7_;

            private uint error_total_rx_;
            private uint error_total_tx_;
            /// <summary>
            /// Per-channel error counts, following the same even-Rx, odd-Tx numbering as the
            /// counts.
            /// </summary>
            private uint error_0_;
            private uint error_1_;
            private uint error_2_;
            private uint error_3_;
            private uint error_4_;
            private uint error_5_;
            private uint error_6_;
            private uint error_7_;

            private String status_;
            /// <summary>
            /// Location, file name and mask are stored before the thread starts, so it reads the
            /// values passed to startRecord.
            /// </summary>
            private uint location_;
            private String filename_;
            /// <summary>
            /// Uses the same bit layout as getChannelBits.
            /// </summary>
            private byte bits_;


            public DeviceThreads()
            {
                just_finished_ = false;
                status_ = "";
                location_ = 0;
                count_total_ = 0;
                count_0_ = 0;
                count_1_ = 0;
                count_2_ = 0;
                count_3_ = 0;
                count_4_ = 0;
                count_5_ = 0;
                count_6_ = 0;
                count_7_ = 0;
                error_total_rx_ = 0;
                error_total_tx_ = 0;
                error_0_ = 0;
                error_1_ = 0;
                error_2_ = 0;
                error_3_ = 0;
                error_4_ = 0;
                error_5_ = 0;
                error_6_ = 0;
                error_7_ = 0;
            }


            /// <summary>
            /// Each handle is set to null after release, so a second call does nothing.
            /// </summary>
            private void Cleanup()
            {
                if (file_ != null)
                {
                    file_.Dispose();
                    file_ = null;
                }
                if (device_ != null)
                {
                    device_.Close();
                    device_ = null;
                }
            }


            public bool getJustFinished()
            {
                bool value = just_finished_;
                just_finished_ = false;
                return value;
            }


            public void setStatus(String status)
            {
                // While recording, UI messages are dropped and status_ keeps its current text.
                if (!threadRunning())
                {
                    status_ = status;
                }
            }
            public String getStatus()
            {
                return status_;
            }
            public uint getLocation()
            {
                return location_;
            }
            public uint getCountTotal()
            {
                return count_total_;
            }
            public uint getErrorTotalRx()
            {
                return error_total_rx_;
            }
            public uint getErrorTotalTx()
            {
                return error_total_tx_;
            }
            /// <summary>
            /// Any channel above 7 returns 0 rather than throwing.
            /// </summary>
            public uint getCount(uint chan)
            {
                switch (chan)
                {
                    case 0:
                        return count_0_;
                    case 1:
                        return count_1_;
                    case 2:
                        return count_2_;
                    case 3:
                        return count_3_;
                    case 4:
                        return count_4_;
                    case 5:
                        return count_5_;
                    case 6:
                        return count_6_;
                    case 7:
                        return count_7_;
                    default:
                        return 0;
                }
            }
            public uint getError(uint chan)
            {
                switch (chan)
                {
                    case 0:
                        return error_0_;
                    case 1:
                        return error_1_;
                    case 2:
                        return error_2_;
                    case 3:
                        return error_3_;
                    case 4:
                        return error_4_;
                    case 5:
                        return error_5_;
                    case 6:
                        return error_6_;
                    case 7:
                        return error_7_;
                    default:
                        return 0;
                }
            }
            /// <summary>
            /// Replaces the mask without any check on whether a thread is running.
            /// </summary>
            public void setBits(byte bits)
            {
                bits_ = bits;
            }


            public bool threadRunning()
            {
                // Copies the field once, so the null check and IsAlive see the same Thread object.
                Thread thread = thread_;
                return (thread != null && thread.IsAlive);
            }

            public void threadRequestStop()
            {
                stop_ = true;
            }

            /// <summary>
            /// Returns false and changes nothing while a thread is alive. Otherwise it zeroes every
            /// counter and the status, then stores the parameters. Thread.Start is the last step,
            /// so the new thread never sees the previous session's values.
            /// </summary>
            public bool startRecord(uint location, String filename, byte bits)
            {
                if (!threadRunning())
                {
                    stop_ = false;
                    just_finished_ = false;
                    count_total_ = 0;
                    count_0_ = 0;
                    count_1_ = 0;
                    count_2_ = 0;
                    count_3_ = 0;
                    count_4_ = 0;
                    count_5_ = 0;
                    count_6_ = 0;
                    count_7_ = 0;
                    error_total_rx_ = 0;
                    error_total_tx_ = 0;
                    error_0_ = 0;
                    error_1_ = 0;
                    error_2_ = 0;
                    error_3_ = 0;
                    error_4_ = 0;
                    error_5_ = 0;
                    error_6_ = 0;
                    error_7_ = 0;
                    status_ = "";
                    location_ = location;
                    filename_ = filename;
                    bits_ = bits;
                    Thread thread = new Thread(new ThreadStart(threadRecord));
                    this.thread_ = thread;
                    thread.Start();

                    return true;
                }
                return false;
            }

            /// <summary>
            /// Channels 0–7 bump both their own count and the total; any other value is ignored.
            /// </summary>
            private void incCount(uint chan)
            {
                switch (chan)
                {
                    case 0:
                        count_total_++;
                        count_0_++;
                        break;
                    case 1:
                        count_total_++;
                        count_1_++;
                        break;
                    case 2:
                        count_total_++;
                        count_2_++;
                        break;
                    case 3:
                        count_total_++;
                        count_3_++;
                        break;
                    case 4:
                        count_total_++;
                        count_4_++;
                        break;
                    case 5:
                        count_total_++;
                        count_5_++;
                        break;
                    case 6:
                        count_total_++;
                        count_6_++;
                        break;
                    case 7:
                        count_total_++;
                        count_7_++;
                        break;
                }
            }
            /// <summary>
            /// chan must be the even base of a pair (0, 2, 4 or 6); odd or larger values are
            /// ignored. rx bumps the even counter and the Rx total, and tx bumps the odd one. For
            /// example, incError(2, true, true) adds one to error_2_, error_3_ and both totals.
            /// </summary>
            private void incError(uint chan, bool rx, bool tx)
            {
                switch (chan)
                {
                    case 0:
                        if (rx)
                        {
                            error_total_rx_++;
                            error_0_++;
                        }
                        if (tx)
                        {
                            error_total_tx_++;
                            error_1_++;
                        }
                        break;
                    case 2:
                        if (rx)
                        {
                            error_total_rx_++;
                            error_2_++;
                        }
                        if (tx)
                        {
                            error_total_tx_++;
                            error_3_++;
                        }
                        break;
                    case 4:
                        if (rx)
                        {
                            error_total_rx_++;
                            error_4_++;
                        }
                        if (tx)
                        {
                            error_total_tx_++;
                            error_5_++;
                        }
                        break;
                    case 6:
                        if (rx)
                        {
                            error_total_rx_++;
                            error_6_++;
                        }
                        if (tx)
                        {
                            error_total_tx_++;
                            error_7_++;
                        }
                        break;
                }
            }


            protected virtual void Dispose(bool disposing)
            {
            }

            /// <summary>
            /// Standard dispose pattern: it calls the virtual overload with true, then suppresses
            /// finalization.
            /// </summary>
            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
