namespace BrineVel
{
    partial class MultiGraphForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiGraphForm));
            this.m_comboBox = new System.Windows.Forms.ComboBox();
            this.m_btProps = new System.Windows.Forms.Button();
            this.m_zedGraph = new ZedGraph.ZedGraphControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_statusStrip = new System.Windows.Forms.StatusStrip();
            this.m_toolStripTimeLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_toolStripDataLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.m_statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_comboBox
            // 
            this.m_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBox.FormattingEnabled = true;
            this.m_comboBox.Location = new System.Drawing.Point(14, 12);
            this.m_comboBox.Name = "m_comboBox";
            this.m_comboBox.Size = new System.Drawing.Size(197, 21);
            this.m_comboBox.TabIndex = 0;
            this.m_comboBox.SelectedIndexChanged += new System.EventHandler(this.m_comboBox_SelectedIndexChanged);
            // 
            // m_btProps
            // 
            this.m_btProps.Location = new System.Drawing.Point(238, 10);
            this.m_btProps.Name = "m_btProps";
            this.m_btProps.Size = new System.Drawing.Size(97, 22);
            this.m_btProps.TabIndex = 1;
            this.m_btProps.Text = "Свойства";
            this.m_btProps.UseVisualStyleBackColor = true;
            this.m_btProps.Click += new System.EventHandler(this.m_btProps_Click);
            // 
            // m_zedGraph
            // 
            this.m_zedGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_zedGraph.Location = new System.Drawing.Point(0, 0);
            this.m_zedGraph.Name = "m_zedGraph";
            this.m_zedGraph.ScrollGrace = 0D;
            this.m_zedGraph.ScrollMaxX = 0D;
            this.m_zedGraph.ScrollMaxY = 0D;
            this.m_zedGraph.ScrollMaxY2 = 0D;
            this.m_zedGraph.ScrollMinX = 0D;
            this.m_zedGraph.ScrollMinY = 0D;
            this.m_zedGraph.ScrollMinY2 = 0D;
            this.m_zedGraph.Size = new System.Drawing.Size(842, 457);
            this.m_zedGraph.TabIndex = 2;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_btProps);
            this.panel1.Controls.Add(this.m_comboBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(842, 44);
            this.panel1.TabIndex = 3;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.m_zedGraph);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 44);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(842, 457);
            this.panel2.TabIndex = 4;
            // 
            // m_statusStrip
            // 
            this.m_statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripDataLabel,
            this.m_toolStripTimeLabel});
            this.m_statusStrip.Location = new System.Drawing.Point(0, 479);
            this.m_statusStrip.Name = "m_statusStrip";
            this.m_statusStrip.Size = new System.Drawing.Size(842, 22);
            this.m_statusStrip.TabIndex = 5;
            this.m_statusStrip.Text = "statusStrip1";
            // 
            // m_toolStripTimeLabel
            // 
            this.m_toolStripTimeLabel.Name = "m_toolStripTimeLabel";
            this.m_toolStripTimeLabel.Size = new System.Drawing.Size(398, 17);
            this.m_toolStripTimeLabel.Spring = true;
            this.m_toolStripTimeLabel.Text = "Время:";
            this.m_toolStripTimeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_toolStripDataLabel
            // 
            this.m_toolStripDataLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_toolStripDataLabel.Name = "m_toolStripDataLabel";
            this.m_toolStripDataLabel.Size = new System.Drawing.Size(398, 17);
            this.m_toolStripDataLabel.Spring = true;
            this.m_toolStripDataLabel.Text = "Дата:";
            this.m_toolStripDataLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MultiGraphForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(842, 501);
            this.Controls.Add(this.m_statusStrip);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MultiGraphForm";
            this.Text = "MultiGraphForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MultiGraphForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.m_statusStrip.ResumeLayout(false);
            this.m_statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox m_comboBox;
        private System.Windows.Forms.Button m_btProps;
        private ZedGraph.ZedGraphControl m_zedGraph;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.StatusStrip m_statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel m_toolStripTimeLabel;
        private System.Windows.Forms.ToolStripStatusLabel m_toolStripDataLabel;
    }
}
