namespace RennoRen
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_gbChannel = new System.Windows.Forms.GroupBox();
            this.m_rbUSB = new System.Windows.Forms.RadioButton();
            this.m_rbGSM = new System.Windows.Forms.RadioButton();
            this.m_btRead = new System.Windows.Forms.Button();
            this.m_btGSM = new System.Windows.Forms.Button();
            this.m_btBalance = new System.Windows.Forms.Button();
            this.m_btScreenshot = new System.Windows.Forms.Button();
            this.m_btGraphs = new System.Windows.Forms.Button();
            this.m_btSensorGraph = new System.Windows.Forms.Button();
            this.m_nudSensor = new System.Windows.Forms.NumericUpDown();
            this.m_btConcat = new System.Windows.Forms.Button();
            this.m_btDelete = new System.Windows.Forms.Button();
            this.m_lbProcesses = new System.Windows.Forms.ListBox();
            this.m_lbBattery = new System.Windows.Forms.Label();
            this.m_grid = new SourceGrid.Grid();
            this.m_statusStrip = new System.Windows.Forms.StatusStrip();
            this.m_tsStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_tsVersionLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_tsProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.m_tsGSMLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_bgReadWorker = new System.ComponentModel.BackgroundWorker();
            this.m_gsmTimer = new System.Windows.Forms.Timer(this.components);
            this.m_gbChannel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_nudSensor)).BeginInit();
            this.m_statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_gbChannel
            // 
            this.m_gbChannel.Controls.Add(this.m_rbUSB);
            this.m_gbChannel.Controls.Add(this.m_rbGSM);
            this.m_gbChannel.Location = new System.Drawing.Point(8, 4);
            this.m_gbChannel.Name = "m_gbChannel";
            this.m_gbChannel.Size = new System.Drawing.Size(250, 45);
            this.m_gbChannel.TabIndex = 0;
            this.m_gbChannel.TabStop = false;
            this.m_gbChannel.Text = "Канал связи";
            // 
            // m_rbUSB
            // 
            this.m_rbUSB.AutoSize = true;
            this.m_rbUSB.Checked = true;
            this.m_rbUSB.Location = new System.Drawing.Point(12, 19);
            this.m_rbUSB.Name = "m_rbUSB";
            this.m_rbUSB.Size = new System.Drawing.Size(47, 17);
            this.m_rbUSB.TabIndex = 0;
            this.m_rbUSB.TabStop = true;
            this.m_rbUSB.Text = "USB";
            this.m_rbUSB.UseVisualStyleBackColor = true;
            // 
            // m_rbGSM
            // 
            this.m_rbGSM.AutoSize = true;
            this.m_rbGSM.Location = new System.Drawing.Point(100, 19);
            this.m_rbGSM.Name = "m_rbGSM";
            this.m_rbGSM.Size = new System.Drawing.Size(86, 17);
            this.m_rbGSM.TabIndex = 1;
            this.m_rbGSM.Text = "GSM модем";
            this.m_rbGSM.UseVisualStyleBackColor = true;
            // 
            // m_btRead
            // 
            this.m_btRead.Location = new System.Drawing.Point(8, 56);
            this.m_btRead.Name = "m_btRead";
            this.m_btRead.Size = new System.Drawing.Size(250, 28);
            this.m_btRead.TabIndex = 1;
            this.m_btRead.Text = "Считать данные";
            this.m_btRead.UseVisualStyleBackColor = true;
            this.m_btRead.Click += new System.EventHandler(this.m_btRead_Click);
            // 
            // m_btGSM
            // 
            this.m_btGSM.Location = new System.Drawing.Point(8, 88);
            this.m_btGSM.Name = "m_btGSM";
            this.m_btGSM.Size = new System.Drawing.Size(123, 28);
            this.m_btGSM.TabIndex = 2;
            this.m_btGSM.Text = "Подключить GSM";
            this.m_btGSM.UseVisualStyleBackColor = true;
            this.m_btGSM.Click += new System.EventHandler(this.m_btGSM_Click);
            // 
            // m_btBalance
            // 
            this.m_btBalance.Enabled = false;
            this.m_btBalance.Location = new System.Drawing.Point(135, 88);
            this.m_btBalance.Name = "m_btBalance";
            this.m_btBalance.Size = new System.Drawing.Size(123, 28);
            this.m_btBalance.TabIndex = 3;
            this.m_btBalance.Text = "Баланс";
            this.m_btBalance.UseVisualStyleBackColor = true;
            this.m_btBalance.Click += new System.EventHandler(this.m_btBalance_Click);
            // 
            // m_btScreenshot
            // 
            this.m_btScreenshot.Location = new System.Drawing.Point(8, 120);
            this.m_btScreenshot.Name = "m_btScreenshot";
            this.m_btScreenshot.Size = new System.Drawing.Size(250, 28);
            this.m_btScreenshot.TabIndex = 4;
            this.m_btScreenshot.Text = "Управление прибором";
            this.m_btScreenshot.UseVisualStyleBackColor = true;
            this.m_btScreenshot.Click += new System.EventHandler(this.m_btScreenshot_Click);
            // 
            // m_btGraphs
            // 
            this.m_btGraphs.Location = new System.Drawing.Point(8, 152);
            this.m_btGraphs.Name = "m_btGraphs";
            this.m_btGraphs.Size = new System.Drawing.Size(250, 28);
            this.m_btGraphs.TabIndex = 5;
            this.m_btGraphs.Text = "Графики";
            this.m_btGraphs.UseVisualStyleBackColor = true;
            this.m_btGraphs.Click += new System.EventHandler(this.m_btGraphs_Click);
            // 
            // m_btSensorGraph
            // 
            this.m_btSensorGraph.Location = new System.Drawing.Point(8, 184);
            this.m_btSensorGraph.Name = "m_btSensorGraph";
            this.m_btSensorGraph.Size = new System.Drawing.Size(180, 28);
            this.m_btSensorGraph.TabIndex = 6;
            this.m_btSensorGraph.Text = "График датчика";
            this.m_btSensorGraph.UseVisualStyleBackColor = true;
            this.m_btSensorGraph.Click += new System.EventHandler(this.m_btSensorGraph_Click);
            // 
            // m_nudSensor
            // 
            this.m_nudSensor.Location = new System.Drawing.Point(194, 188);
            this.m_nudSensor.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.m_nudSensor.Maximum = new decimal(new int[] { 1, 0, 0, 0 });
            this.m_nudSensor.Name = "m_nudSensor";
            this.m_nudSensor.Size = new System.Drawing.Size(64, 20);
            this.m_nudSensor.TabIndex = 7;
            this.m_nudSensor.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // m_btConcat
            // 
            this.m_btConcat.Location = new System.Drawing.Point(8, 216);
            this.m_btConcat.Name = "m_btConcat";
            this.m_btConcat.Size = new System.Drawing.Size(123, 28);
            this.m_btConcat.TabIndex = 8;
            this.m_btConcat.Text = "Склеить";
            this.m_btConcat.UseVisualStyleBackColor = true;
            this.m_btConcat.Click += new System.EventHandler(this.m_btConcat_Click);
            // 
            // m_btDelete
            // 
            this.m_btDelete.Location = new System.Drawing.Point(135, 216);
            this.m_btDelete.Name = "m_btDelete";
            this.m_btDelete.Size = new System.Drawing.Size(123, 28);
            this.m_btDelete.TabIndex = 9;
            this.m_btDelete.Text = "Удалить";
            this.m_btDelete.UseVisualStyleBackColor = true;
            this.m_btDelete.Click += new System.EventHandler(this.m_btDelete_Click);
            // 
            // m_lbProcesses
            // 
            this.m_lbProcesses.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_lbProcesses.FormattingEnabled = true;
            this.m_lbProcesses.HorizontalScrollbar = true;
            this.m_lbProcesses.Location = new System.Drawing.Point(8, 252);
            this.m_lbProcesses.Name = "m_lbProcesses";
            this.m_lbProcesses.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.m_lbProcesses.Size = new System.Drawing.Size(250, 212);
            this.m_lbProcesses.TabIndex = 10;
            this.m_lbProcesses.SelectedIndexChanged += new System.EventHandler(this.m_lbProcesses_SelectedIndexChanged);
            // 
            // m_lbBattery
            // 
            this.m_lbBattery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_lbBattery.Location = new System.Drawing.Point(8, 470);
            this.m_lbBattery.Name = "m_lbBattery";
            this.m_lbBattery.Size = new System.Drawing.Size(250, 60);
            this.m_lbBattery.TabIndex = 11;
            // 
            // m_grid
            // 
            this.m_grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_grid.Location = new System.Drawing.Point(266, 8);
            this.m_grid.Name = "m_grid";
            this.m_grid.Size = new System.Drawing.Size(626, 522);
            this.m_grid.TabIndex = 12;
            // 
            // m_statusStrip
            // 
            this.m_statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_tsStatusLabel,
            this.m_tsVersionLabel,
            this.m_tsProgressBar,
            this.m_tsGSMLabel});
            this.m_statusStrip.Location = new System.Drawing.Point(0, 538);
            this.m_statusStrip.Name = "m_statusStrip";
            this.m_statusStrip.Size = new System.Drawing.Size(900, 22);
            this.m_statusStrip.TabIndex = 13;
            // 
            // m_tsStatusLabel
            // 
            this.m_tsStatusLabel.Name = "m_tsStatusLabel";
            this.m_tsStatusLabel.Spring = true;
            this.m_tsStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_tsVersionLabel
            // 
            this.m_tsVersionLabel.Name = "m_tsVersionLabel";
            // 
            // m_tsProgressBar
            // 
            this.m_tsProgressBar.Name = "m_tsProgressBar";
            this.m_tsProgressBar.Size = new System.Drawing.Size(150, 16);
            // 
            // m_tsGSMLabel
            // 
            this.m_tsGSMLabel.Name = "m_tsGSMLabel";
            // 
            // m_bgReadWorker
            // 
            this.m_bgReadWorker.WorkerSupportsCancellation = true;
            this.m_bgReadWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.m_bgReadWorker_DoWork);
            this.m_bgReadWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.m_bgReadWorker_RunWorkerCompleted);
            // 
            // m_gsmTimer
            // 
            this.m_gsmTimer.Interval = 5000;
            this.m_gsmTimer.Tick += new System.EventHandler(this.m_gsmTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 560);
            this.Controls.Add(this.m_gbChannel);
            this.Controls.Add(this.m_btRead);
            this.Controls.Add(this.m_btGSM);
            this.Controls.Add(this.m_btBalance);
            this.Controls.Add(this.m_btScreenshot);
            this.Controls.Add(this.m_btGraphs);
            this.Controls.Add(this.m_btSensorGraph);
            this.Controls.Add(this.m_nudSensor);
            this.Controls.Add(this.m_btConcat);
            this.Controls.Add(this.m_btDelete);
            this.Controls.Add(this.m_lbProcesses);
            this.Controls.Add(this.m_lbBattery);
            this.Controls.Add(this.m_grid);
            this.Controls.Add(this.m_statusStrip);
            this.Name = "MainForm";
            this.Text = "Регистратор: данные измерений";
            this.m_gbChannel.ResumeLayout(false);
            this.m_gbChannel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_nudSensor)).EndInit();
            this.m_statusStrip.ResumeLayout(false);
            this.m_statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox m_gbChannel;
        private System.Windows.Forms.RadioButton m_rbUSB;
        private System.Windows.Forms.RadioButton m_rbGSM;
        private System.Windows.Forms.Button m_btRead;
        private System.Windows.Forms.Button m_btGSM;
        private System.Windows.Forms.Button m_btBalance;
        private System.Windows.Forms.Button m_btScreenshot;
        private System.Windows.Forms.Button m_btGraphs;
        private System.Windows.Forms.Button m_btSensorGraph;
        private System.Windows.Forms.NumericUpDown m_nudSensor;
        private System.Windows.Forms.Button m_btConcat;
        private System.Windows.Forms.Button m_btDelete;
        private System.Windows.Forms.ListBox m_lbProcesses;
        private System.Windows.Forms.Label m_lbBattery;
        private SourceGrid.Grid m_grid;
        private System.Windows.Forms.StatusStrip m_statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel m_tsStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel m_tsVersionLabel;
        private System.Windows.Forms.ToolStripProgressBar m_tsProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel m_tsGSMLabel;
        private System.ComponentModel.BackgroundWorker m_bgReadWorker;
        private System.Windows.Forms.Timer m_gsmTimer;
    }
}
