namespace FWLoaderMainForm
{
  partial class MainForm
  {
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.Start_Manual_Uploading_button = new System.Windows.Forms.Button();
      this.source = new System.Windows.Forms.TextBox();
      this.Load_File_button = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.fileName = new System.Windows.Forms.TextBox();
      this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
      this.Serial_textBox = new System.Windows.Forms.TextBox();
      this.GetDeviceSerial_button = new System.Windows.Forms.Button();
      this.Write_New_Serial_button = new System.Windows.Forms.Button();
      this.save_screen_button = new System.Windows.Forms.Button();
      this.Manual_Update_groupBox = new System.Windows.Forms.GroupBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.restore_constants_button = new System.Windows.Forms.Button();
      this.backup_constants_button = new System.Windows.Forms.Button();
      this.step3_button = new System.Windows.Forms.Button();
      this.step2_button = new System.Windows.Forms.Button();
      this.master_module_groupBox = new System.Windows.Forms.GroupBox();
      this.Module_radioButton = new System.Windows.Forms.RadioButton();
      this.Master_radioButton = new System.Windows.Forms.RadioButton();
      this.device_range_groupBox = new System.Windows.Forms.GroupBox();
      this.label16 = new System.Windows.Forms.Label();
      this.label14 = new System.Windows.Forms.Label();
      this.EndCAN_IDtextBox = new System.Windows.Forms.TextBox();
      this.InitCAN_IDtextBox = new System.Windows.Forms.TextBox();
      this.Slave_Modbus_Addr_groupBox = new System.Windows.Forms.GroupBox();
      this.textBox_ModBus_ID = new System.Windows.Forms.TextBox();
      this.Advanced_Tools_groupBox = new System.Windows.Forms.GroupBox();
      this.File_groupBox = new System.Windows.Forms.GroupBox();
      this.get_public_calibration_button = new System.Windows.Forms.Button();
      this.generate_file_button = new System.Windows.Forms.Button();
      this.choose_database_checkBox = new System.Windows.Forms.CheckBox();
      this.Local_serial_id_groupBox = new System.Windows.Forms.GroupBox();
      this.Serial_label = new System.Windows.Forms.Label();
      this.DeviceID_label = new System.Windows.Forms.Label();
      this.Create_Device_ID_button = new System.Windows.Forms.Button();
      this.DeviceID_texBox = new System.Windows.Forms.TextBox();
      this.label17 = new System.Windows.Forms.Label();
      this.Local_CAN_ID_textBox = new System.Windows.Forms.TextBox();
      this.Check_Status_groupBox = new System.Windows.Forms.GroupBox();
      this.button_status = new System.Windows.Forms.Button();
      this.checkBox_new_hwdID = new System.Windows.Forms.CheckBox();
      this.Update_Modules = new System.Windows.Forms.Button();
      this.Update_Master = new System.Windows.Forms.Button();
      this.Auto_Update_groupBox = new System.Windows.Forms.GroupBox();
      this.current_sn_label = new System.Windows.Forms.Label();
      this.Last_Versions_groupBox = new System.Windows.Forms.GroupBox();
      this.Version_ModuleDefault_textBox = new System.Windows.Forms.TextBox();
      this.Version_MasterDefault_textBox = new System.Windows.Forms.TextBox();
      this.allow_all_vesions_checkBox = new System.Windows.Forms.CheckBox();
      this.label3 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.Version_Module_textBox = new System.Windows.Forms.TextBox();
      this.Version_Master_textBox = new System.Windows.Forms.TextBox();
      this.update_HW_constants_checkBox = new System.Windows.Forms.CheckBox();
      this.Erase_FDR_checkBox = new System.Windows.Forms.CheckBox();
      this.Include_in_update_groupBox = new System.Windows.Forms.GroupBox();
      this.File_Info_groupBox = new System.Windows.Forms.GroupBox();
      this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
      this.menuStrip1 = new System.Windows.Forms.MenuStrip();
      this.advancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.showAdvancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.interfaceSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.manageProjectsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.catchBootMenuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.Clear_Log_button = new System.Windows.Forms.Button();
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.toolStripStatus_Op_Label = new System.Windows.Forms.ToolStripStatusLabel();
      this.toolStripStatus_ID_Label = new System.Windows.Forms.ToolStripStatusLabel();
      this.toolStripStatus_SN_Label = new System.Windows.Forms.ToolStripStatusLabel();
      this.toolStripStatus_DeviceOfTotal_Label = new System.Windows.Forms.ToolStripStatusLabel();
      this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
      this.toolStripStatus_Percent_Label = new System.Windows.Forms.ToolStripStatusLabel();
      this.disconnect_button = new System.Windows.Forms.Button();
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.LoopUnit_Test_button = new System.Windows.Forms.Button();
      this.exit_button = new System.Windows.Forms.Button();
      this.Manual_Update_groupBox.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.master_module_groupBox.SuspendLayout();
      this.device_range_groupBox.SuspendLayout();
      this.Slave_Modbus_Addr_groupBox.SuspendLayout();
      this.Advanced_Tools_groupBox.SuspendLayout();
      this.File_groupBox.SuspendLayout();
      this.Local_serial_id_groupBox.SuspendLayout();
      this.Check_Status_groupBox.SuspendLayout();
      this.Auto_Update_groupBox.SuspendLayout();
      this.Last_Versions_groupBox.SuspendLayout();
      this.Include_in_update_groupBox.SuspendLayout();
      this.File_Info_groupBox.SuspendLayout();
      this.menuStrip1.SuspendLayout();
      this.statusStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // Start_Manual_Uploading_button
      // 
      this.Start_Manual_Uploading_button.Location = new System.Drawing.Point(89, 18);
      this.Start_Manual_Uploading_button.Name = "Start_Manual_Uploading_button";
      this.Start_Manual_Uploading_button.Size = new System.Drawing.Size(69, 34);
      this.Start_Manual_Uploading_button.TabIndex = 2;
      this.Start_Manual_Uploading_button.Text = "Step 1 Firmware";
      this.Start_Manual_Uploading_button.UseVisualStyleBackColor = true;
      this.Start_Manual_Uploading_button.Click += new System.EventHandler(this.Start_Manual_Uploading_button_Click);
      // 
      // source
      // 
      this.source.BackColor = System.Drawing.SystemColors.InfoText;
      this.source.ForeColor = System.Drawing.Color.LightGreen;
      this.source.Location = new System.Drawing.Point(19, 45);
      this.source.Multiline = true;
      this.source.Name = "source";
      this.source.ReadOnly = true;
      this.source.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.source.Size = new System.Drawing.Size(606, 283);
      this.source.TabIndex = 5;
      this.source.TextChanged += new System.EventHandler(this.source_TextChanged);
      // 
      // Load_File_button
      // 
      this.Load_File_button.Location = new System.Drawing.Point(9, 18);
      this.Load_File_button.Name = "Load_File_button";
      this.Load_File_button.Size = new System.Drawing.Size(69, 34);
      this.Load_File_button.TabIndex = 1;
      this.Load_File_button.Text = "Load File ";
      this.Load_File_button.UseVisualStyleBackColor = true;
      this.Load_File_button.Click += new System.EventHandler(this.Load_File_button_Click);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(6, 17);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(94, 13);
      this.label1.TabIndex = 7;
      this.label1.Text = "Current File (*.a00)";
      // 
      // fileName
      // 
      this.fileName.Location = new System.Drawing.Point(106, 14);
      this.fileName.Name = "fileName";
      this.fileName.ReadOnly = true;
      this.fileName.Size = new System.Drawing.Size(322, 20);
      this.fileName.TabIndex = 8;
      // 
      // Serial_textBox
      // 
      this.Serial_textBox.Location = new System.Drawing.Point(9, 31);
      this.Serial_textBox.Name = "Serial_textBox";
      this.Serial_textBox.ReadOnly = true;
      this.Serial_textBox.Size = new System.Drawing.Size(100, 20);
      this.Serial_textBox.TabIndex = 10;
      this.Serial_textBox.TextChanged += new System.EventHandler(this.Serial_textBox_TextChanged);
      // 
      // GetDeviceSerial_button
      // 
      this.GetDeviceSerial_button.Location = new System.Drawing.Point(6, 118);
      this.GetDeviceSerial_button.Name = "GetDeviceSerial_button";
      this.GetDeviceSerial_button.Size = new System.Drawing.Size(99, 30);
      this.GetDeviceSerial_button.TabIndex = 11;
      this.GetDeviceSerial_button.Text = "Read";
      this.GetDeviceSerial_button.UseVisualStyleBackColor = true;
      this.GetDeviceSerial_button.Click += new System.EventHandler(this.GetDeviceSerial_button_Click);
      // 
      // Write_New_Serial_button
      // 
      this.Write_New_Serial_button.Enabled = false;
      this.Write_New_Serial_button.Location = new System.Drawing.Point(404, 9);
      this.Write_New_Serial_button.Name = "Write_New_Serial_button";
      this.Write_New_Serial_button.Size = new System.Drawing.Size(100, 30);
      this.Write_New_Serial_button.TabIndex = 12;
      this.Write_New_Serial_button.Text = "Write";
      this.Write_New_Serial_button.UseVisualStyleBackColor = true;
      this.Write_New_Serial_button.Visible = false;
      this.Write_New_Serial_button.Click += new System.EventHandler(this.Write_New_Serial_Click);
      // 
      // save_screen_button
      // 
      this.save_screen_button.Location = new System.Drawing.Point(471, 340);
      this.save_screen_button.Name = "save_screen_button";
      this.save_screen_button.Size = new System.Drawing.Size(75, 25);
      this.save_screen_button.TabIndex = 14;
      this.save_screen_button.Text = "Save Log";
      this.save_screen_button.UseVisualStyleBackColor = true;
      this.save_screen_button.Click += new System.EventHandler(this.save_screen_button_Click);
      // 
      // Manual_Update_groupBox
      // 
      this.Manual_Update_groupBox.Controls.Add(this.groupBox1);
      this.Manual_Update_groupBox.Controls.Add(this.step3_button);
      this.Manual_Update_groupBox.Controls.Add(this.step2_button);
      this.Manual_Update_groupBox.Controls.Add(this.Load_File_button);
      this.Manual_Update_groupBox.Controls.Add(this.Start_Manual_Uploading_button);
      this.Manual_Update_groupBox.Controls.Add(this.master_module_groupBox);
      this.Manual_Update_groupBox.Controls.Add(this.device_range_groupBox);
      this.Manual_Update_groupBox.Controls.Add(this.Slave_Modbus_Addr_groupBox);
      this.Manual_Update_groupBox.Location = new System.Drawing.Point(19, 390);
      this.Manual_Update_groupBox.Name = "Manual_Update_groupBox";
      this.Manual_Update_groupBox.Size = new System.Drawing.Size(443, 126);
      this.Manual_Update_groupBox.TabIndex = 19;
      this.Manual_Update_groupBox.TabStop = false;
      this.Manual_Update_groupBox.Text = "Manual  Update";
      this.Manual_Update_groupBox.Visible = false;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.restore_constants_button);
      this.groupBox1.Controls.Add(this.backup_constants_button);
      this.groupBox1.Location = new System.Drawing.Point(330, 12);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(98, 105);
      this.groupBox1.TabIndex = 76;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Calibration Data";
      // 
      // restore_constants_button
      // 
      this.restore_constants_button.Location = new System.Drawing.Point(8, 64);
      this.restore_constants_button.Name = "restore_constants_button";
      this.restore_constants_button.Size = new System.Drawing.Size(82, 34);
      this.restore_constants_button.TabIndex = 1;
      this.restore_constants_button.Text = "Restore";
      this.restore_constants_button.UseVisualStyleBackColor = true;
      this.restore_constants_button.Click += new System.EventHandler(this.restore_constants_button_Click);
      // 
      // backup_constants_button
      // 
      this.backup_constants_button.Location = new System.Drawing.Point(8, 23);
      this.backup_constants_button.Name = "backup_constants_button";
      this.backup_constants_button.Size = new System.Drawing.Size(82, 34);
      this.backup_constants_button.TabIndex = 0;
      this.backup_constants_button.Text = "Backup";
      this.backup_constants_button.UseVisualStyleBackColor = true;
      this.backup_constants_button.Click += new System.EventHandler(this.backup_constants_button_Click);
      // 
      // step3_button
      // 
      this.step3_button.Location = new System.Drawing.Point(251, 18);
      this.step3_button.Name = "step3_button";
      this.step3_button.Size = new System.Drawing.Size(69, 34);
      this.step3_button.TabIndex = 75;
      this.step3_button.Text = "Step 3   FDR Del";
      this.step3_button.UseVisualStyleBackColor = true;
      this.step3_button.Click += new System.EventHandler(this.step3_button_Click);
      // 
      // step2_button
      // 
      this.step2_button.Location = new System.Drawing.Point(169, 18);
      this.step2_button.Name = "step2_button";
      this.step2_button.Size = new System.Drawing.Size(69, 34);
      this.step2_button.TabIndex = 74;
      this.step2_button.Text = "Step 2 Constants";
      this.step2_button.UseVisualStyleBackColor = true;
      this.step2_button.Click += new System.EventHandler(this.step2_button_Click);
      // 
      // master_module_groupBox
      // 
      this.master_module_groupBox.Controls.Add(this.Module_radioButton);
      this.master_module_groupBox.Controls.Add(this.Master_radioButton);
      this.master_module_groupBox.Location = new System.Drawing.Point(6, 61);
      this.master_module_groupBox.Name = "master_module_groupBox";
      this.master_module_groupBox.Size = new System.Drawing.Size(69, 57);
      this.master_module_groupBox.TabIndex = 73;
      this.master_module_groupBox.TabStop = false;
      this.master_module_groupBox.Text = "Device";
      // 
      // Module_radioButton
      // 
      this.Module_radioButton.AutoSize = true;
      this.Module_radioButton.Location = new System.Drawing.Point(7, 35);
      this.Module_radioButton.Name = "Module_radioButton";
      this.Module_radioButton.Size = new System.Drawing.Size(60, 17);
      this.Module_radioButton.TabIndex = 1;
      this.Module_radioButton.Text = "Module";
      this.Module_radioButton.UseVisualStyleBackColor = true;
      this.Module_radioButton.CheckedChanged += new System.EventHandler(this.Module_radioButton_CheckedChanged);
      // 
      // Master_radioButton
      // 
      this.Master_radioButton.AutoSize = true;
      this.Master_radioButton.Checked = true;
      this.Master_radioButton.Location = new System.Drawing.Point(7, 17);
      this.Master_radioButton.Name = "Master_radioButton";
      this.Master_radioButton.Size = new System.Drawing.Size(57, 17);
      this.Master_radioButton.TabIndex = 0;
      this.Master_radioButton.TabStop = true;
      this.Master_radioButton.Text = "Master";
      this.Master_radioButton.UseVisualStyleBackColor = true;
      this.Master_radioButton.CheckedChanged += new System.EventHandler(this.Master_radioButton_CheckedChanged);
      // 
      // device_range_groupBox
      // 
      this.device_range_groupBox.Controls.Add(this.label16);
      this.device_range_groupBox.Controls.Add(this.label14);
      this.device_range_groupBox.Controls.Add(this.EndCAN_IDtextBox);
      this.device_range_groupBox.Controls.Add(this.InitCAN_IDtextBox);
      this.device_range_groupBox.Location = new System.Drawing.Point(175, 61);
      this.device_range_groupBox.Name = "device_range_groupBox";
      this.device_range_groupBox.Size = new System.Drawing.Size(145, 57);
      this.device_range_groupBox.TabIndex = 19;
      this.device_range_groupBox.TabStop = false;
      this.device_range_groupBox.Text = "Range to Update";
      // 
      // label16
      // 
      this.label16.AutoSize = true;
      this.label16.Location = new System.Drawing.Point(65, 16);
      this.label16.Name = "label16";
      this.label16.Size = new System.Drawing.Size(40, 13);
      this.label16.TabIndex = 3;
      this.label16.Text = "End ID";
      // 
      // label14
      // 
      this.label14.AutoSize = true;
      this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label14.Location = new System.Drawing.Point(4, 16);
      this.label14.Name = "label14";
      this.label14.Size = new System.Drawing.Size(35, 13);
      this.label14.TabIndex = 2;
      this.label14.Text = "Init ID";
      // 
      // EndCAN_IDtextBox
      // 
      this.EndCAN_IDtextBox.Location = new System.Drawing.Point(68, 31);
      this.EndCAN_IDtextBox.Name = "EndCAN_IDtextBox";
      this.EndCAN_IDtextBox.Size = new System.Drawing.Size(40, 20);
      this.EndCAN_IDtextBox.TabIndex = 1;
      this.EndCAN_IDtextBox.Text = "1";
      this.EndCAN_IDtextBox.TextChanged += new System.EventHandler(this.EndCAN_IDtextBox_TextChanged);
      // 
      // InitCAN_IDtextBox
      // 
      this.InitCAN_IDtextBox.Location = new System.Drawing.Point(7, 31);
      this.InitCAN_IDtextBox.Name = "InitCAN_IDtextBox";
      this.InitCAN_IDtextBox.Size = new System.Drawing.Size(41, 20);
      this.InitCAN_IDtextBox.TabIndex = 0;
      this.InitCAN_IDtextBox.Text = "1";
      this.InitCAN_IDtextBox.TextChanged += new System.EventHandler(this.InitCAN_IDtextBox_TextChanged);
      // 
      // Slave_Modbus_Addr_groupBox
      // 
      this.Slave_Modbus_Addr_groupBox.Controls.Add(this.textBox_ModBus_ID);
      this.Slave_Modbus_Addr_groupBox.Location = new System.Drawing.Point(84, 61);
      this.Slave_Modbus_Addr_groupBox.Name = "Slave_Modbus_Addr_groupBox";
      this.Slave_Modbus_Addr_groupBox.Size = new System.Drawing.Size(78, 57);
      this.Slave_Modbus_Addr_groupBox.TabIndex = 52;
      this.Slave_Modbus_Addr_groupBox.TabStop = false;
      this.Slave_Modbus_Addr_groupBox.Text = "Slave ModBus ID";
      // 
      // textBox_ModBus_ID
      // 
      this.textBox_ModBus_ID.Location = new System.Drawing.Point(12, 30);
      this.textBox_ModBus_ID.Name = "textBox_ModBus_ID";
      this.textBox_ModBus_ID.Size = new System.Drawing.Size(35, 20);
      this.textBox_ModBus_ID.TabIndex = 17;
      this.textBox_ModBus_ID.Text = "1";
      this.textBox_ModBus_ID.TextChanged += new System.EventHandler(this.textBox_ModBus_ID_TextChanged);
      // 
      // Advanced_Tools_groupBox
      // 
      this.Advanced_Tools_groupBox.Controls.Add(this.File_groupBox);
      this.Advanced_Tools_groupBox.Controls.Add(this.choose_database_checkBox);
      this.Advanced_Tools_groupBox.Controls.Add(this.Local_serial_id_groupBox);
      this.Advanced_Tools_groupBox.Controls.Add(this.Check_Status_groupBox);
      this.Advanced_Tools_groupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Advanced_Tools_groupBox.Location = new System.Drawing.Point(646, 39);
      this.Advanced_Tools_groupBox.Name = "Advanced_Tools_groupBox";
      this.Advanced_Tools_groupBox.Size = new System.Drawing.Size(133, 440);
      this.Advanced_Tools_groupBox.TabIndex = 20;
      this.Advanced_Tools_groupBox.TabStop = false;
      this.Advanced_Tools_groupBox.Text = "Advanced Tools";
      this.Advanced_Tools_groupBox.Visible = false;
      // 
      // File_groupBox
      // 
      this.File_groupBox.Controls.Add(this.get_public_calibration_button);
      this.File_groupBox.Controls.Add(this.generate_file_button);
      this.File_groupBox.Location = new System.Drawing.Point(8, 16);
      this.File_groupBox.Name = "File_groupBox";
      this.File_groupBox.Size = new System.Drawing.Size(117, 101);
      this.File_groupBox.TabIndex = 85;
      this.File_groupBox.TabStop = false;
      this.File_groupBox.Text = "File";
      // 
      // get_public_calibration_button
      // 
      this.get_public_calibration_button.Location = new System.Drawing.Point(9, 57);
      this.get_public_calibration_button.Name = "get_public_calibration_button";
      this.get_public_calibration_button.Size = new System.Drawing.Size(100, 30);
      this.get_public_calibration_button.TabIndex = 78;
      this.get_public_calibration_button.Text = "Get Constants";
      this.get_public_calibration_button.UseVisualStyleBackColor = true;
      this.get_public_calibration_button.Click += new System.EventHandler(this.get_public_calibration_button_Click);
      // 
      // generate_file_button
      // 
      this.generate_file_button.Location = new System.Drawing.Point(9, 21);
      this.generate_file_button.Name = "generate_file_button";
      this.generate_file_button.Size = new System.Drawing.Size(101, 30);
      this.generate_file_button.TabIndex = 77;
      this.generate_file_button.Text = "Get Firmware";
      this.generate_file_button.UseVisualStyleBackColor = true;
      this.generate_file_button.Click += new System.EventHandler(this.generate_file_button_Click);
      // 
      // choose_database_checkBox
      // 
      this.choose_database_checkBox.AutoSize = true;
      this.choose_database_checkBox.Checked = true;
      this.choose_database_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
      this.choose_database_checkBox.Location = new System.Drawing.Point(10, 123);
      this.choose_database_checkBox.Name = "choose_database_checkBox";
      this.choose_database_checkBox.Size = new System.Drawing.Size(112, 17);
      this.choose_database_checkBox.TabIndex = 90;
      this.choose_database_checkBox.Text = "Don\'t use CAL DB";
      this.choose_database_checkBox.UseVisualStyleBackColor = true;
      this.choose_database_checkBox.CheckedChanged += new System.EventHandler(this.choose_database_checkBox_CheckedChanged);
      // 
      // Local_serial_id_groupBox
      // 
      this.Local_serial_id_groupBox.Controls.Add(this.Serial_textBox);
      this.Local_serial_id_groupBox.Controls.Add(this.Serial_label);
      this.Local_serial_id_groupBox.Controls.Add(this.DeviceID_label);
      this.Local_serial_id_groupBox.Controls.Add(this.Create_Device_ID_button);
      this.Local_serial_id_groupBox.Controls.Add(this.GetDeviceSerial_button);
      this.Local_serial_id_groupBox.Controls.Add(this.DeviceID_texBox);
      this.Local_serial_id_groupBox.Controls.Add(this.label17);
      this.Local_serial_id_groupBox.Controls.Add(this.Local_CAN_ID_textBox);
      this.Local_serial_id_groupBox.Location = new System.Drawing.Point(8, 153);
      this.Local_serial_id_groupBox.Name = "Local_serial_id_groupBox";
      this.Local_serial_id_groupBox.Size = new System.Drawing.Size(117, 200);
      this.Local_serial_id_groupBox.TabIndex = 64;
      this.Local_serial_id_groupBox.TabStop = false;
      this.Local_serial_id_groupBox.Text = "Local  ID ";
      // 
      // Serial_label
      // 
      this.Serial_label.AutoSize = true;
      this.Serial_label.Location = new System.Drawing.Point(6, 18);
      this.Serial_label.Name = "Serial_label";
      this.Serial_label.Size = new System.Drawing.Size(73, 13);
      this.Serial_label.TabIndex = 46;
      this.Serial_label.Text = "Serial Number";
      // 
      // DeviceID_label
      // 
      this.DeviceID_label.AutoSize = true;
      this.DeviceID_label.Location = new System.Drawing.Point(6, 51);
      this.DeviceID_label.Name = "DeviceID_label";
      this.DeviceID_label.Size = new System.Drawing.Size(95, 13);
      this.DeviceID_label.TabIndex = 47;
      this.DeviceID_label.Text = "Device ID Number";
      // 
      // Create_Device_ID_button
      // 
      this.Create_Device_ID_button.Location = new System.Drawing.Point(6, 159);
      this.Create_Device_ID_button.Name = "Create_Device_ID_button";
      this.Create_Device_ID_button.Size = new System.Drawing.Size(99, 30);
      this.Create_Device_ID_button.TabIndex = 49;
      this.Create_Device_ID_button.Text = "Create Device ID";
      this.Create_Device_ID_button.UseVisualStyleBackColor = true;
      this.Create_Device_ID_button.Click += new System.EventHandler(this.Create_Device_ID_button_Click);
      // 
      // DeviceID_texBox
      // 
      this.DeviceID_texBox.Location = new System.Drawing.Point(9, 64);
      this.DeviceID_texBox.Name = "DeviceID_texBox";
      this.DeviceID_texBox.Size = new System.Drawing.Size(100, 20);
      this.DeviceID_texBox.TabIndex = 45;
      this.DeviceID_texBox.TextChanged += new System.EventHandler(this.DeviceID_texBox_TextChanged);
      // 
      // label17
      // 
      this.label17.AutoSize = true;
      this.label17.Location = new System.Drawing.Point(6, 96);
      this.label17.Name = "label17";
      this.label17.Size = new System.Drawing.Size(43, 13);
      this.label17.TabIndex = 19;
      this.label17.Text = "CAN ID";
      // 
      // Local_CAN_ID_textBox
      // 
      this.Local_CAN_ID_textBox.Location = new System.Drawing.Point(49, 92);
      this.Local_CAN_ID_textBox.Name = "Local_CAN_ID_textBox";
      this.Local_CAN_ID_textBox.Size = new System.Drawing.Size(34, 20);
      this.Local_CAN_ID_textBox.TabIndex = 18;
      this.Local_CAN_ID_textBox.Text = "1";
      this.Local_CAN_ID_textBox.TextChanged += new System.EventHandler(this.Local_CAN_ID_textBox_TextChanged);
      // 
      // Check_Status_groupBox
      // 
      this.Check_Status_groupBox.Controls.Add(this.button_status);
      this.Check_Status_groupBox.Location = new System.Drawing.Point(10, 359);
      this.Check_Status_groupBox.Name = "Check_Status_groupBox";
      this.Check_Status_groupBox.Size = new System.Drawing.Size(117, 70);
      this.Check_Status_groupBox.TabIndex = 58;
      this.Check_Status_groupBox.TabStop = false;
      this.Check_Status_groupBox.Text = "Check Status in Range";
      // 
      // button_status
      // 
      this.button_status.Location = new System.Drawing.Point(4, 30);
      this.button_status.Name = "button_status";
      this.button_status.Size = new System.Drawing.Size(99, 32);
      this.button_status.TabIndex = 56;
      this.button_status.Text = "Read Status";
      this.button_status.UseVisualStyleBackColor = true;
      this.button_status.Click += new System.EventHandler(this.button_status_Click);
      // 
      // checkBox_new_hwdID
      // 
      this.checkBox_new_hwdID.AutoSize = true;
      this.checkBox_new_hwdID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.checkBox_new_hwdID.Location = new System.Drawing.Point(6, 19);
      this.checkBox_new_hwdID.Name = "checkBox_new_hwdID";
      this.checkBox_new_hwdID.Size = new System.Drawing.Size(111, 17);
      this.checkBox_new_hwdID.TabIndex = 55;
      this.checkBox_new_hwdID.Text = "New Hardware ID";
      this.checkBox_new_hwdID.UseVisualStyleBackColor = true;
      this.checkBox_new_hwdID.CheckedChanged += new System.EventHandler(this.checkBox_new_hwdID_CheckedChanged);
      // 
      // Update_Modules
      // 
      this.Update_Modules.Location = new System.Drawing.Point(221, 16);
      this.Update_Modules.Name = "Update_Modules";
      this.Update_Modules.Size = new System.Drawing.Size(199, 24);
      this.Update_Modules.TabIndex = 59;
      this.Update_Modules.Text = "Update All Modules";
      this.Update_Modules.UseVisualStyleBackColor = true;
      this.Update_Modules.Click += new System.EventHandler(this.Update_Modules_Click);
      // 
      // Update_Master
      // 
      this.Update_Master.Location = new System.Drawing.Point(9, 16);
      this.Update_Master.Name = "Update_Master";
      this.Update_Master.Size = new System.Drawing.Size(199, 24);
      this.Update_Master.TabIndex = 60;
      this.Update_Master.Text = "Update All Masters";
      this.Update_Master.UseVisualStyleBackColor = true;
      this.Update_Master.Click += new System.EventHandler(this.Update_Master_Click);
      // 
      // Auto_Update_groupBox
      // 
      this.Auto_Update_groupBox.Controls.Add(this.Update_Master);
      this.Auto_Update_groupBox.Controls.Add(this.Update_Modules);
      this.Auto_Update_groupBox.Location = new System.Drawing.Point(19, 334);
      this.Auto_Update_groupBox.Name = "Auto_Update_groupBox";
      this.Auto_Update_groupBox.Size = new System.Drawing.Size(443, 50);
      this.Auto_Update_groupBox.TabIndex = 61;
      this.Auto_Update_groupBox.TabStop = false;
      this.Auto_Update_groupBox.Text = "Automatic Update";
      // 
      // current_sn_label
      // 
      this.current_sn_label.AutoSize = true;
      this.current_sn_label.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.current_sn_label.Location = new System.Drawing.Point(427, 372);
      this.current_sn_label.Name = "current_sn_label";
      this.current_sn_label.Size = new System.Drawing.Size(0, 13);
      this.current_sn_label.TabIndex = 70;
      // 
      // Last_Versions_groupBox
      // 
      this.Last_Versions_groupBox.Controls.Add(this.Version_ModuleDefault_textBox);
      this.Last_Versions_groupBox.Controls.Add(this.Version_MasterDefault_textBox);
      this.Last_Versions_groupBox.Controls.Add(this.allow_all_vesions_checkBox);
      this.Last_Versions_groupBox.Controls.Add(this.label3);
      this.Last_Versions_groupBox.Controls.Add(this.label2);
      this.Last_Versions_groupBox.Controls.Add(this.Version_Module_textBox);
      this.Last_Versions_groupBox.Controls.Add(this.Version_Master_textBox);
      this.Last_Versions_groupBox.Location = new System.Drawing.Point(471, 372);
      this.Last_Versions_groupBox.Name = "Last_Versions_groupBox";
      this.Last_Versions_groupBox.Size = new System.Drawing.Size(150, 87);
      this.Last_Versions_groupBox.TabIndex = 75;
      this.Last_Versions_groupBox.TabStop = false;
      this.Last_Versions_groupBox.Text = "FW File Versions on PC";
      this.Last_Versions_groupBox.Visible = false;
      // 
      // Version_ModuleDefault_textBox
      // 
      this.Version_ModuleDefault_textBox.Location = new System.Drawing.Point(100, 39);
      this.Version_ModuleDefault_textBox.Name = "Version_ModuleDefault_textBox";
      this.Version_ModuleDefault_textBox.ReadOnly = true;
      this.Version_ModuleDefault_textBox.Size = new System.Drawing.Size(39, 20);
      this.Version_ModuleDefault_textBox.TabIndex = 6;
      this.Version_ModuleDefault_textBox.Text = "0";
      // 
      // Version_MasterDefault_textBox
      // 
      this.Version_MasterDefault_textBox.Location = new System.Drawing.Point(100, 15);
      this.Version_MasterDefault_textBox.Name = "Version_MasterDefault_textBox";
      this.Version_MasterDefault_textBox.ReadOnly = true;
      this.Version_MasterDefault_textBox.Size = new System.Drawing.Size(39, 20);
      this.Version_MasterDefault_textBox.TabIndex = 5;
      this.Version_MasterDefault_textBox.Text = "0";
      // 
      // allow_all_vesions_checkBox
      // 
      this.allow_all_vesions_checkBox.AutoSize = true;
      this.allow_all_vesions_checkBox.Location = new System.Drawing.Point(7, 64);
      this.allow_all_vesions_checkBox.Name = "allow_all_vesions_checkBox";
      this.allow_all_vesions_checkBox.Size = new System.Drawing.Size(120, 17);
      this.allow_all_vesions_checkBox.TabIndex = 4;
      this.allow_all_vesions_checkBox.Text = "Update Any Version";
      this.allow_all_vesions_checkBox.UseVisualStyleBackColor = true;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(5, 42);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(42, 13);
      this.label3.TabIndex = 3;
      this.label3.Text = "Module";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(5, 18);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(39, 13);
      this.label2.TabIndex = 2;
      this.label2.Text = "Master";
      // 
      // Version_Module_textBox
      // 
      this.Version_Module_textBox.Location = new System.Drawing.Point(50, 39);
      this.Version_Module_textBox.Name = "Version_Module_textBox";
      this.Version_Module_textBox.ReadOnly = true;
      this.Version_Module_textBox.Size = new System.Drawing.Size(39, 20);
      this.Version_Module_textBox.TabIndex = 1;
      this.Version_Module_textBox.Text = "0";
      this.Version_Module_textBox.TextChanged += new System.EventHandler(this.Version_Module_textBox_TextChanged);
      // 
      // Version_Master_textBox
      // 
      this.Version_Master_textBox.Location = new System.Drawing.Point(50, 15);
      this.Version_Master_textBox.Name = "Version_Master_textBox";
      this.Version_Master_textBox.ReadOnly = true;
      this.Version_Master_textBox.Size = new System.Drawing.Size(39, 20);
      this.Version_Master_textBox.TabIndex = 0;
      this.Version_Master_textBox.Text = "0";
      this.Version_Master_textBox.TextChanged += new System.EventHandler(this.Version_Master_textBox_TextChanged);
      // 
      // update_HW_constants_checkBox
      // 
      this.update_HW_constants_checkBox.AutoSize = true;
      this.update_HW_constants_checkBox.Checked = true;
      this.update_HW_constants_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
      this.update_HW_constants_checkBox.Location = new System.Drawing.Point(6, 42);
      this.update_HW_constants_checkBox.Name = "update_HW_constants_checkBox";
      this.update_HW_constants_checkBox.Size = new System.Drawing.Size(133, 17);
      this.update_HW_constants_checkBox.TabIndex = 5;
      this.update_HW_constants_checkBox.Text = "Update HW Constants";
      this.update_HW_constants_checkBox.UseVisualStyleBackColor = true;
      this.update_HW_constants_checkBox.CheckedChanged += new System.EventHandler(this.update_HW_constants_checkBox_CheckedChanged);
      // 
      // Erase_FDR_checkBox
      // 
      this.Erase_FDR_checkBox.AutoSize = true;
      this.Erase_FDR_checkBox.Checked = true;
      this.Erase_FDR_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
      this.Erase_FDR_checkBox.Location = new System.Drawing.Point(6, 65);
      this.Erase_FDR_checkBox.Name = "Erase_FDR_checkBox";
      this.Erase_FDR_checkBox.Size = new System.Drawing.Size(78, 17);
      this.Erase_FDR_checkBox.TabIndex = 78;
      this.Erase_FDR_checkBox.Text = "Erase FDR";
      this.Erase_FDR_checkBox.UseVisualStyleBackColor = true;
      // 
      // Include_in_update_groupBox
      // 
      this.Include_in_update_groupBox.Controls.Add(this.update_HW_constants_checkBox);
      this.Include_in_update_groupBox.Controls.Add(this.checkBox_new_hwdID);
      this.Include_in_update_groupBox.Controls.Add(this.Erase_FDR_checkBox);
      this.Include_in_update_groupBox.Location = new System.Drawing.Point(471, 468);
      this.Include_in_update_groupBox.Name = "Include_in_update_groupBox";
      this.Include_in_update_groupBox.Size = new System.Drawing.Size(150, 95);
      this.Include_in_update_groupBox.TabIndex = 79;
      this.Include_in_update_groupBox.TabStop = false;
      this.Include_in_update_groupBox.Text = "Include in Update";
      this.Include_in_update_groupBox.Visible = false;
      // 
      // File_Info_groupBox
      // 
      this.File_Info_groupBox.Controls.Add(this.label1);
      this.File_Info_groupBox.Controls.Add(this.fileName);
      this.File_Info_groupBox.Location = new System.Drawing.Point(19, 520);
      this.File_Info_groupBox.Name = "File_Info_groupBox";
      this.File_Info_groupBox.Size = new System.Drawing.Size(443, 43);
      this.File_Info_groupBox.TabIndex = 82;
      this.File_Info_groupBox.TabStop = false;
      this.File_Info_groupBox.Text = "File information";
      // 
      // saveFileDialog1
      // 
      this.saveFileDialog1.DefaultExt = "txt";
      this.saveFileDialog1.Filter = "|*.txt";
      // 
      // menuStrip1
      // 
      this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.advancedToolStripMenuItem,
            this.helpToolStripMenuItem});
      this.menuStrip1.Location = new System.Drawing.Point(0, 0);
      this.menuStrip1.Name = "menuStrip1";
      this.menuStrip1.Size = new System.Drawing.Size(804, 24);
      this.menuStrip1.TabIndex = 83;
      this.menuStrip1.Text = "menuStrip1";
      // 
      // advancedToolStripMenuItem
      // 
      this.advancedToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showAdvancedToolStripMenuItem,
            this.interfaceSettingToolStripMenuItem,
            this.manageProjectsToolStripMenuItem,
            this.catchBootMenuToolStripMenuItem});
      this.advancedToolStripMenuItem.Name = "advancedToolStripMenuItem";
      this.advancedToolStripMenuItem.Size = new System.Drawing.Size(103, 20);
      this.advancedToolStripMenuItem.Text = "&Advanced Tools";
      // 
      // showAdvancedToolStripMenuItem
      // 
      this.showAdvancedToolStripMenuItem.Name = "showAdvancedToolStripMenuItem";
      this.showAdvancedToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
      this.showAdvancedToolStripMenuItem.Text = "Show Advanced";
      this.showAdvancedToolStripMenuItem.Click += new System.EventHandler(this.showAdvancedToolStripMenuItem_Click);
      // 
      // interfaceSettingToolStripMenuItem
      // 
      this.interfaceSettingToolStripMenuItem.Name = "interfaceSettingToolStripMenuItem";
      this.interfaceSettingToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
      this.interfaceSettingToolStripMenuItem.Text = "Interface Setting";
      this.interfaceSettingToolStripMenuItem.Click += new System.EventHandler(this.interfaceSettingToolStripMenuItem_Click);
      // 
      // manageProjectsToolStripMenuItem
      // 
      this.manageProjectsToolStripMenuItem.Name = "manageProjectsToolStripMenuItem";
      this.manageProjectsToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
      this.manageProjectsToolStripMenuItem.Text = "Manage Projects";
      this.manageProjectsToolStripMenuItem.Click += new System.EventHandler(this.manageProjectsToolStripMenuItem_Click);
      // 
      // catchBootMenuToolStripMenuItem
      // 
      this.catchBootMenuToolStripMenuItem.Enabled = false;
      this.catchBootMenuToolStripMenuItem.Name = "catchBootMenuToolStripMenuItem";
      this.catchBootMenuToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
      this.catchBootMenuToolStripMenuItem.Text = "Catch Boot Menu";
      this.catchBootMenuToolStripMenuItem.Visible = false;
      this.catchBootMenuToolStripMenuItem.Click += new System.EventHandler(this.catchBootMenuToolStripMenuItem_Click);
      // 
      // helpToolStripMenuItem
      // 
      this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
      this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
      this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
      this.helpToolStripMenuItem.Text = "&Help";
      // 
      // aboutToolStripMenuItem
      // 
      this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
      this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
      this.aboutToolStripMenuItem.Text = "About";
      this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
      // 
      // Clear_Log_button
      // 
      this.Clear_Log_button.Location = new System.Drawing.Point(553, 340);
      this.Clear_Log_button.Name = "Clear_Log_button";
      this.Clear_Log_button.Size = new System.Drawing.Size(72, 25);
      this.Clear_Log_button.TabIndex = 84;
      this.Clear_Log_button.Text = "Clear Log";
      this.Clear_Log_button.UseVisualStyleBackColor = true;
      this.Clear_Log_button.Click += new System.EventHandler(this.Clear_Log_button_Click);
      // 
      // statusStrip1
      // 
      this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatus_Op_Label,
            this.toolStripStatus_ID_Label,
            this.toolStripStatus_SN_Label,
            this.toolStripStatus_DeviceOfTotal_Label,
            this.toolStripProgressBar,
            this.toolStripStatus_Percent_Label});
      this.statusStrip1.Location = new System.Drawing.Point(0, 574);
      this.statusStrip1.Name = "statusStrip1";
      this.statusStrip1.Size = new System.Drawing.Size(804, 28);
      this.statusStrip1.TabIndex = 88;
      this.statusStrip1.Text = "statusStrip1";
      // 
      // toolStripStatus_Op_Label
      // 
      this.toolStripStatus_Op_Label.AutoSize = false;
      this.toolStripStatus_Op_Label.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
      this.toolStripStatus_Op_Label.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
      this.toolStripStatus_Op_Label.Name = "toolStripStatus_Op_Label";
      this.toolStripStatus_Op_Label.Size = new System.Drawing.Size(180, 23);
      this.toolStripStatus_Op_Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // toolStripStatus_ID_Label
      // 
      this.toolStripStatus_ID_Label.AutoSize = false;
      this.toolStripStatus_ID_Label.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
      this.toolStripStatus_ID_Label.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
      this.toolStripStatus_ID_Label.Name = "toolStripStatus_ID_Label";
      this.toolStripStatus_ID_Label.Size = new System.Drawing.Size(80, 23);
      // 
      // toolStripStatus_SN_Label
      // 
      this.toolStripStatus_SN_Label.AutoSize = false;
      this.toolStripStatus_SN_Label.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
      this.toolStripStatus_SN_Label.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
      this.toolStripStatus_SN_Label.Name = "toolStripStatus_SN_Label";
      this.toolStripStatus_SN_Label.Size = new System.Drawing.Size(120, 23);
      this.toolStripStatus_SN_Label.Tag = "";
      // 
      // toolStripStatus_DeviceOfTotal_Label
      // 
      this.toolStripStatus_DeviceOfTotal_Label.AutoSize = false;
      this.toolStripStatus_DeviceOfTotal_Label.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
      this.toolStripStatus_DeviceOfTotal_Label.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
      this.toolStripStatus_DeviceOfTotal_Label.Name = "toolStripStatus_DeviceOfTotal_Label";
      this.toolStripStatus_DeviceOfTotal_Label.Size = new System.Drawing.Size(100, 23);
      // 
      // toolStripProgressBar
      // 
      this.toolStripProgressBar.AutoSize = false;
      this.toolStripProgressBar.Name = "toolStripProgressBar";
      this.toolStripProgressBar.Size = new System.Drawing.Size(230, 22);
      this.toolStripProgressBar.Step = 1;
      // 
      // toolStripStatus_Percent_Label
      // 
      this.toolStripStatus_Percent_Label.AutoSize = false;
      this.toolStripStatus_Percent_Label.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
      this.toolStripStatus_Percent_Label.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
      this.toolStripStatus_Percent_Label.Name = "toolStripStatus_Percent_Label";
      this.toolStripStatus_Percent_Label.Size = new System.Drawing.Size(50, 23);
      this.toolStripStatus_Percent_Label.Text = "0.0%";
      // 
      // disconnect_button
      // 
      this.disconnect_button.Enabled = false;
      this.disconnect_button.Location = new System.Drawing.Point(660, 487);
      this.disconnect_button.Name = "disconnect_button";
      this.disconnect_button.Size = new System.Drawing.Size(99, 32);
      this.disconnect_button.TabIndex = 89;
      this.disconnect_button.Text = "Disconnect";
      this.disconnect_button.UseVisualStyleBackColor = true;
      this.disconnect_button.Visible = false;
      this.disconnect_button.Click += new System.EventHandler(this.disconnect_button_Click);
      // 
      // imageList1
      // 
      this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
      this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
      this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // LoopUnit_Test_button
      // 
      this.LoopUnit_Test_button.Location = new System.Drawing.Point(297, 13);
      this.LoopUnit_Test_button.Name = "LoopUnit_Test_button";
      this.LoopUnit_Test_button.Size = new System.Drawing.Size(91, 23);
      this.LoopUnit_Test_button.TabIndex = 91;
      this.LoopUnit_Test_button.Text = "Loop Unit Test";
      this.LoopUnit_Test_button.UseVisualStyleBackColor = true;
      this.LoopUnit_Test_button.Visible = false;
      this.LoopUnit_Test_button.Click += new System.EventHandler(this.LoopUnit_Test_button_Click);
      // 
      // exit_button
      // 
      this.exit_button.Location = new System.Drawing.Point(660, 531);
      this.exit_button.Name = "exit_button";
      this.exit_button.Size = new System.Drawing.Size(99, 32);
      this.exit_button.TabIndex = 92;
      this.exit_button.Text = "Exit";
      this.exit_button.UseVisualStyleBackColor = true;
      this.exit_button.Click += new System.EventHandler(this.exit_button_Click);
      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(804, 602);
      this.Controls.Add(this.exit_button);
      this.Controls.Add(this.LoopUnit_Test_button);
      this.Controls.Add(this.disconnect_button);
      this.Controls.Add(this.statusStrip1);
      this.Controls.Add(this.Clear_Log_button);
      this.Controls.Add(this.Write_New_Serial_button);
      this.Controls.Add(this.File_Info_groupBox);
      this.Controls.Add(this.Include_in_update_groupBox);
      this.Controls.Add(this.Last_Versions_groupBox);
      this.Controls.Add(this.current_sn_label);
      this.Controls.Add(this.Auto_Update_groupBox);
      this.Controls.Add(this.Advanced_Tools_groupBox);
      this.Controls.Add(this.Manual_Update_groupBox);
      this.Controls.Add(this.save_screen_button);
      this.Controls.Add(this.source);
      this.Controls.Add(this.menuStrip1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MainMenuStrip = this.menuStrip1;
      this.MaximizeBox = false;
      this.Name = "MainForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "SOLRADEX Firmware Update Tool";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
      this.Load += new System.EventHandler(this.MainForm_Load);
      this.Shown += new System.EventHandler(this.MainForm_Shown);
      this.Manual_Update_groupBox.ResumeLayout(false);
      this.groupBox1.ResumeLayout(false);
      this.master_module_groupBox.ResumeLayout(false);
      this.master_module_groupBox.PerformLayout();
      this.device_range_groupBox.ResumeLayout(false);
      this.device_range_groupBox.PerformLayout();
      this.Slave_Modbus_Addr_groupBox.ResumeLayout(false);
      this.Slave_Modbus_Addr_groupBox.PerformLayout();
      this.Advanced_Tools_groupBox.ResumeLayout(false);
      this.Advanced_Tools_groupBox.PerformLayout();
      this.File_groupBox.ResumeLayout(false);
      this.Local_serial_id_groupBox.ResumeLayout(false);
      this.Local_serial_id_groupBox.PerformLayout();
      this.Check_Status_groupBox.ResumeLayout(false);
      this.Auto_Update_groupBox.ResumeLayout(false);
      this.Last_Versions_groupBox.ResumeLayout(false);
      this.Last_Versions_groupBox.PerformLayout();
      this.Include_in_update_groupBox.ResumeLayout(false);
      this.Include_in_update_groupBox.PerformLayout();
      this.File_Info_groupBox.ResumeLayout(false);
      this.File_Info_groupBox.PerformLayout();
      this.menuStrip1.ResumeLayout(false);
      this.menuStrip1.PerformLayout();
      this.statusStrip1.ResumeLayout(false);
      this.statusStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
