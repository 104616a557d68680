/*
 * Tracks, in a four-line text file, which folder each of four files was last taken from and that
 * file's last-write time, and warns when a newer numbered folder exists.
 * file_version_control_class reads the file in Check_Latest_Versions and builds one file_class per
 * line, in a fixed order: master firmware, module firmware, master constants, module constants. It
 * rewrites the file in Update_Latest_Versions_File after one entry takes a new source folder. Each
 * file_class parses and writes its own "folder,time" line and compares itself with the highest
 * numbered folder. Check_Latest_Versions must run first; while files is null, updates write
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;

namespace Latest_Version
{
    public class file_version_control_class
    {
        private int number_of_files;
        private file_class[] files;

        private string filename;
        private string path;
        private string firmware_directory;
        /// <summary>
        /// Holds the first four lines of the file, each cut off at its first comma, so only the
        /// folder path is left.
        /// </summary>
        private string[] fileSpec = new string[4];
        /// <summary>
        /// The part numbers prefix the version folder names that Find_Last_Version probes, as part
        /// number, "-" and a two-digit counter.
        /// </summary>
        private string master_firmware_PN = "4551069";
        private string module_firmware_PN = "4551070";
        private string master_constants_PN = "4551077";
        private string module_constants_PN = "4551078";

        /// <summary>
        /// Only stores the folder of the root, the folder of the list file and its name. Nothing is
        /// read until Check_Latest_Versions.
        /// </summary>
        public file_version_control_class(string in_root_dir, string in_path, string in_filename)
        {
            firmware_directory = in_root_dir;
            filename = in_filename;
            path = in_path;
        }

        /// <summary>
        /// Reads the list file twice. The first pass collects folder paths into fileSpec; the
        /// reopened reader then gives the full lines to each file_class. masterFile and moduleFile
        /// are base names, and ".out" is added here.
        /// </summary>
        public void Check_Latest_Versions(string masterFile, string moduleFile)
        {
            StreamReader file_reader = null;
            int i;
            number_of_files = 4;  // two files for firmware and two for constant file

            try
            {
                // With fewer than four lines, ReadLine returns null and Remove throws. A line
                // without a comma gives IndexOf -1, and Remove throws too. Either way the message
                // below appears and files is left as it was.
                file_reader = File.OpenText(path + "\\" + filename);
                for (i = 0; i < number_of_files; i++)  // removing the time/date data from the file
                {
                    fileSpec[i] = file_reader.ReadLine();
                    fileSpec[i] = fileSpec[i].Remove(fileSpec[i].IndexOf(","));
                }
                file_reader.Close();
                // Reopened so that the second block starts reading again from the first line.
                file_reader = File.OpenText(path + "\\" + filename);
            }
            catch (Exception ex)
            {
                if (file_reader != null) file_reader.Close();
                MessageBox.Show(Convert.ToString(ex), "Problem with the latest versions file:" + path +"\\"+ filename);
                return;
            }
            try
            {
                files = new file_class[number_of_files];
                // If firmware_directory exists, the root for this entry is the line's folder up to
                // its last backslash; for "D:\Rel\X-03" the root is "D:\Rel". Otherwise a fixed
                // folder under the startup path is used. firmware_directory is overwritten here,
                // so each later test checks the root taken from the line before.
                if (Directory.Exists(firmware_directory))
                {
                    firmware_directory = fileSpec[0].Remove(fileSpec[0].LastIndexOf("\\"));
                    master_firmware_PN = fileSpec[0].Substring(fileSpec[0].LastIndexOf("\\") + 1);
                    files[0] = new file_class("master firmware", masterFile + ".out", firmware_directory, master_firmware_PN);
                }
                else
                {
                    files[0] = new file_class("master firmware", masterFile + ".out", Application.StartupPath + "\\Firmware and Cal files", master_firmware_PN);
                }
                if (Directory.Exists(firmware_directory))
                {
                    firmware_directory = fileSpec[1].Remove(fileSpec[1].LastIndexOf("\\"));
                    master_firmware_PN = fileSpec[1].Substring(fileSpec[1].LastIndexOf("\\") + 1);
                    files[1] = new file_class("module firmware", moduleFile + ".out", firmware_directory, module_firmware_PN);
                }
                else
                {
                    files[1] = new file_class("module firmware", moduleFile + ".out", Application.StartupPath + "\\Firmware and Cal files", module_firmware_PN);
                }
                if (Directory.Exists(firmware_directory))
                {
                    firmware_directory = fileSpec[2].Remove(fileSpec[2].LastIndexOf("\\"));
                    master_firmware_PN = fileSpec[2].Substring(fileSpec[2].LastIndexOf("\\") + 1);
                    files[2] = new file_class("master constants", "database_defaults_master.csv", firmware_directory, master_constants_PN);
                }
                else
                {
                    files[2] = new file_class("master constants", "database_defaults_master.csv", Application.StartupPath + "\\Firmware and Cal files", master_constants_PN);
                }
                if (Directory.Exists(firmware_directory))
                {
                    firmware_directory = fileSpec[3].Remove(fileSpec[3].LastIndexOf("\\"));
                    master_firmware_PN = fileSpec[3].Substring(fileSpec[3].LastIndexOf("\\") + 1);
                    files[3] = new file_class("module constants", "database_defaults_modules.csv", firmware_directory, module_constants_PN);
                }
                else
                {
                    files[3] = new file_class("module constants", "database_defaults_modules.csv", Application.StartupPath + "\\Firmware and Cal files", module_constants_PN);
                }

                // Each full line sets its entry's folder and recorded time. If the file ends
                // early, the null line makes Init_From_Line return false and that entry keeps no
                // folder.
                for (i = 0; i < number_of_files; i++)
                {
                    files[i].Init_From_Line(file_reader.ReadLine());
                }
                file_reader.Close();
            }
            catch (Exception ex)
            {
                // An unparsable time makes Convert.ToDateTime throw and lands here. files is set
                // to null, so Update_Latest_Versions_File will not overwrite the list file.
                file_reader.Close();
                files = null;
                MessageBox.Show(Convert.ToString(ex), "Problem with the firmware or contant file(s) in " + path +"\\");
            }

        }

        /// <summary>
        /// Rewrites all four lines. Only the entry whose name equals name is redirected to the
        /// folder of filename_with_path. Errors are shown and skipped, and the result is true in
        /// every case.
        /// </summary>
        public bool Update_Latest_Versions_File(string name, string filename_with_path)
        {
            try
            {

                // CreateText truncates the file first, so it is left as it is while files is unset,
                // that is while it could not be read.
                if (files == null) return true;
                StreamWriter file_writer = File.CreateText(path + "\\" + filename);
                for (int i = 0; i < number_of_files; i++)
                {
                    if (name == files[i].name)
                        files[i].Update_File(filename_with_path);

                    // To_Line reads each file's last-write time from disk, so a rewrite refreshes
                    // the times of all four entries, not only the changed one.
                    file_writer.WriteLine(files[i].To_Line());
                }
                file_writer.Close();

                //also update the file in the main load folder if they exist at the same location
                //for example: \Load and \Load\Projects\xxx

                string parent_path = path.Substring(0, Application.StartupPath.Length - 13);
                if (parent_path.Substring(parent_path.Length - 6, 5) == "\\Load")
                    File.Copy(path+"\\"+filename, parent_path + "\\" + filename, true);
            }
            catch (Exception ex) 
            {
                MessageBox.Show(Convert.ToString(ex), "Skipped the latest version file checking");
            }
            return true;
        }
    };

    public class file_class
    {
        /// <summary>
        /// Matched against the name argument of Update_Latest_Versions_File, for example "master
        /// firmware".
        /// </summary>
        public string name;
        /// <summary>
        /// Holds a folder path, not a version number; the tracked file is
        /// current_version\file_name.
        /// </summary>
        private string current_version;
        private string root_dir;
        private string part_number;
        private string file_name;
        public DateTime current_date_time;

        /// <summary>
        /// Splits "folder,time" at the first comma. An empty or null line returns false and changes
        /// nothing. The time is parsed with the invariant culture, and unparsable text throws
        /// FormatException to the caller.
        /// </summary>
        public bool Init_From_Line(string text)
        {
            if (String.IsNullOrEmpty(text)) return false;
            char[] fileline_separ = { ',' };
            current_version = Get_Next_Element(ref text, fileline_separ);
            string date_time = Get_Next_Element(ref text, fileline_separ);
            CultureInfo enUS = new CultureInfo("en-US");
            current_date_time = Convert.ToDateTime(date_time, CultureInfo.InvariantCulture);
            return true;
        }
        public string To_Line()
        {
            // The time is the file's current last-write time, formatted by DateTime.ToString in
            // the current culture.
            return String.Format("{0:S},{1:S}", current_version, File.GetLastWriteTime(current_version +"\\"+ file_name).ToString());
        }
        /// <summary>
        /// Takes a new folder only if the path contains file_name without ".out" and file_name
        /// exists in the folder just before it. Example: file_name "main.out" and
        /// "D:\Rel\X-04\main.out" give IndexOf 13; subtracting 1 drops the backslash, so the new
        /// folder is "D:\Rel\X-04".
        /// </summary>
        public bool Update_File(string filename_with_path)
        {
            try
            {
                if (!filename_with_path.Contains(file_name.Replace(".out", "")))
                {
                    MessageBox.Show("Filename does not match", "Error");
                    return false;
                }
                string new_path = filename_with_path.Substring(0, filename_with_path.IndexOf(file_name) - 1);
                if (File.Exists(new_path + "\\" + file_name))
                {
                    current_version = new_path;
                    return true;
                }
                else
                {
                    MessageBox.Show("File does not exist", "Error");
                    return false;
                }
            }
            catch 
            {
                // The path holds the name without ".out" but not the whole file name, so the cut
                // fails. current_version keeps its old value.
                MessageBox.Show("Filename does not match", "Error");
                return false;
            }
        }

        public file_class(string in_name, string in_file_name, string in_root_dir, string in_part_number)
        {
            name = in_name;
            root_dir = in_root_dir;
            part_number = in_part_number;
            file_name = in_file_name;
        }
        /// <summary>
        /// Probes root_dir\&lt;part number&gt;-01, -02 and so on, and returns the last one that
        /// exists. It stops at the first gap, so with -01, -02 and -04 present it returns -02. It
        /// returns "" when -01 is missing. The format pads to two digits, and 100 prints as "100".
        /// </summary>
        public string Find_Last_Version()
        {
 
            string path_n_pn;
            string full_path = "";
            int version_counter = 0;
            bool exists;
            do
            {
                version_counter++;
                path_n_pn = String.Format("{0:S}\\{1:S}-{2:00}", root_dir, part_number, version_counter);
                exists = Directory.Exists(path_n_pn);
                if (exists)
                {
                    full_path = path_n_pn;
                }
            }
            while (exists);

            return full_path;
        }
        /// <summary>
        /// Warns and returns false when the recorded folder differs from the newest folder, or when
        /// the newest file's last-write time text differs from the recorded time text. Both times
        /// are formatted with ToString, so they are compared as strings. If no numbered folder
        /// exists, last_version is "".
        /// </summary>
        public bool Check_Last_Version()
        {
            string last_version =  Find_Last_Version();
            string last_date_modified = File.GetLastWriteTime(last_version +"\\"+ file_name).ToString();
            string warning;
            if (current_version != last_version || last_date_modified != current_date_time.ToString())
            {
                warning = String.Format("The \"{0:S}\" file was copied from \"{1:S}\\\" and it may not be the latest version\r\n\r\n" +
                                                "The latest version is:\r\nLocation: {2:S}\\\r\nFile name: {3:S}\r\nDate modified: {4:S}",
                                                name,
                                                current_version,
                                                last_version,
                                                file_name,
                                                last_date_modified);
                MessageBox.Show(warning, "Warning");
                return false;
            }
            else return true;
        }
        /// <summary>
        /// Returns the text before the first separator found, trying the separators in order, and
        /// removes that text and the separator from line. "D:\Rel\X-03,t" gives "D:\Rel\X-03" and
        /// leaves "t". Without a separator, the whole line is returned and line becomes empty. An
        /// empty or null line returns a one-character NUL string.
        /// </summary>
        private string Get_Next_Element(ref string line, char[] separators)
        {
            string element = "\0";
            int index = 0;
            int i;
            bool found_separator = false;
            if (String.IsNullOrEmpty(line)) return element;
            for (i = 0; i < separators.Length; i++)
            {
                try
                {
                    index = line.IndexOf(separators[i]);
                    if (index >= 0)
                    {
                        found_separator = true;
                        break;
                    }
                }
                catch (Exception) { }
            }
            if (!found_separator)
            {
                index = line.Length;
                element = line.Substring(0, index);
                line = line.Substring(index);
            }
            else
            {
                element = line.Substring(0, index);
                line = line.Substring(index + 1);
            }
            return element;
        }
    }
}
