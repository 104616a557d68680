namespace FWLoaderMainForm
{
    partial class form_write_serial_module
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
            this.Serial_textBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.New_ASD_Device_ID_textBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.VOUT_comboBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.VIN_comboBox = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.HW_ID_comboBox = new System.Windows.Forms.ComboBox();
            this.ok_button = new System.Windows.Forms.Button();
            this.cancel_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Serial Number";
            // 
            // Serial_textBox
            // 
            this.Serial_textBox.Location = new System.Drawing.Point(130, 20);
            this.Serial_textBox.Name = "Serial_textBox";
            this.Serial_textBox.Size = new System.Drawing.Size(121, 20);
            this.Serial_textBox.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(20, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(90, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Device ID";
            // 
            // New_ASD_Device_ID_textBox
            // 
            this.New_ASD_Device_ID_textBox.Location = new System.Drawing.Point(130, 47);
            this.New_ASD_Device_ID_textBox.Name = "New_ASD_Device_ID_textBox";
            this.New_ASD_Device_ID_textBox.Size = new System.Drawing.Size(121, 20);
            this.New_ASD_Device_ID_textBox.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(20, 77);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(90, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Vout";
            // 
            // VOUT_comboBox
            // 
            this.VOUT_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.VOUT_comboBox.FormattingEnabled = true;
            this.VOUT_comboBox.Location = new System.Drawing.Point(130, 74);
            this.VOUT_comboBox.Name = "VOUT_comboBox";
            this.VOUT_comboBox.Size = new System.Drawing.Size(121, 21);
            this.VOUT_comboBox.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(20, 104);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(90, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Vin";
            // 
            // VIN_comboBox
            // 
            this.VIN_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.VIN_comboBox.FormattingEnabled = true;
            this.VIN_comboBox.Location = new System.Drawing.Point(130, 101);
            this.VIN_comboBox.Name = "VIN_comboBox";
            this.VIN_comboBox.Size = new System.Drawing.Size(121, 21);
            this.VIN_comboBox.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(20, 131);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(90, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Hardware";
            // 
            // HW_ID_comboBox
            // 
            this.HW_ID_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.HW_ID_comboBox.FormattingEnabled = true;
            this.HW_ID_comboBox.Location = new System.Drawing.Point(130, 128);
            this.HW_ID_comboBox.Name = "HW_ID_comboBox";
            this.HW_ID_comboBox.Size = new System.Drawing.Size(121, 21);
            this.HW_ID_comboBox.TabIndex = 9;
            // 
            // ok_button
            // 
            this.ok_button.Location = new System.Drawing.Point(55, 168);
            this.ok_button.Name = "ok_button";
            this.ok_button.Size = new System.Drawing.Size(75, 23);
            this.ok_button.TabIndex = 10;
            this.ok_button.Text = "OK";
            this.ok_button.UseVisualStyleBackColor = true;
            this.ok_button.Click += new System.EventHandler(this.ok_button_Click);
            // 
            // cancel_button
            // 
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_button.Location = new System.Drawing.Point(150, 168);
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.Size = new System.Drawing.Size(75, 23);
            this.cancel_button.TabIndex = 11;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.UseVisualStyleBackColor = true;
            // 
            // form_write_serial_module
            // 
            this.AcceptButton = this.ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel_button;
            this.ClientSize = new System.Drawing.Size(280, 208);
            this.Controls.Add(this.cancel_button);
            this.Controls.Add(this.ok_button);
            this.Controls.Add(this.HW_ID_comboBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.VIN_comboBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.VOUT_comboBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.New_ASD_Device_ID_textBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.Serial_textBox);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "form_write_serial_module";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Module Serial Number and Device ID";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox Serial_textBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox New_ASD_Device_ID_textBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox VOUT_comboBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox VIN_comboBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox HW_ID_comboBox;
        private System.Windows.Forms.Button ok_button;
        private System.Windows.Forms.Button cancel_button;
    }
}
