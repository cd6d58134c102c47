namespace BraviNo.CS.CyvaTor.Display.Forms
{
    partial class NetShForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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
            this.label1 = new System.Windows.Forms.Label();
            this.cbHttpAction = new System.Windows.Forms.ComboBox();
            this.cbHttpSubAction = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.textBox1);
            this.mainPanel.Controls.Add(this.cbHttpSubAction);
            this.mainPanel.Controls.Add(this.cbHttpAction);
            this.mainPanel.Controls.Add(this.label1);
            this.mainPanel.Size = new System.Drawing.Size(589, 53);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(13, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "netsh http ";
            // 
            // cbHttpAction
            // 
            this.cbHttpAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHttpAction.FormattingEnabled = true;
            this.cbHttpAction.Items.AddRange(new object[] {
            "add",
            "show",
            "delete"});
            this.cbHttpAction.Location = new System.Drawing.Point(86, 20);
            this.cbHttpAction.Name = "cbHttpAction";
            this.cbHttpAction.Size = new System.Drawing.Size(62, 21);
            this.cbHttpAction.TabIndex = 1;
            this.cbHttpAction.SelectedIndexChanged += new System.EventHandler(this.cbHttpAction_SelectedIndexChanged);
            // 
            // cbHttpSubAction
            // 
            this.cbHttpSubAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHttpSubAction.FormattingEnabled = true;
            this.cbHttpSubAction.Location = new System.Drawing.Point(154, 20);
            this.cbHttpSubAction.Name = "cbHttpSubAction";
            this.cbHttpSubAction.Size = new System.Drawing.Size(96, 21);
            this.cbHttpSubAction.TabIndex = 2;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.ForeColor = System.Drawing.Color.Silver;
            this.textBox1.Location = new System.Drawing.Point(256, 20);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(321, 21);
            this.textBox1.TabIndex = 3;
            this.textBox1.Text = "url=http://+:54321/MyService user=Domain\\Username";
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // NetShForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(589, 92);
            this.Name = "NetShForm";
            this.Text = "Execute netsh command";
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ComboBox cbHttpAction;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbHttpSubAction;
        private System.Windows.Forms.TextBox textBox1;
    }
}
