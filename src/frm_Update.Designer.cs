namespace Substation_Simulator
{
    partial class frm_Update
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
            this.label1 = new System.Windows.Forms.Label();
            this.but_Cancel = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.lblTimer = new System.Windows.Forms.Label();
            this.lbl_State = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.lblDarsad = new System.Windows.Forms.Label();
            this.progressBar2 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("B Nazanin", 45F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(4, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(700, 95);
            this.label1.TabIndex = 0;
            this.label1.Text = "در حال بارگذاری. لطفا صبر کنید";
            // 
            // but_Cancel
            // 
            this.but_Cancel.Font = new System.Drawing.Font("B Nazanin", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.but_Cancel.ForeColor = System.Drawing.Color.White;
            this.but_Cancel.Location = new System.Drawing.Point(300, 106);
            this.but_Cancel.Name = "but_Cancel";
            this.but_Cancel.Size = new System.Drawing.Size(100, 50);
            this.but_Cancel.TabIndex = 1;
            this.but_Cancel.Tag = "";
            this.but_Cancel.Text = "انصراف";
            this.but_Cancel.UseVisualStyleBackColor = true;
            this.but_Cancel.Click += new System.EventHandler(this.but_Cancel_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // lblTimer
            // 
            this.lblTimer.AutoSize = true;
            this.lblTimer.Font = new System.Drawing.Font("B Nazanin", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.lblTimer.ForeColor = System.Drawing.Color.White;
            this.lblTimer.Location = new System.Drawing.Point(12, 135);
            this.lblTimer.Name = "lblTimer";
            this.lblTimer.Size = new System.Drawing.Size(62, 26);
            this.lblTimer.TabIndex = 2;
            this.lblTimer.Text = "Time: ";
            // 
            // lbl_State
            // 
            this.lbl_State.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.lbl_State.ForeColor = System.Drawing.Color.White;
            this.lbl_State.Location = new System.Drawing.Point(406, 135);
            this.lbl_State.Name = "lbl_State";
            this.lbl_State.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.lbl_State.Size = new System.Drawing.Size(283, 24);
            this.lbl_State.TabIndex = 3;
            this.lbl_State.Text = "برقراری ارتباط با سرور";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(0, 179);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(701, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 4;
            // 
            // timer2
            // 
            this.timer2.Enabled = true;
            this.timer2.Interval = 1000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // lblDarsad
            // 
            this.lblDarsad.BackColor = System.Drawing.Color.Transparent;
            this.lblDarsad.ForeColor = System.Drawing.Color.White;
            this.lblDarsad.Location = new System.Drawing.Point(300, 159);
            this.lblDarsad.Name = "lblDarsad";
            this.lblDarsad.Size = new System.Drawing.Size(100, 17);
            this.lblDarsad.TabIndex = 5;
            this.lblDarsad.Text = "0%";
            this.lblDarsad.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // progressBar2
            // 
            this.progressBar2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar2.Location = new System.Drawing.Point(0, 204);
            this.progressBar2.Maximum = 1;
            this.progressBar2.Name = "progressBar2";
            this.progressBar2.Size = new System.Drawing.Size(701, 23);
            this.progressBar2.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar2.TabIndex = 7;
            // 
            // frm_Update
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Silver;
            this.ClientSize = new System.Drawing.Size(701, 227);
            this.Controls.Add(this.progressBar2);
            this.Controls.Add(this.lblDarsad);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lbl_State);
            this.Controls.Add(this.lblTimer);
            this.Controls.Add(this.but_Cancel);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frm_Update";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frm_Update";
            this.Load += new System.EventHandler(this.frm_Update_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button but_Cancel;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label lblTimer;
        private System.Windows.Forms.Label lbl_State;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.Label lblDarsad;
        private System.Windows.Forms.ProgressBar progressBar2;
    }
}
