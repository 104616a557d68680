namespace FWLoaderMainForm
{
    partial class Form_Catch_Boot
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Catch_Boot));
            this.capture_groupBox = new System.Windows.Forms.GroupBox();
            this.step_label = new System.Windows.Forms.Label();
            this.current_step_label = new System.Windows.Forms.Label();
            this.ask_each_checkBox = new System.Windows.Forms.CheckBox();
            this.process_capture_button = new System.Windows.Forms.Button();
            this.stop_catch_button = new System.Windows.Forms.Button();
            this.catch_boot_button = new System.Windows.Forms.Button();
            this.capture_groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // capture_groupBox
            // 
            this.capture_groupBox.Controls.Add(this.step_label);
            this.capture_groupBox.Controls.Add(this.current_step_label);
            this.capture_groupBox.Controls.Add(this.ask_each_checkBox);
            this.capture_groupBox.Controls.Add(this.process_capture_button);
            this.capture_groupBox.Controls.Add(this.stop_catch_button);
            this.capture_groupBox.Controls.Add(this.catch_boot_button);
            this.capture_groupBox.Location = new System.Drawing.Point(6, 4);
            this.capture_groupBox.Name = "capture_groupBox";
            this.capture_groupBox.Size = new System.Drawing.Size(490, 84);
            this.capture_groupBox.TabIndex = 68;
            this.capture_groupBox.TabStop = false;
            this.capture_groupBox.Text = "Capture boot menu";
            // 
            // step_label
            // 
            this.step_label.AutoSize = true;
            this.step_label.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.step_label.Location = new System.Drawing.Point(186, 52);
            this.step_label.Name = "step_label";
            this.step_label.Size = new System.Drawing.Size(52, 13);
            this.step_label.TabIndex = 70;
            this.step_label.Text = "-- Idle --";
            // 
            // current_step_label
            // 
            this.current_step_label.AutoSize = true;
            this.current_step_label.Location = new System.Drawing.Point(121, 52);
            this.current_step_label.Name = "current_step_label";
            this.current_step_label.Size = new System.Drawing.Size(67, 13);
            this.current_step_label.TabIndex = 69;
            this.current_step_label.Text = "Current step:";
            // 
            // ask_each_checkBox
            // 
            this.ask_each_checkBox.AutoSize = true;
            this.ask_each_checkBox.Location = new System.Drawing.Point(127, 19);
            this.ask_each_checkBox.Name = "ask_each_checkBox";
            this.ask_each_checkBox.Size = new System.Drawing.Size(92, 17);
            this.ask_each_checkBox.TabIndex = 68;
            this.ask_each_checkBox.Text = "Ask each one";
            this.ask_each_checkBox.UseVisualStyleBackColor = true;
            // 
            // process_capture_button
            // 
            this.process_capture_button.Enabled = false;
            this.process_capture_button.Location = new System.Drawing.Point(218, 15);
            this.process_capture_button.Name = "process_capture_button";
            this.process_capture_button.Size = new System.Drawing.Size(95, 23);
            this.process_capture_button.TabIndex = 67;
            this.process_capture_button.Text = "Process Capture";
            this.process_capture_button.UseVisualStyleBackColor = true;
            this.process_capture_button.Click += new System.EventHandler(this.process_capture_button_Click);
            // 
            // stop_catch_button
            // 
            this.stop_catch_button.Enabled = false;
            this.stop_catch_button.Location = new System.Drawing.Point(9, 52);
            this.stop_catch_button.Name = "stop_catch_button";
            this.stop_catch_button.Size = new System.Drawing.Size(75, 23);
            this.stop_catch_button.TabIndex = 65;
            this.stop_catch_button.Text = "Stop Catch ";
            this.stop_catch_button.UseVisualStyleBackColor = true;
            this.stop_catch_button.Click += new System.EventHandler(this.stop_catch_button_Click);
            // 
            // catch_boot_button
            // 
            this.catch_boot_button.Location = new System.Drawing.Point(9, 18);
            this.catch_boot_button.Name = "catch_boot_button";
            this.catch_boot_button.Size = new System.Drawing.Size(75, 23);
            this.catch_boot_button.TabIndex = 64;
            this.catch_boot_button.Text = "Catch Boot ";
            this.catch_boot_button.UseVisualStyleBackColor = true;
            this.catch_boot_button.Click += new System.EventHandler(this.catch_boot_button_Click);
            // 
            // Form_Catch_Boot
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(508, 97);
            this.Controls.Add(this.capture_groupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form_Catch_Boot";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Catch Boot Devices";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_Catch_Boot_FormClosing);
            this.capture_groupBox.ResumeLayout(false);
            this.capture_groupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox capture_groupBox;
        private System.Windows.Forms.Label step_label;
        private System.Windows.Forms.Label current_step_label;
        private System.Windows.Forms.CheckBox ask_each_checkBox;
        private System.Windows.Forms.Button process_capture_button;
        private System.Windows.Forms.Button stop_catch_button;
        private System.Windows.Forms.Button catch_boot_button;

    }
}
