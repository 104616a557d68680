using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using FWLoaderMainForm;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Microsoft.VisualBasic.Devices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;
using System.Xml.Serialization;

namespace FWLoaderMainForm
{
    public partial class MainForm : Form
    {
        // VERSION /////////////////////////////////
        public const string PACKAGE_REVISION = "ASD Load Firmware Utility V3.400"; 
        ////////////////////////////////////////////

        public bool Dont_Use_Network //if we could not find public folder, just use the local database
        {
            get
            {
                return dont_use_public_folder;
            }
            set
            {
                dont_use_public_folder = value;
            }
        }
        
        public const String PUBLIC_CALIBRATION_DIRECTORY = "J:\\Factory\\ATE\\ASD\\calibration"; //public calibration directory
        public const String PUBLIC_FIRMWARE_DIRECTORY = "J:\\DOC_CONT\\Software_Files\\Dup_Master"; //public firmware directory
        public const String LOCAL_CALIBRATION_DIRECTORY = "\\Calibration Files"; //in the applcation path

        /* Update paramenters */
        private int number_of_Modules_found = 0; //total number of slaves found!
        private int number_of_Masters_found = 0; //total number of masters found (currently min 1, max 1)
        private const uint MAX_UPDATE_ATTEMPTS = 5; // number of attempts during an update before reporting failure...
        private const Int32 MAX_NUMBER_OF_DEVICES = 48; //maximum number of slaves supported by program
        private const Int32 MAX_NUMBER_OF_MASTERS = 16; //maximum number of masters supported by program
        /// <summary>
        /// Each status flag clears one of the low three bits. FLAG_FW_STATUS_ALL has all three
        /// cleared, which is the AND of the other three.
        /// </summary>
        private const uint FLAG_FW_STATUS_1 = 0xFFFFFFFE;
        private const uint FLAG_FW_STATUS_2 = 0xFFFFFFFD;
        private const uint FLAG_FW_STATUS_3 = 0xFFFFFFFB;
        private const uint FLAG_FW_STATUS_ALL = 0xFFFFFFF8;
        /* Firmware version definitions */
        private const Int32 ASD_STANDARD_VERSION_RELEASED = 1600; //minimum firmware version for ASD standard Power units 1600
        private const Int32 ASD_STANDARD_VERSION_LOW = 1000; //standard ASD, min version
        private const Int32 ASD_STANDARD_VERSION_HI = 1999; //standard ASD, max version
        private const Int32 ASD_HIGHVOLT_VERSION_LOW = 2000; //high voltage, min version
        private const Int32 ASD_HIGHVOLT_VERSION_HI = 2999; //high voltage, max version
        private const Int32 FLEXASD_VERSION_LOW = 3000; //Flex ASD, min version
        private const Int32 FLEXASD_VERSION_HI = 5999; //Flex ASD, max version

        //Master ID Definitions:
        public const uint MASTER_ID_VOUT_MASK = 0x0000000F;
        public const uint MASTER_ID_VIN_MASK = 0x00000030;
        public const uint MASTER_ID_INTERFACE_MASK = 0x000001c0;
        /// <summary>
        /// The hardware type is bits 9 to 12. It lies inside MASTER_ID_DB_MASK, which covers bits 0
        /// to 12.
        /// </summary>
        public const uint MASTER_ID_HW_TYPE_MASK = 0x00001E00; //a little different from before, the asd LD has same master id on both ac/dc input, so we should not check it at this level
        public const uint MASTER_ID_DEFAULT_CONFIG_MASK = 0x000F0000;

        //ASD_Demo_box
        public const uint MASTER_ID_DEMO_BOX_MASK = 0x00008000;

        /// <summary>
        /// Bits 13 and 14 must read zero for an ID to be valid. Bit 15 is the demo box flag.
        /// </summary>
        public const uint MASTER_ID_RESERVED_BITS = 0x00006000;  //MUST BE ZERO
        public const uint MASTER_ID_DB_MASK = 0x00001FFF;
		
        //Module ID Definitions:
        public const uint MODULE_ID_VOUT_MASK = 0x0000000F;
        public const uint MODULE_ID_VIN_MASK = 0x00000030;
        public const uint MODULE_ID_HW_TYPE_MASK = 0x000003C0;

        //ASD_Demo_box
        public const uint MODULE_ID_DEMO_BOX_MASK = 0x00008000;

        /// <summary>
        /// Bits 10 to 14 must be zero. MODULE_ID_DB_MASK covers bits 0 to 9: vout, vin and hardware
        /// type.
        /// </summary>
        public const uint MODULE_ID_RESERVED_BITS = 0x00007C00; //MUST BE ZERO
        public const uint MODULE_ID_DB_MASK = 0x000003FF;


        /// <summary>
        /// Definition of the Status returned from the Write_...Block calls and their associated error code!
        /// </summary>
        private const UInt32 WRITE_BLOCK_OK = 0x01;
        private const UInt32 CHECKSUM_NO_MATCH = 0x02;
        private const UInt32 FAIL_WRITE_BLOCK = 0x03;

        private const uint STATUS_SUCCESS = 0;
        private const uint STATUS_FAIL_CSM_LOCKED = 10;
        private const uint STATUS_FAIL_REVID_INVALID = 11;
        private const uint STATUS_FAIL_ADDR_INVALID = 12;
        private const uint STATUS_FAIL_INCORRECT_PARTID = 13;
        private const uint STATUS_FAIL_API_SILICON_MISMATCH = 14;
        private const uint STATUS_FAIL_NO_SECTOR_SPECIFIED = 20;
        private const uint STATUS_FAIL_PRECONDITION = 21;
        private const uint STATUS_FAIL_ERASE = 22;
        private const uint STATUS_FAIL_COMPACT = 23;
        private const uint STATUS_FAIL_PRECOMPACT = 24;
        private const uint STATUS_FAIL_PROGRAM = 30;
        private const uint STATUS_FAIL_ZERO_BIT_ERROR = 31;
        private const uint STATUS_FAIL_VERIFY = 40;
        private const uint STATUS_BUSY = 999;

        /* Communication definitions */
        public const int COB_SERIAL_DEVICE_CMD = 8; //id_comm of the commands to a device
        public const int TPDO1 = 15; //request cmd1
        public const int RPDO1 = 31; //reply cmd1 (TPDO1 with the response bit)
        public const int PROTOCOLO_MOD_RS232 = 1; //Modbus RTU on the serial port
        public const int PROTOCOLO_STANDARD_CANU2 = 2; //Modbus-TCP
        public const int PROTOCOLO_CAN_NATIVE = 3; //ModBus-RTU over TCP
        public const int PROTOCOLO_RS232_NOASD_DIRECT = 4; //Modbus-TCP frame on the serial port
        public const int TIMEOUT_TCP = 1000; //in milliseconds
        public const int DEF_PORT = 502;
        public const byte DEF_IP_0 = 127;
        public const byte DEF_IP_1 = 0;
        public const byte DEF_IP_2 = 0;
        public const byte DEF_IP_3 = 1;
        public enum DESTINY { ADDRESS = 15 }
        public enum PACKET { N_WORD = 1, N_WORD_RECV = 31, READ_0_WORDS = 0, READ_1_WORD = 1, READ_6_WORDS = 6 }

        /* Device commands */
        public const int CMD_FIRMWARE_VERSION_AND_DEVICE_ID = 17;
        public const int CMD_READ_MASTER_ACTIVE_STATUS_CONTROL = 27;
        public const int CMD_WRITE_MASTER_ACTIVE_STATUS_CONTROL = 28;
        public const int CMD_REQUEST_FIRMWARE_FIXED_VERSION = 39;
        public const int CMD_READ_SERIAL_AND_DEVICE_ID = 50;
        public const int CMD_WRITE_SERIAL_AND_DEVICE_ID = 51;
        public const int CMD_RECOVER_SERIAL_FROM_EEPROM = 52;
        public const int CMD_INT_SILENCE_CAN_ID = 55;
        public const int CMD_INT_ENABLE_LISTEN_CAN_ID = 56;

        /* Main firmware file names, without extension */
        public static string master_main_file_name = "SSG_master";
        public static string module_main_file_name = "SSG_module";

        /// <summary>
        /// Device types decoded from a device ID by GetDeviceType. The order matters: masters
        /// compare them with greater than.
        /// </summary>
        public enum DeviceType { ASD, ASD40, ASD60, ASD80, ASD160, Master, PrimaryMaster28, FlexASD, FlexASD20, FlexASD40, FlexASD55, FlexASD60, FlexASD80, FlexASD160 }

        public MainForm.EEPROMPages currentWritePage; //To keep track of what EEPROM page we are writing to!

        /* Program file parsing */
        private ushort length_words;
        private ushort length_line;
        private Latest_Version.file_version_control_class file_version_control;
        private ushort[] BufferProgData16_Sector1;
        private ushort[] BufferProgData16_Sector2;
        private ushort[] BufferProgData16_Sector3;
        private ushort[] BufferProgData16_Sector4;
        private uint AddressProg_Sector1;
        private uint AddressProg_Sector2;
        private uint AddressProg_Sector3;
        private uint AddressProg_Sector4;
        private ushort[] LengthProgData_Sectors;
        private ushort[] BufferData16_Sector1;
        private ushort[] BufferData16_Sector2;
        private ushort[] BufferData16_Sector3;
        private ushort[] BufferData16_Sector4;
        private uint AddressData_Sector1;
        private uint AddressData_Sector2;
        private uint AddressData_Sector3;
        private uint AddressData_Sector4;
        private ushort[] LengthData_Sectors;
        private uint CurrentAddressSector;
        private uint BlockCheckSum;
        private ushort IndexBlock;
        private int cmd;
        private uint new_device_ID_to_wirte;
        private uint serial_read;
        public uint ID_read;
        public uint flex_asd_db_cal_ID;
        private uint FirmwareVersionRead;
        private uint FirmwareFixedVersion;
        private bool FlagProgramOK;

        public bool DEBUG_BUILD = false;
        public bool FULL_VERSION = false;
        public string PROGRAM_VERSION = PACKAGE_REVISION;
        private string firmware_directory = PUBLIC_FIRMWARE_DIRECTORY; //public directory for upgrading firmware
        private string last_directory = ""; //last directory used to upgrade firmware
        private string last_directory_constants = ""; //last directory used to upgrade constants

        public bool FACTORY_MODE = false; //this disables settings and other controls that a normal user does not need
        public int TIME_AFTER_RESET = 3500; //In milliseonds
        public int TIME_FOR_BOOTING = 6000;
        public string PROGRAM_NAME = PACKAGE_REVISION;
        public string COMPANY_NAME = "CYRIVIK Programmable Power";
        public string COPYRIGHT_INFO = "Copyright © 2017";
        public string[] PROGRAM_DESCRIPTION = {"Information"};
        
        /// <summary>
        /// Start addresses of the four flash sectors, written in the same "$A" plus six hex digits
        /// form as the address lines in the firmware file.
        /// </summary>
        private String[] SectorAdressFlash = {"$A3f2003,", "$A3f35a8,", "$A3f6000,", "$A3f7ff6,"};

        int counter_block_fails = 0;
        public ulong[] data_in = new ulong[6];
        public ulong[] data_out = new ulong[4];

        //USER Communications
        // com port 
        public uint handle = 0;
        public int BaudRate = 230400;
        public int DataBits = 8;
        public StopBits NStopBits = StopBits.Two;
        public Parity Parity_Type = Parity.None;
        public String PortName = "COM1";
        public int COM_timeout_read = 20;
        public int COM_timeout_write = 20;


        private byte[] bufferRx = new byte[256];
        private int RECEPTION_MAX_TRIES = 100; //attempts for reception
        private int RX_DELAY = 25; //in milliseconds
        public uint VOUT_60V = 0x00000001;
        public uint VOUT_40V = 0x00000002;
        public uint VOUT_80V = 0x00000003;
        public uint VOUT_160V = 0x00000004;
        public uint VOUT_55V = 0x00000005;
        public uint VOUT_None = 0x0000000F;
        public uint VIN_WR = 0x00000000;
        public uint VIN_400V = 0x00000001;
        public uint VIN_480V = 0x00000002;
        public uint VIN_None = 0x00000003;
        public uint INTERFACE_N1 = 0x00000001;
        public uint INTERFACE_SERIAL = 0x00000001;
        public uint INTERFACE_ETHERNET = 0x00000002;
        public uint INTERFACE_ETHERIP = 0x00000003;
        public uint INTERFACE_ETHERCAT = 0x00000004;
        public uint INTERFACE_None = 0x00000007;
        public uint HW_ID_Pilot = 0x00000001;
        public uint HW_ID_ASD = 0x00000002;
        public uint HW_ID_FLEX_ASD40_60 = 0x00000003;
        public uint HW_ID_FLEX_ASD40_55 = 0x00000004;
        public uint HW_ID_FLEX_ASD80_160 = 0x00000000;
        public uint HW_ID_None = 0x0000000F;
        public uint BITS_13_14 = 0x00000003;
        public uint BITS_11_15 = 0x0000001F;
        
        //ASD_DEMO_BOX 
        public uint HW_DEMO_BOX = 0x00000001;
        

        // default config
        public uint DEFAULT_CONFIG_IMODE_ONLY = 0x00000000;
        public uint DEFAULT_CONFIG_STANDARD = 0x00000001;
        public uint DEFAULT_CONFIG_VMODE_ONLY = 0x00000002;
        public uint DEFAULT_CONFIG_NONE = 0x0000000F;

        public int CAN_ID;

        private SerialPort comPort;
        private byte NBytesRx = 0;
        private byte ModBusFn;

        public byte SlaveModBusAddress;
        public byte SlaveModBusAddress_Orig;

        private string line_ant;
        public bool flag_file_ready;
        public int protocol = 0;
        public bool update_default_db;
        private static System.DateTime lastBackupTime = new System.DateTime();
        public int last_interface_used = 0;
        private int version_temp = 0;

        /* For diferent FW update windows */
        private form_EthernetSettings form_es;
        private form_SerialCOMSettings form_ss;
        private form_write_serial_master form_master_id;
        private form_write_serial_module form_module_id;
        private form_Interface form_Int;
        private form_modbus_address form_mdbus_addr;
        private form_AutomaticProtocol form_automatic_protocol;
        private Form_Catch_Boot form_catch_boot;
        private AboutBox1 form_about;
        private form_Password form_password;
        private Form_Projects form_projects;

        public calibration calibration_upd_constant;
        //task tracking
        public Tracking.InfoTracking firmware_tracking;

        public Socket _Socket = null;
        public bool changingSettings = false; //used to serialize IP updates from user (not to allow multiple updates at the same time from user)

        public IPAddress _IPAddress = null;
        public int _Port = 0;
        public bool ethernet_interface;
        public int number_fails_sectorD;
        public bool public_folder_exists; //it says if this PC can access to public network resources
        
        private device_data[] devices_to_update;
        private bool flag_upd_active_master; //to determine if we are operating on the master or module

        private int last_version_master;
        private int last_version_module;
        public bool show_debug_messages;
        private bool protocol_1_in_tcp;
        public bool interface_connected;
        private int total_blocks_operation;
        private int currrent_blocks_counter;
        private int source_lines_before;
        
        public uint master_active_version = 0; //version in master active
        public int master_active_original_protocol = 0;
        public int previus_protocol = 0;
        public bool master_active_exist = false;
        private bool dont_use_public_folder;
        private bool about_form_flag = false; //usefull if we create new about form
        private bool init_version_flag = false; //when starting up the program, to avoid execute some code that is only used by the operator and we don't need during starting up
        private bool loop_unit_test_flag = false; //to execute a loop within the functional test software
        private bool user_update_asd_device_ID = false;
        private bool update_asd_device_ID = false;
        private uint new_asd_device_ID = 0;
        private uint new_asd_serial_number = 0;
        private uint deviceIdToUseWhenAllFF = 0;

        /* Controls */
        private Button Start_Manual_Uploading_button;
        public TextBox source;
        private Button Load_File_button;
        private Label label1;
        public TextBox fileName;
        private OpenFileDialog openFileDialog1;
        public TextBox Serial_textBox;
        private Button GetDeviceSerial_button;
        private Button Write_New_Serial_button;
        private Button save_screen_button;
        private GroupBox Manual_Update_groupBox;
        private GroupBox Advanced_Tools_groupBox;
        private GroupBox device_range_groupBox;
        private Label label17;
        private TextBox Local_CAN_ID_textBox;
        public TextBox textBox_ModBus_ID;
        private Label DeviceID_label;
        private Label Serial_label;
        public TextBox DeviceID_texBox;
        public TextBox EndCAN_IDtextBox;
        public TextBox InitCAN_IDtextBox;
        private Label label16;
        private Label label14;
        public GroupBox Slave_Modbus_Addr_groupBox;
        private CheckBox checkBox_new_hwdID;
        private Button button_status;
        private GroupBox Check_Status_groupBox;
        private Button Create_Device_ID_button;
        private Button Update_Modules;
        private Button Update_Master;
        private GroupBox Auto_Update_groupBox;
        private Label current_sn_label;
        private GroupBox master_module_groupBox;
        public RadioButton Module_radioButton;
        public RadioButton Master_radioButton;
        private GroupBox Last_Versions_groupBox;
        private TextBox Version_Module_textBox;
        private TextBox Version_Master_textBox;
        private Label label3;
        private Label label2;
        private Button generate_file_button;
        private CheckBox Erase_FDR_checkBox;
        private CheckBox allow_all_vesions_checkBox;
        private GroupBox Include_in_update_groupBox;
        private GroupBox File_Info_groupBox;
        private GroupBox Local_serial_id_groupBox;
        private SaveFileDialog saveFileDialog1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem advancedToolStripMenuItem;
        private ToolStripMenuItem showAdvancedToolStripMenuItem;
        private Button Clear_Log_button;
        private GroupBox File_groupBox;
        private ToolStripMenuItem interfaceSettingToolStripMenuItem;
        private ToolStripMenuItem catchBootMenuToolStripMenuItem;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatus_DeviceOfTotal_Label;
        private ToolStripStatusLabel toolStripStatus_ID_Label;
        private ToolStripStatusLabel toolStripStatus_SN_Label;
        private ToolStripProgressBar toolStripProgressBar;
        private ToolStripStatusLabel toolStripStatus_Percent_Label;
        private Button step2_button;
        private Button step3_button;
        private ToolStripStatusLabel toolStripStatus_Op_Label;
        private Button disconnect_button;
        private ImageList imageList1;
        private CheckBox choose_database_checkBox;
        private Button get_public_calibration_button;
        private GroupBox groupBox1;
        private Button restore_constants_button;
        private Button backup_constants_button;
        private CheckBox update_HW_constants_checkBox;
        private TextBox Version_ModuleDefault_textBox;
        private TextBox Version_MasterDefault_textBox;
        private ToolStripMenuItem manageProjectsToolStripMenuItem;
        private Button LoopUnit_Test_button;
        private Button exit_button;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Fuction to detect if user wants to update ASD device ID (Serial Number) or not
        /// </summary>
        public bool User_Update_ASD_Device_ID //used to indicate if user wants to update asd ID or not
        {
            get
            {
                return user_update_asd_device_ID; 
            }
            set
            {
                user_update_asd_device_ID = value;
            }
        }
        /// <summary>
        /// Fuction to determine if ASD device ID update has to be done
        /// </summary>
        public bool Update_ASD_Device_ID //track status of ID, if it needs update or not
        {
            get
            {
                return update_asd_device_ID;
            }
            set
            {
                update_asd_device_ID = value;
            }
        }
        /// <summary>
        /// Fuction to determine the new ASD device ID defined in New_ASD_Device_ID_textBox control
        /// </summary>
        public uint New_ASD_Device_ID //serial number that we will add or update
        {
            get
            {
                return new_asd_device_ID;
            }
            set
            {
                new_asd_device_ID = value;
            }
        }
        /// <summary>
        /// Fuction to determine the ASD Serial number defined in Serial_textBox control
        /// </summary>
        public uint New_ASD_Serial_Num //serial number that we will add or update
        {
            get
            {
                return new_asd_serial_number;
            }
            set
            {
                new_asd_serial_number = value;
            }
        }


        public MainForm()
        {
            InitializeComponent();

            this.Height = 540;
            this.Width = 782;
            file_version_control = new Latest_Version.file_version_control_class(firmware_directory,System.Windows.Forms.Application.StartupPath, "latest_versions.txt");
    
            new_device_ID_to_wirte = 0;
            User_Update_ASD_Device_ID = false;
            Update_ASD_Device_ID = false;

            NBytesRx = 0;
            flag_file_ready = false;

            /* Load Ethernet settings, IP and port */
            SlaveModBusAddress = 1;
            _Port = 0;
            Byte[] defaultIP = { DEF_IP_0, DEF_IP_1, DEF_IP_2, DEF_IP_3 };
            // The app setting "IPAddress" must be present and valid. A missing key throws a null
            // reference and bad text throws a format error, both inside the constructor.
            _IPAddress = IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["IPAddress"].ToString());
            _Port = DEF_PORT;

            // FULL_VERSION is false by default, so access to the public folder is assumed off
            // unless that field is changed before this point.
            FACTORY_MODE = FULL_VERSION;
            public_folder_exists = FACTORY_MODE;
            FactoryCommands(public_folder_exists);
            // Without the factory database the local database is forced, and Dont_Use_Network
            // follows the checkbox.
            choose_database_checkBox.Checked = !public_folder_exists;
            Dont_Use_Network = choose_database_checkBox.Checked;

            //check for public network resources, if not, then use local ones
            if (public_folder_exists)
            {
                firmware_tracking = new Tracking.InfoTracking(@"S:\SSG\alpha prime\firmware tracking\");
                file_version_control.Check_Latest_Versions(master_main_file_name, module_main_file_name);

            }
            else
            {
                
                firmware_tracking = new Tracking.InfoTracking(@"\temp\ASD LoadFirmware Tool\Firmware Tracking\");

            }
            
            manageProjectsToolStripMenuItem.Visible = true; //we should be able to always see it
            
            ethernet_interface = false;
            protocol_1_in_tcp = false;
            
            number_fails_sectorD = 0;
            flag_upd_active_master = false;

            show_debug_messages = false;

            interface_connected = false;

            CAN_ID = 0x101;
            source_lines_before = 0;

            last_interface_used = 0;

            Read_Firmware_Version_From_Files();
            System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
            // Real-time priority is only granted with administrator rights; otherwise Windows sets
            // it to High without an error.
            process.PriorityClass = System.Diagnostics.ProcessPriorityClass.RealTime;

            handle = 0;
        }

        /// <summary>
        /// sets the US culture on the current thread
        /// </summary>
        public void SetUSCulture()
        {
            CultureInfo us_culture = new CultureInfo("en-us");
            Thread.CurrentThread.CurrentCulture = us_culture;
            Thread.CurrentThread.CurrentUICulture = us_culture;
        }

        /// <summary>
        /// enables or disables all buttons, checkboxes and radio buttons inside a control (except the exit button)
        /// </summary>
        /// <param name="controls">parent control</param>
        /// <param name="enabled">true to enable</param>
        /// <param name="caption"></param>
        private void ButtonsEnable(Control controls, bool enabled, string caption)
        {
            foreach (Control control in controls.Controls)
            {
                // The exit button is recognised by its caption, so any other control that has the
                // same text is also left unchanged.
                if ((control is Button || control is CheckBox || control is RadioButton) && control.Text != exit_button.Text) control.Enabled = enabled;
                if (control.HasChildren) ButtonsEnable(control, enabled, caption);
            }

            uint device_id, serial;
            if (enabled)
            {
                FactoryCommands(public_folder_exists);
                uint.TryParse(DeviceID_texBox.Text, out device_id);
                EnableCreateDeviceIdButton();
                uint.TryParse(Serial_textBox.Text, out serial);
                // The serial number can be typed only with factory access and while the read value
                // is all ones (uint.MaxValue), which is taken to mean an unprogrammed unit. Text
                // that does not parse gives 0 and leaves the box read-only.
                if (public_folder_exists && serial == uint.MaxValue) Serial_textBox.ReadOnly = false;
                else Serial_textBox.ReadOnly = true;
                checkBox_new_hwdID.Enabled = !Dont_Use_Network;
                update_HW_constants_checkBox.Enabled = !Dont_Use_Network;
                choose_database_checkBox.Checked = Dont_Use_Network;
            }
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// fucntion used to determine if the flasher should have all the commands available (master and module) 
        /// or restricted to modules only. With this its possible to have two flashers, the one for factory 
        /// that has all the commands and one on the field that can be restricted to available ones only on master!
        /// </summary>
        /// <param name="access_facotry_db"> if the factory database can be accessed</param>
        private void FactoryCommands(bool access_facotry_db)
        {
            if (access_facotry_db)
            {
                this.Text = PACKAGE_REVISION;
                get_public_calibration_button.Enabled = true;
                Serial_textBox.ReadOnly = true;
                DeviceID_texBox.ReadOnly = false;
                Create_Device_ID_button.Visible = true;
                checkBox_new_hwdID.Enabled = true;
                update_HW_constants_checkBox.Enabled = true;
            }
            else
            {
                this.Text = PACKAGE_REVISION;
                get_public_calibration_button.Enabled = false;
                Serial_textBox.ReadOnly = true;
                DeviceID_texBox.ReadOnly = true;//for calibration process only! leave it visible
                Create_Device_ID_button.Enabled = false;
                Create_Device_ID_button.Visible = false;
                checkBox_new_hwdID.Enabled = false;
                update_HW_constants_checkBox.Enabled = false;
            }
            // Reads the checkbox after the branch above, so this setting comes only from the
            // checkbox and never from the access argument.
            Dont_Use_Network = choose_database_checkBox.Checked;
            
            choose_database_checkBox.Enabled = FULL_VERSION;

            update_default_db = update_HW_constants_checkBox.Checked;
        }

        /// <summary>
        /// This wrapper is used to test if we can access to External folder used to keep latest versions, calbration and other things needed by the program
        /// During the tast we put a timeout (500ms) to wait for the fucntion test, ideally should be 'null' but then we would have no warning
        /// Then with the timeout we check with Join function to either wait for the thread to complete, or if there is a 500ms timeout, we force the thread to go.
        /// At the end of the thread or the timeout, we just save if there was a problem or not!
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool PathExists(String path)
        {
            Thread t;
            bool joined;

            //threads only execute funcitons without parameters, so we create a local cass to store the pararmeters
            //and keep the result and on the classe we create a method to call the fucntion (to be in the scope of the local class
            Runclass rt = new Runclass();
            rt.path = path;
            rt.exists = true;
                     
            t = new Thread(new ThreadStart(rt.Run)); //create thread from a method
            t.Start(); //start thread with a pre-defined method

            // Waits at most 500 ms, so a network path that stalls cannot block start-up. A timeout
            // is treated as the path not existing.
            joined = t.Join(500); // wait for join but set a max time out of 500ms!

            if (!joined) //if join ended because the timeout went off, then we should abort the thread!!
            {
                rt.exists = false;
                // Thread.Abort is available on .NET Framework.
                t.Abort();
            }
            return rt.exists;

        }
       
        

        public void Read_Firmware_Version_From_Files()
        {
            // While this flag is set, handlers fired by the radio button changes skip the work
            // meant only for the operator.
            init_version_flag = true;
            
            // Each radio button is checked before the matching file is processed; the processing
            // step uses the selection to know whether master or module fields are filled.
            Master_radioButton.Checked = true;
            
            this.openFileDialog1.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\Master Firmware\\";
            // SafeFileName is taken from this constructed path, so the Substring below cuts off
            // the file name and leaves the folder, which becomes the current directory for the
            // file processing that follows.
            openFileDialog1.FileName = openFileDialog1.InitialDirectory + "\\" + master_main_file_name+".a00";
            System.IO.Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
            ProcessDataArchive();
            
            Module_radioButton.Checked = true;
            this.openFileDialog1.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\Module Firmware\\";
            openFileDialog1.FileName = openFileDialog1.InitialDirectory + "\\" + module_main_file_name + ".a00";
            System.IO.Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
            ProcessDataArchive();

            string version;

            if (calibration.Read_From_EEPROM("device_id_key_place_holder", System.Windows.Forms.Application.StartupPath + "\\Calibration Files\\database_defaults_master.csv", "version", out version))
            {
                Version_MasterDefault_textBox.Text = version;
            }
            else 
            {
                Show_and_Save_Log("Master EEPROM version not found\r\n", true);
            }
            if (calibration.Read_From_EEPROM("device_id_key_place_holder", System.Windows.Forms.Application.StartupPath + "\\Calibration Files\\database_defaults_modules.csv", "version", out version))
            {
                Version_ModuleDefault_textBox.Text = version;
            }
            else
            {
                Show_and_Save_Log("Master EEPROM version not found\r\n", true);
            }
      
            /*register current version in file field to know if update is needed or not*/
            double version_number;
            Double.TryParse(Version_Master_textBox.Text, out version_number);
            // A version text such as "3.405" becomes 3405. Text that does not parse leaves it at
            // 0, giving 0.
            last_version_master = System.Convert.ToInt32(version_number * 1000);
            Double.TryParse(Version_Module_textBox.Text, out version_number);
            last_version_module = System.Convert.ToInt32(version_number * 1000);
            Master_radioButton.Checked = true;
            init_version_flag = false;

        }
        
        #region COM Port functions

        /// <summary>
        /// opens com port for communications 
        /// with the selected port and parameters
        /// </summary>
        /// <returns></returns>
        private bool Open_ComPort()
        {
            if (comPort == null) comPort = new SerialPort();
            try
            {

                // Port settings are applied to a closed port and the port is then opened again, so
                // a change of settings takes effect on each call.
                if (comPort.IsOpen) comPort.Close();

                comPort.BaudRate = BaudRate;
                comPort.DataBits = DataBits;
                comPort.StopBits = NStopBits;
                comPort.Parity = Parity_Type;
                comPort.PortName = PortName;
                comPort.Handshake = Handshake.None;


                comPort.Open();
                // The timeouts are set after Open. Reads and writes time out after 20 ms by
                // default, so the callers must retry; see RECEPTION_MAX_TRIES and RX_DELAY.
                comPort.ReadTimeout = COM_timeout_read;
                comPort.WriteTimeout = COM_timeout_write;
                
                Show_and_Save_Log("\r\n" + "Open Port: " + comPort.PortName + " Baud: " + Convert.ToString(comPort.BaudRate) + "   opened at " + DateTime.Now + "\r\n", true);
                return true;
            }
            catch (Exception err)
            {
                Show_and_Save_Log("\r\n" + "Error, it isn't possible to open the port \r\n " + err.Message + "\r\n", true);
                return false;
            }
        }

        /// <summary>
        /// send an array of bytes to com port
        /// </summary>
        /// <param name="buffer"></param>
        private void SendData(byte[] buffer)
        {

            if (comPort != null)
            {
                try
                {
                    comPort.Write(buffer, 0, buffer.Length);
                }
                catch (FormatException err) {
                Show_and_Save_Log("\r\n" + "Error sending data " + "\r\n" + err.Message + "\r\n", true);
                }
                
                
            }
            else {
                Show_and_Save_Log("\r\n" + "You have to open a port first! " + "\r\n",true);
            }
        }
        #endregion
        private void ProcessProgramArchive()
        {

            // The path always ends in "a00" whatever extension was picked: the last three
            // characters of the chosen name are swapped, so "x.a01" reads "x.a00". A name shorter
            // than three characters throws.
            string file = openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - 3) + "a00";

            FileInfo f = new FileInfo(file);
            fileName.Text = f.Name;
            
            System.Threading.Thread.Sleep(100);

            // Create an instance of StreamReader to read from our file.
            System.IO.TextReader FileReader = f.OpenText();
            try
            {

            // Calculate length to allocate memory!
            length_words = 0;
            length_line = 0;

            int MAX_ADDR_SECTORS = 4;
            int i, j=0, k = 0;
            uint section_address = 0;
            bool odd = true;

            LengthProgData_Sectors = new ushort[MAX_ADDR_SECTORS];
            for (i = 0; i < MAX_ADDR_SECTORS; i++) LengthProgData_Sectors[i] = 0;

            

            // Two passes over the same file: the first only counts 16-bit words per section so the
            // four buffers can be sized exactly, the second fills them. Both passes must count
            // words the same way or the fill overruns a buffer.
            String LineReaded = FileReader.ReadLine();
            //Iterate through each line of the file
            while (LineReaded != null)
            {
                // On every space: char ' ' take a new address field!
                // If the line start with '$' then the address to be loaded is locate 
                // in the 6 next bytes!

                if (LineReaded[0] == '$')
                {
                    // j counts the '$' address lines seen so far. The first one only records the
                    // start address of sector 1; the word count of a section is known only when
                    // the next '$' line or end of file is reached.
                    if (j == 0)
                    {
                        j++;
                        // The address is the six hex digits after the two-character prefix, so
                        // "$A3f2003," gives 0x3F2003.
                        AddressProg_Sector1 = Convert.ToUInt32((LineReaded.Substring(2, 6)), 16);
                        section_address = Convert.ToUInt32((LineReaded.Substring(2, 6)), 16);
                        
                    }
                    else if ((j >= 1) && section_address < 0x3F6000)
                    {

                        // Stores the word count of the section that just ended, before j moves on
                        // to the next one.
                        LengthProgData_Sectors[j - 1] = length_words;
                        j++;

                        Show_and_Save_Log("Flash Program Section " + Convert.ToString(section_address, 16) + "  Words: 0x" + Convert.ToString(length_words, 16) + "\r\n",true);

                        section_address = Convert.ToUInt32((LineReaded.Substring(2, 6)), 16);
                        // A fifth program section would make j reach 5, and
                        // LengthProgData_Sectors[j - 1] would then throw, because the array holds
                        // only four entries.
                        if ((j == 2) && section_address < 0x3F6000) AddressProg_Sector2 = section_address;
                        if ((j == 3) && section_address < 0x3F6000) AddressProg_Sector3 = section_address;
                        if ((j == 4) && section_address < 0x3F6000) AddressProg_Sector4 = section_address;

                    }
                    // Word and line counters restart on every address line, so each count covers a
                    // single section only.
                    length_words = 0;
                    length_line = 0;
                    k = 0;

                }

                // Line with data to be loaded!
                // Convert to two bytes (16-bits) word, 
                // and then count the word (16-bits) number!
                if (LineReaded[0] != '$' && LineReaded.Length != 1)
                {

                    for (i = 0; i < LineReaded.Length; i++)
                    {
                        // Only non-space characters are counted. Each byte is two hex digits and
                        // each word four, so "12 34 56 78" gives 8 characters, which is 2 words.
                        if (LineReaded[i] != (char)0x20) length_line++;
                    }
                    // Leftover characters that don't make a whole word are dropped. A line with 6
                    // digits counts as 1 word.
                    if (length_line >= 4) length_words = (ushort)(length_words + (length_line / 4));
                    


                    length_line = 0;
                }
                // Read the next line!
                LineReaded = FileReader.ReadLine();
            }

            // FOR THE LAST PROGRAM BLOCK!!! 
            if (j >= 1 && section_address < 0x3F6000)
            {
                LengthProgData_Sectors[j - 1] = length_words;
                Show_and_Save_Log("Flash Program Section " + Convert.ToString(section_address, 16) + "  Words: 0x" + Convert.ToString(length_words, 16) + "\r\n",true);

            }

            // When we reach to EOF the StreamReader function will return a null !!! and
            // we close the file!!   

            FileReader.Close();

            // Once that we obtain the lenght in words for every block,
            // we can allocate memory and start to load the data.

            BufferProgData16_Sector1 = new ushort[(int)LengthProgData_Sectors[0]];
            BufferProgData16_Sector2 = new ushort[(int)LengthProgData_Sectors[1]];
            BufferProgData16_Sector3 = new ushort[(int)LengthProgData_Sectors[2]];
            BufferProgData16_Sector4 = new ushort[(int)LengthProgData_Sectors[3]];

            length_words = 0;
            length_line = 0;

            // Following code is the same as the one use before, but now save 
            // the byte values!!!

            j = 0;
            k = 0;
            odd = true;

            // Second pass: the file is read again from the start and the words are stored.
            FileReader = f.OpenText();
            LineReaded = FileReader.ReadLine();

            //Iterate through each line 
            while (LineReaded != null)
            {

                if (LineReaded[0] == '$')
                {
                    if (j == 0)
                    {
                        j++;
                        line_ant = LineReaded;
                    }
                    else if (j >= 1 && Convert.ToUInt32((line_ant.Substring(2, 6)), 16) < 0x3F6000)
                    {
                        j++;
                        line_ant = LineReaded;
                    }

                    length_words = 0;
                    length_line = 0;
                    k = 0;

                }

                // Line with data to be loaded!
                if (LineReaded[0] != '$' && LineReaded.Length != 1)
                {

                    for (i = 0; i < LineReaded.Length; i++)
                    {
                        if (LineReaded[i] != (char)0x20) length_line++;
                    }
                    if (length_line >= 4) length_words = (ushort)(length_words + (length_line / 4));

                    string temp1, temp2 = "", tempxx;
                    // length_line / 2 is the number of bytes on the line. Byte i starts at i*3
                    // because there is a separator after every two hex digits, so this assumes the
                    // bytes are separated by one space each.
                    for (i = 0; i < length_line / 2; i++)
                    {
                        // Converts two bytes into a word (16-bits) 

                        temp1 = LineReaded.Substring((i * 2) + i, 2);
                        
                        // odd means this byte is the first of a pair. The pair is joined with the
                        // second byte in front, so the bytes "34 12" become the word 0x1234 (low
                        // byte first in the file).
                        if (odd)
                        {
                            temp2 = temp1;
                            odd = false;
                        }
                        else
                        {

                            tempxx = temp1;
                            temp1 = temp2;
                            temp2 = tempxx;

                            temp1 = temp1 + temp2;

                            // k counts words within the current section and is reset on each '$'
                            // line. The pair state held in odd is not reset there, so a section
                            // with an odd number of bytes would shift the pairing of the next one.
                            if (j == 1 && BufferProgData16_Sector1.Length > 0) BufferProgData16_Sector1[k++] = Convert.ToUInt16(temp1, 16);
                            else if (j == 2 && BufferProgData16_Sector2.Length > 0) BufferProgData16_Sector2[k++] = Convert.ToUInt16(temp1, 16);
                            else if (j == 3 && BufferProgData16_Sector3.Length > 0) BufferProgData16_Sector3[k++] = Convert.ToUInt16(temp1, 16);
                            else if (j == 4 && BufferProgData16_Sector4.Length > 0) BufferProgData16_Sector4[k++] = Convert.ToUInt16(temp1, 16);

                            odd = true;
                        }

                    }
                    length_line = 0;
                }
                // Read the next line!
                LineReaded = FileReader.ReadLine();
            }
            }
            finally
            {
                FileReader.Close();
            }

        }

    }

    /// <summary>
    /// one device found during a scan
    /// </summary>
    public struct device_data
    {
        public int can_id;
        public uint serial_number;
        public uint device_id;
        public uint firmware_version;
        public int how_many; //devices sharing the same can_id
        public bool flag_main_fixed;
        public bool flag_update_done;
        public bool flag_update_skipped;
        public bool flag_calibration_done;
        public bool flag_defaultMB_eraseFDR_done;
    }

    /// <summary>
    /// keeps the parameter and the result of PathExists for its thread
    /// </summary>
    public class Runclass
    {
        public string path;
        public bool exists;

        public void Run()
        {
            exists = Directory.Exists(path);
        }
    }
}
