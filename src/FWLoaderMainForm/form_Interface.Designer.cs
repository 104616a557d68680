namespace FWLoaderMainForm
{
    partial class form_Interface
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
            this.CANUSB_radioButton = new System.Windows.Forms.RadioButton();
            this.Serial_radioButton = new System.Windows.Forms.RadioButton();
            this.Ethernet_TCP_radioButton = new System.Windows.Forms.RadioButton();
            this.Ethernet_RTU_radioButton = new System.Windows.Forms.RadioButton();
            this.ok_button = new System.Windows.Forms.Button();
            this.cancel_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // CANUSB_radioButton
            // 
            this.CANUSB_radioButton.AutoSize = true;
            this.CANUSB_radioButton.Location = new System.Drawing.Point(24, 20);
            this.CANUSB_radioButton.Name = "CANUSB_radioButton";
            this.CANUSB_radioButton.Size = new System.Drawing.Size(200, 17);
            this.CANUSB_radioButton.TabIndex = 0;
            this.CANUSB_radioButton.Text = "CANUSB adapter";
            this.CANUSB_radioButton.UseVisualStyleBackColor = true;
            // 
            // Serial_radioButton
            // 
            this.Serial_radioButton.AutoSize = true;
            this.Serial_radioButton.Location = new System.Drawing.Point(24, 46);
            this.Serial_radioButton.Name = "Serial_radioButton";
            this.Serial_radioButton.Size = new System.Drawing.Size(200, 17);
            this.Serial_radioButton.TabIndex = 1;
            this.Serial_radioButton.Text = "Serial port (RS422 / RS485)";
            this.Serial_radioButton.UseVisualStyleBackColor = true;
            // 
            // Ethernet_TCP_radioButton
            // 
            this.Ethernet_TCP_radioButton.AutoSize = true;
            this.Ethernet_TCP_radioButton.Location = new System.Drawing.Point(24, 72);
            this.Ethernet_TCP_radioButton.Name = "Ethernet_TCP_radioButton";
            this.Ethernet_TCP_radioButton.Size = new System.Drawing.Size(200, 17);
            this.Ethernet_TCP_radioButton.TabIndex = 2;
            this.Ethernet_TCP_radioButton.Text = "Ethernet (Modbus-TCP)";
            this.Ethernet_TCP_radioButton.UseVisualStyleBackColor = true;
            // 
            // Ethernet_RTU_radioButton
            // 
            this.Ethernet_RTU_radioButton.AutoSize = true;
            this.Ethernet_RTU_radioButton.Location = new System.Drawing.Point(24, 98);
            this.Ethernet_RTU_radioButton.Name = "Ethernet_RTU_radioButton";
            this.Ethernet_RTU_radioButton.Size = new System.Drawing.Size(200, 17);
            this.Ethernet_RTU_radioButton.TabIndex = 3;
            this.Ethernet_RTU_radioButton.Text = "Ethernet (ModBus-RTU over TCP)";
            this.Ethernet_RTU_radioButton.UseVisualStyleBackColor = true;
            // 
            // ok_button
            // 
            this.ok_button.Location = new System.Drawing.Point(40, 135);
            this.ok_button.Name = "ok_button";
            this.ok_button.Size = new System.Drawing.Size(75, 23);
            this.ok_button.TabIndex = 4;
            this.ok_button.Text = "OK";
            this.ok_button.UseVisualStyleBackColor = true;
            this.ok_button.Click += new System.EventHandler(this.ok_button_Click);
            // 
            // cancel_button
            // 
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_button.Location = new System.Drawing.Point(135, 135);
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.Size = new System.Drawing.Size(75, 23);
            this.cancel_button.TabIndex = 5;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.UseVisualStyleBackColor = true;
            // 
            // form_Interface
            // 
            this.AcceptButton = this.ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel_button;
            this.ClientSize = new System.Drawing.Size(250, 175);
            this.Controls.Add(this.cancel_button);
            this.Controls.Add(this.ok_button);
            this.Controls.Add(this.Ethernet_RTU_radioButton);
            this.Controls.Add(this.Ethernet_TCP_radioButton);
            this.Controls.Add(this.Serial_radioButton);
            this.Controls.Add(this.CANUSB_radioButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "form_Interface";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Interface Setting";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RadioButton CANUSB_radioButton;
        private System.Windows.Forms.RadioButton Serial_radioButton;
        private System.Windows.Forms.RadioButton Ethernet_TCP_radioButton;
        private System.Windows.Forms.RadioButton Ethernet_RTU_radioButton;
        private System.Windows.Forms.Button ok_button;
        private System.Windows.Forms.Button cancel_button;
    }
}
