namespace RennoRen
{
    partial class GraphForm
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
            this.m_zedGraph = new ZedGraph.ZedGraphControl();
            this.SuspendLayout();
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
            this.m_zedGraph.Size = new System.Drawing.Size(784, 461);
            this.m_zedGraph.TabIndex = 0;
            // 
            // GraphForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 461);
            this.Controls.Add(this.m_zedGraph);
            this.Name = "GraphForm";
            this.Text = "GraphForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.GraphForm_FormClosing);
            this.ResumeLayout(false);
        }

        private ZedGraph.ZedGraphControl m_zedGraph;
    }
}
