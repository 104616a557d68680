namespace FWLoaderMainForm
{
    partial class Form_Projects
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
            this.checkedListBoxProjects = new System.Windows.Forms.CheckedListBox();
            this.get_project_button = new System.Windows.Forms.Button();
            this.del_project_button = new System.Windows.Forms.Button();
            this.update_project_button = new System.Windows.Forms.Button();
            this.create_project_button = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.exit_project_button = new System.Windows.Forms.Button();
            this.import_project_button = new System.Windows.Forms.Button();
            this.export_project_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // checkedListBoxProjects
            // 
            this.checkedListBoxProjects.FormattingEnabled = true;
            this.checkedListBoxProjects.Location = new System.Drawing.Point(28, 51);
            this.checkedListBoxProjects.Name = "checkedListBoxProjects";
            this.checkedListBoxProjects.Size = new System.Drawing.Size(248, 184);
            this.checkedListBoxProjects.TabIndex = 0;
            this.checkedListBoxProjects.SelectedIndexChanged += new System.EventHandler(this.checkedListBoxProjects_SelectedIndexChanged);
            // 
            // get_project_button
            // 
            this.get_project_button.Location = new System.Drawing.Point(320, 51);
            this.get_project_button.Name = "get_project_button";
            this.get_project_button.Size = new System.Drawing.Size(105, 23);
            this.get_project_button.TabIndex = 1;
            this.get_project_button.Text = "Get Project";
            this.get_project_button.UseVisualStyleBackColor = true;
            this.get_project_button.Click += new System.EventHandler(this.get_project_button_Click);
            // 
            // del_project_button
            // 
            this.del_project_button.Location = new System.Drawing.Point(320, 179);
            this.del_project_button.Name = "del_project_button";
            this.del_project_button.Size = new System.Drawing.Size(105, 23);
            this.del_project_button.TabIndex = 2;
            this.del_project_button.Text = "Delete Project";
            this.del_project_button.UseVisualStyleBackColor = true;
            this.del_project_button.Click += new System.EventHandler(this.del_project_button_Click);
            // 
            // update_project_button
            // 
            this.update_project_button.Location = new System.Drawing.Point(320, 212);
            this.update_project_button.Name = "update_project_button";
            this.update_project_button.Size = new System.Drawing.Size(105, 23);
            this.update_project_button.TabIndex = 3;
            this.update_project_button.Text = "Update Project";
            this.update_project_button.UseVisualStyleBackColor = true;
            this.update_project_button.Click += new System.EventHandler(this.update_project_button_Click);
            // 
            // create_project_button
            // 
            this.create_project_button.Location = new System.Drawing.Point(320, 146);
            this.create_project_button.Name = "create_project_button";
            this.create_project_button.Size = new System.Drawing.Size(105, 23);
            this.create_project_button.TabIndex = 4;
            this.create_project_button.Text = "Create Project";
            this.create_project_button.UseVisualStyleBackColor = false;
            this.create_project_button.Click += new System.EventHandler(this.create_project_button_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(82, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Current Projects";
            // 
            // exit_project_button
            // 
            this.exit_project_button.Location = new System.Drawing.Point(323, 280);
            this.exit_project_button.Name = "exit_project_button";
            this.exit_project_button.Size = new System.Drawing.Size(102, 23);
            this.exit_project_button.TabIndex = 6;
            this.exit_project_button.Text = "Exit";
            this.exit_project_button.UseVisualStyleBackColor = true;
            this.exit_project_button.Click += new System.EventHandler(this.exit_project_button_Click);
            // 
            // import_project_button
            // 
            this.import_project_button.Location = new System.Drawing.Point(171, 255);
            this.import_project_button.Name = "import_project_button";
            this.import_project_button.Size = new System.Drawing.Size(105, 23);
            this.import_project_button.TabIndex = 7;
            this.import_project_button.Text = "Import Projects";
            this.import_project_button.UseVisualStyleBackColor = true;
            this.import_project_button.Visible = false;
            this.import_project_button.Click += new System.EventHandler(this.import_project_button_Click);
            // 
            // export_project_button
            // 
            this.export_project_button.Location = new System.Drawing.Point(28, 255);
            this.export_project_button.Name = "export_project_button";
            this.export_project_button.Size = new System.Drawing.Size(105, 23);
            this.export_project_button.TabIndex = 8;
            this.export_project_button.Text = "Export Projects";
            this.export_project_button.UseVisualStyleBackColor = true;
            this.export_project_button.Visible = false;
            this.export_project_button.Click += new System.EventHandler(this.export_project_button_Click);
            // 
            // Form_Projects
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(470, 327);
            this.Controls.Add(this.export_project_button);
            this.Controls.Add(this.import_project_button);
            this.Controls.Add(this.exit_project_button);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.create_project_button);
            this.Controls.Add(this.update_project_button);
            this.Controls.Add(this.del_project_button);
            this.Controls.Add(this.get_project_button);
            this.Controls.Add(this.checkedListBoxProjects);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_Projects";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage Projects";
            this.Load += new System.EventHandler(this.Form_Projects_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.CheckedListBox checkedListBoxProjects;
        private System.Windows.Forms.Button get_project_button;
        private System.Windows.Forms.Button del_project_button;
        private System.Windows.Forms.Button update_project_button;
        private System.Windows.Forms.Button create_project_button;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button exit_project_button;
        private System.Windows.Forms.Button import_project_button;
        private System.Windows.Forms.Button export_project_button;
    }
}
