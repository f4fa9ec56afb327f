namespace BrineVel
{
    partial class DotForm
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
            this.m_lbSymbols = new System.Windows.Forms.ListBox();
            this.m_btOk = new System.Windows.Forms.Button();
            this.m_btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_lbSymbols
            // 
            this.m_lbSymbols.FormattingEnabled = true;
            this.m_lbSymbols.Location = new System.Drawing.Point(12, 12);
            this.m_lbSymbols.Name = "m_lbSymbols";
            this.m_lbSymbols.Size = new System.Drawing.Size(176, 160);
            this.m_lbSymbols.TabIndex = 0;
            this.m_lbSymbols.SelectedIndexChanged += new System.EventHandler(this.m_lbSymbols_SelectedIndexChanged);
            // 
            // m_btOk
            // 
            this.m_btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btOk.Enabled = false;
            this.m_btOk.Location = new System.Drawing.Point(12, 182);
            this.m_btOk.Name = "m_btOk";
            this.m_btOk.Size = new System.Drawing.Size(85, 25);
            this.m_btOk.TabIndex = 1;
            this.m_btOk.Text = "OK";
            this.m_btOk.UseVisualStyleBackColor = true;
            // 
            // m_btCancel
            // 
            this.m_btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btCancel.Location = new System.Drawing.Point(103, 182);
            this.m_btCancel.Name = "m_btCancel";
            this.m_btCancel.Size = new System.Drawing.Size(85, 25);
            this.m_btCancel.TabIndex = 2;
            this.m_btCancel.Text = "Отмена";
            this.m_btCancel.UseVisualStyleBackColor = true;
            // 
            // DotForm
            // 
            this.AcceptButton = this.m_btOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.ClientSize = new System.Drawing.Size(200, 219);
            this.Controls.Add(this.m_btCancel);
            this.Controls.Add(this.m_btOk);
            this.Controls.Add(this.m_lbSymbols);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DotForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Форма точек";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListBox m_lbSymbols;
        private System.Windows.Forms.Button m_btOk;
        private System.Windows.Forms.Button m_btCancel;
    }
}
