using System;
using System.IO;

namespace Tracking
{
    /// <summary>
    /// Keeps the firmware tracking files: one line per update, with date, serial, firmware version,
    /// device ID and text, in "masters\" or "modules\" under the tracking folder (the layout
    /// Show_and_Save_Log creates).
    /// </summary>
    public class InfoTracking
    {
        private string folder;

        public InfoTracking(string in_folder)
        {
            folder = in_folder;
        }

        public bool Add_Master_Entry(string serial, string firmware_version, string device_id, string text)
        {
            return Add_Entry(folder + "masters\\masters_tracking.csv", serial, firmware_version, device_id, text);
        }

        public bool Add_Module_Entry(string serial, string firmware_version, string device_id, string text)
        {
            return Add_Entry(folder + "modules\\modules_tracking.csv", serial, firmware_version, device_id, text);
        }

        /// <summary>
        /// Appends "date,serial,version,device_id,text" to filename. False when the folder is missing
        /// or the file cannot be written.
        /// </summary>
        private bool Add_Entry(string filename, string serial, string firmware_version, string device_id, string text)
        {
            try
            {
                using (StreamWriter sw = File.AppendText(filename))
                {
                    sw.WriteLine(DateTime.Now.ToString("M-d-yyyy HH:mm:ss") + "," + serial + "," + firmware_version + "," + device_id + "," + text);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
