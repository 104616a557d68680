/*
 * Shows a block of 16-bit EEPROM words as a grid of typed, scaled values and converts between that
 * word buffer, the grid, comma-separated text records and a C struct declaration. EEPROM_structure
 * reads a layout file with one variable per line and builds an EEPROM_variable for each. All the
 * variables share one Int16 buffer, in which word 0 holds the size and word 1 a calibrated flag.
 * Each variable keeps its raw bits in data, writes them into its own words and shows them times
 * its scale in its grid row. Finishing a cell edit writes the value back through the structure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace FWLoaderMainForm
{
    public class constants_eeprom : Form
    {


        /// <summary>
        /// Holds one layout variable. Its type decides how many buffer words it takes and how the
        /// bits in data are read, and gain converts between the raw number and the shown value. The
        /// update methods keep data and the buffer words in step and then redraw the row.
        /// </summary>
        private class EEPROM_variable
        {
            public string name;
            public bool has_copy;
            private Boolean is_constant;
            private string type;
            public string dsp_type;
            private int IQ;
            /// <summary>
            /// Raw value as a 32-bit pattern: either the IEEE bits of a float or the integer
            /// itself. One-word types read only its low 16 bits.
            /// </summary>
            private int data;
            private int row_index;
            private DataGridView datagrid;
            /// <summary>
            /// The scale already divided by 2^IQ, so a displayed value is the raw value times gain.
            /// </summary>
            double gain;
            public int size_in_words;
            public int buffer_index;
            private Int16[] buffer;
            public bool has_align;


            public EEPROM_variable(string input_type, string input_name, Int16[] input_buffer, int input_buffer_index, Boolean input_is_constant, Boolean input_has_copy, int input_IQ, DataGridView input_datagrid, double input_gain)
            {
                string[] grid_row = new string[2];

                name = input_name;
                type = input_type;
                IQ = input_IQ;
                datagrid = input_datagrid;
                grid_row[0] = name;
                grid_row[1] = "";
                this.datagrid.Rows.Add(grid_row);
                // Example: IQ 15 with an input gain of 1 gives 1/32768, so a raw 16384 shows as
                // 0.5.
                this.gain = input_gain / Math.Pow(2, IQ);
                // The grid keeps its blank new-row line last, so the row just added is second from
                // the end. Because rows are added in element order, the row index equals the
                // element index.
                this.row_index = datagrid.RowCount - 2;
                has_copy = input_has_copy;
                
                buffer = input_buffer;
                buffer_index = input_buffer_index;
                is_constant = input_is_constant;
                data = 0;
                // A type outside these five gets no words and an empty display, so a misspelled
                // type in the layout takes no buffer space.
                switch (this.type)
                {
                    case "float":
                        size_in_words = 2;
                        dsp_type = "float";
                        break;
                    case "long":
                        size_in_words = 2;
                        dsp_type = "long";
                        break;
                    case "ulong":
                        size_in_words = 2;
                        dsp_type = "unsigned long";
                        break;
                    case "int":
                        size_in_words = 1;
                        dsp_type = "int";
                        break;
                    case "uint":
                        size_in_words = 1;
                        dsp_type = "unsigned int";
                        break;
                    default:
                        size_in_words = 0;
                        break;
                }
                // A two-word value that falls on an odd word moves to the next even word, and the
                // skipped word becomes the align member that Write_Code_File declares. Example:
                // after an int at word 2, a long due at word 3 is placed at word 4.
                if ((buffer_index & 1) == 1 && size_in_words == 2)
                {
                    buffer_index++;
                    has_align = true;
                }
                else
                    has_align = false;
                if (this.is_constant)
                    this.datagrid.Rows[this.row_index].DefaultCellStyle.BackColor = Color.LightGray;
            }

            /// <summary>
            /// Parses the cell text, divides it by gain to get the raw value and stores it low word
            /// first. Bad text and values outside the type's range throw out to the caller. The
            /// closing redraw shows the value as it was actually stored, after rounding; for
            /// example, with gain 1/32768 an entry of 0.25 stores 8192.
            /// </summary>
            unsafe public void Update_From_Grid()
            {
                float float_result;
                string data_string = datagrid.Rows[row_index].Cells[1].Value.ToString();

                switch (this.type)
                {
                    case "float":
                        float_result = Convert.ToSingle(data_string)/(float)gain;
                        // The float's bits are reinterpreted as an int rather than converted, so
                        // the buffer receives the IEEE pattern.
                        data = Convert.ToInt32(*(int*)&float_result);
                        buffer[buffer_index] = (Int16)data;
                        buffer[buffer_index + 1] = (Int16)(data >> 16);
                        break;
                    case "long":
                        data = Convert.ToInt32(Convert.ToDouble(data_string)/gain);
                        buffer[buffer_index] = (Int16)data;
                        buffer[buffer_index + 1] = (Int16)(data >> 16);
                        break;
                    case "ulong":
                        data = (int)(Convert.ToUInt32(Convert.ToDouble(data_string)/gain));
                        buffer[buffer_index] = (Int16)data;
                        buffer[buffer_index + 1] = (Int16)(data >> 16);
                        break;
                    case "int":
                        data = Convert.ToInt16(Convert.ToDouble(data_string)/gain);
                        buffer[buffer_index] = (Int16)data;
                        break;
                    case "uint":
                        data = Convert.ToUInt16(Convert.ToDouble(data_string)/gain);
                        buffer[buffer_index] = (Int16)data;
                        break;
                }
                Refresh_Grid();
            }

            /// <summary>
            /// Either loads this variable from the buffer or writes its held value back into the
            /// buffer. When only constants are wanted, a non-constant variable overwrites its words
            /// with what it held, so those words keep their earlier values rather than the incoming
            /// ones.
            /// </summary>
            public void Update_From_Buffer(Boolean constants_only)
            {
                if ((constants_only && is_constant) || !constants_only)
                {
                    if (size_in_words == 2)
                        data = (buffer[buffer_index] & 0xFFFF) + (buffer[buffer_index + 1] << 16);
                    else
                        data = buffer[buffer_index] & 0xFFFF;
                }
                else
                {
                    if (size_in_words == 2)
                    {
                        buffer[buffer_index] = (Int16)data;
                        buffer[buffer_index + 1] = (Int16)(data >> 16);
                    }
                    else if (size_in_words == 1)
                        buffer[buffer_index] = (Int16)data;
                }
                Refresh_Grid();
            }

            /// <summary>
            /// Takes text holding the raw value with no gain applied, the form that ToString writes
            /// and Update_From_Line reads back. Unlike the grid path, text that does not convert is
            /// logged and the variable's words are set to zero instead of throwing.
            /// </summary>
            unsafe public void Update_From_String(string text_data)
            {
                float float_result;
                try
                {
                    switch (this.type)
                    {
                        case "float":
                            float_result = Convert.ToSingle(text_data);
                            data = Convert.ToInt32(*(int*)&float_result);
                        	buffer[buffer_index] = (Int16)data;
                        	buffer[buffer_index + 1] = (Int16)(data >> 16);
                            break;
                        case "long":
                            data = Convert.ToInt32(Convert.ToDouble(text_data));
                            buffer[buffer_index] = (Int16)data;
                            buffer[buffer_index + 1] = (Int16)(data >> 16);
                            break;
                        case "ulong":
                            data = (int)(Convert.ToUInt32(Convert.ToDouble(text_data)));
                            buffer[buffer_index] = (Int16)data;
                            buffer[buffer_index + 1] = (Int16)(data >> 16);
                            break;
                        case "int":
                            data = Convert.ToInt16(Convert.ToDouble(text_data));
                            buffer[buffer_index] = (Int16)data;
                            break;
                        case "uint":
                            data = Convert.ToUInt16(Convert.ToDouble(text_data));
                            buffer[buffer_index] = (Int16)data;
                            break;
                    }
                }
                catch (Exception)
                {
                    Program.main_form.Show_and_Save_Log("UPS conversion encountered: " + text_data, Program.main_form.show_debug_messages);
                    switch (this.type)
                    {
                        case "float":
                            data = 0;
                            buffer[buffer_index] = (Int16)data;
                            buffer[buffer_index + 1] = (Int16)(data >> 16);
                            break;
                        case "long":
                            data = 0;
                            buffer[buffer_index] = (Int16)data;
                            buffer[buffer_index + 1] = (Int16)(data >> 16);
                            break;
                        case "ulong":
                            data = 0;
                            buffer[buffer_index] = (Int16)data;
                            buffer[buffer_index + 1] = (Int16)(data >> 16);
                            break;
                        case "int":
                            data = 0;
                            buffer[buffer_index] = (Int16)data;
                            break;
                        case "uint":
                            data = 0;
                            buffer[buffer_index] = (Int16)data;
                            break;
                    }
                }
                Refresh_Grid();
            }

            /// <summary>
            /// Formats the raw value with seven decimals, reading data's bits as the variable's
            /// type and leaving gain out. For one-word types the pointer reads the first two bytes
            /// of data, which are its low half on a little-endian host.
            /// </summary>
            unsafe public override string ToString()
            {
                string result;
                int data_copy = data;

                switch (this.type)
                {
                    case "float":
                        result = String.Format("{0:0.0000000}", *(float*)&data_copy);
                        break;
                    case "long":
                        result = String.Format("{0:0.0000000}", *(int*)&data_copy);
                        break;
                    case "ulong":
                        result = String.Format("{0:0.0000000}", *(uint*)&data_copy);
                        break;
                    case "int":
                        result = String.Format("{0:0.0000000}", *(Int16*)&data_copy);
                        break;
                    case "uint":
                        result = String.Format("{0:0.0000000}", *(UInt16*)&data_copy);
                        break;
                    default:
                        result = "";
                        break;
                }
                return result;
            }

            /// <summary>
            /// Reads data the same way as ToString but multiplies it by gain, so the grid shows
            /// scaled values while saved records hold raw ones. Setting the cell here does not
            /// raise the end-edit event.
            /// </summary>
            unsafe public void Refresh_Grid()
            {
                string result;
                int data_copy = data;

                switch (this.type)
                {
                    case "float":
                        result = String.Format("{0:0.0000000}", (*(float*)&data_copy)*gain);
                        break;
                    case "long":
                        result = String.Format("{0:0.0000000}", (*(int*)&data_copy) * gain);
                        break;
                    case "ulong":
                        result = String.Format("{0:0.0000000}", (*(uint*)&data_copy) * gain);
                        break;
                    case "int":
                        result = String.Format("{0:0.0000000}", (*(Int16*)&data_copy) * gain);
                        break;
                    case "uint":
                        result = String.Format("{0:0.0000000}", (*(UInt16*)&data_copy) * gain);
                        break;
                    default:
                        result = "";
                        break;
                }
                this.datagrid.Rows[this.row_index].Cells[1].Value = result;
            }

            /// <summary>
            /// Takes a scaled value, as Set_Value passes it, divides it by gain and stores it as
            /// the grid path does. A failed or out-of-range conversion throws before data or the
            /// buffer change. It is then shown in a message box, and the old value stays displayed.
            /// </summary>
            unsafe public void FromDouble(double data_double)
            {
                float float_result;
                try
                {
                    switch (this.type)
                    {
                        case "float":
                            float_result = Convert.ToSingle(data_double)/(float)gain;
                            data = Convert.ToInt32(*(int*)&float_result);
                            buffer[buffer_index] = (Int16)data;
                            buffer[buffer_index + 1] = (Int16)(data >> 16);
                            break;
                        case "long":
                            data = Convert.ToInt32(data_double/gain);
                            buffer[buffer_index] = (Int16)data;
                            buffer[buffer_index + 1] = (Int16)(data >> 16);
                            break;
                        case "ulong":
                            data = (int)(Convert.ToUInt32(data_double/gain));
                            buffer[buffer_index] = (Int16)data;
                            buffer[buffer_index + 1] = (Int16)(data >> 16);
                            break;
                        case "int":
                            data = Convert.ToInt16(data_double/gain);
                            buffer[buffer_index] = (Int16)data;
                            break;
                        case "uint":
                            data = Convert.ToUInt16(data_double/gain);
                            buffer[buffer_index] = (Int16)data;
                            break;
                    }
                }
                catch (Exception Ex)
                {
                    MessageBox.Show("Number conversion error (FromDouble): " + name + " : " + Ex.Message);
                }
                Refresh_Grid();
            }

            /// <summary>
            /// Returns the raw value times gain, the same scaled value the grid shows. An unknown
            /// type gives 0.
            /// </summary>
            unsafe public double ToDouble()
            {
                double result;
                int data_copy = data;

                try
                {
                    switch (this.type)
                    {
                        case "float":
                            result = Convert.ToDouble((*(float*)&data_copy)*gain);
                            break;
                        case "long":
                            result = Convert.ToDouble((*(int*)&data_copy) * gain);
                            break;
                        case "ulong":
                            result = Convert.ToDouble((*(uint*)&data_copy) * gain);
                            break;
                        case "int":
                            result = Convert.ToDouble((*(Int16*)&data_copy) * gain);
                            break;
                        case "uint":
                            result = Convert.ToDouble((*(UInt16*)&data_copy) * gain);
                            break;
                        default:
                            result = 0;
                            break;
                    }
                }
                catch (Exception Ex)
                {
                    MessageBox.Show("Number conversion error (To Double) " + name + " : " + Ex.Message);
                    result = 0;
                }
                return result;
            }
        }


        /// <summary>
        /// Owns the shared word buffer and the element array in order. Element 0 is the calibrated
        /// flag at word 1; elements 1 onward follow the layout file's lines at rising buffer
        /// indices, which Merge_Default_Buffer relies on.
        /// </summary>
        public class EEPROM_structure
        {
            private string name;
            private int element_qty;
            private EEPROM_variable[] elements;
            private int size_in_words;
            private Int16[] constants_and_cal_buffer;
            private DataGridView datagrid;
            char[] file_element_separators;
            /// <summary>
            /// One flag per element, true when the layout line's third field is true. The same flag
            /// marks the variable constant, which shades its row and lets it load when only
            /// constants are wanted.
            /// </summary>
            private bool[] merge_default_constants;

            /// <summary>
            /// Cuts the next field off the front of line and returns it. Separators are tried in
            /// array order, not by position, so a space anywhere in the line wins over an earlier
            /// comma. With no separator, the whole remainder is returned and line becomes empty;
            /// two adjacent separators give an empty field.
            /// </summary>
            string Get_Next_Element(ref string line, char[] separators)
            {
                string result;
                int index = 0;
                int j;
                bool found = false;

                for (j = 0; j < separators.Length; j++)
                {
                    index = line.IndexOf(separators[j]);
                    if (index >= 0)
                    {
                        found = true;
                        break;
                    }
                }
                if (found == false)
                {
                    index = line.Length;
                    result = line.Substring(0, index);
                    line = line.Substring(index);
                }
                else
                {
                    result = line.Substring(0, index);
                    line = line.Substring(index + 1);
                }
                return result;
            }


            /// <summary>
            /// Reads the layout file twice, first to count its lines and then to build the
            /// elements. Each line holds type, name, merge flag, copy flag, IQ and gain; for
            /// example, int speed_gain,true,false,15,1 splits at the space and then at each comma.
            /// If the file cannot be opened, the error is shown and the constructor returns with
            /// elements and the buffer left null.
            /// </summary>
            public EEPROM_structure(string input_filename, string input_name, DataGridView input_datagrid)
            {
                file_element_separators = new char[2];
                file_element_separators[0] = ' ';
                file_element_separators[1] = ',';

                string read_line;
                int index = 0;
                StreamReader EEPROM_structure_file;
                try
                {
                    EEPROM_structure_file = File.OpenText(input_filename);
                }
                catch (Exception Ex)
                {
                    MessageBox.Show(Convert.ToString(Ex), "Problem with structure file");
                    return;
                }
                // Starts at 1 to count element 0, so element_qty ends one above the number of
                // lines.
                element_qty = 1;
                while (EEPROM_structure_file.EndOfStream == false)
                {
                    element_qty++;
                    EEPROM_structure_file.ReadLine();
                }
                EEPROM_structure_file.Close();
                // Two words per element plus one is enough for any layout, because a padding word
                // can only follow a one-word element.
                constants_and_cal_buffer = new Int16[element_qty * 2 + 1];
                elements = new EEPROM_variable[element_qty+1];
                merge_default_constants = new bool[element_qty+1];
                EEPROM_structure_file = File.OpenText(input_filename);
                datagrid = input_datagrid;
                name = input_name;
                // Words 0 and 1 hold the size and the calibrated flag, so the first file variable
                // starts at word 2.
                index = 2;
                elements[0] = new EEPROM_variable("uint", "calibrated", constants_and_cal_buffer, 1, false, false, 0, this.datagrid, 1);

                // A line that does not parse throws out of the constructor, and the file is closed
                // on the way out.
                try
                {
                for (int i = 1; i < element_qty; i++)
                {
                    read_line = EEPROM_structure_file.ReadLine();
                    string type = Get_Next_Element(ref read_line, file_element_separators);
                    string name = Get_Next_Element(ref read_line, file_element_separators);
                    if (Get_Next_Element(ref read_line, file_element_separators).ToLower() == "true")
                        merge_default_constants[i] = true;
                    else
                        merge_default_constants[i] = false;
                    bool has_copy;
                    if (Get_Next_Element(ref read_line, file_element_separators).ToLower() == "true")
                        has_copy = true;
                    else
                        has_copy = false;
                    int IQ = Convert.ToInt32(Get_Next_Element(ref read_line, file_element_separators));
                    double gain = Convert.ToDouble(Get_Next_Element(ref read_line, file_element_separators));
                    elements[i] = new EEPROM_variable(type, name, constants_and_cal_buffer, index, merge_default_constants[i], has_copy, IQ, this.datagrid, gain); 
                    // The next element starts right after this one's possibly shifted position,
                    // which keeps the layout packed.
                    index = elements[i].buffer_index + elements[i].size_in_words;
                }
                }
                finally
                {
                    EEPROM_structure_file.Close();
                }
                // Example: an int at word 2 and a long moved to word 4 end at 6, which is already
                // even; one more int at word 6 would end at 7, rounded up to 8.
                size_in_words = elements[element_qty-1].buffer_index + elements[element_qty-1].size_in_words;
                if ((size_in_words & 1) == 1)//  always even
                    size_in_words++;
                // Word 0 records the layout size, and the calibrated flag starts cleared.
                constants_and_cal_buffer[0] = (Int16)(size_in_words);
                constants_and_cal_buffer[1] = 0;
            }

            /// <summary>
            /// Writes a C typedef whose members follow the buffer word by word: amount_words for
            /// word 0, then every element including calibrated. An aligned element is preceded by
            /// an int padding member, and each int member stands for one word. EEPROM_STRUCT_SIZE
            /// gives the rounded word count. A file that cannot be created is reported, and the
            /// method returns false.
            /// </summary>
            public Boolean Write_Code_File(string filename)
            {

                int i;
                string comment_text;
                StreamWriter code_file;
                try
                {
                    code_file = File.CreateText(filename);
                }
                catch (Exception Ex)
                {
                    MessageBox.Show(Convert.ToString(Ex), "\r\nWrite_Code_File: problem with the database file");
                    return false;
                }
                code_file.WriteLine("typedef struct");
                code_file.WriteLine("{");
                code_file.WriteLine("\tint amount_words;");
                for (i = 0; i < element_qty; i++)
                {
                    if (elements[i].has_align)
                        code_file.WriteLine("\tint align" + Convert.ToString(i) + ";");
                    if (elements[i].has_copy)
                        comment_text = " // has copy";
                    else
                        comment_text = "";
                    code_file.WriteLine("\t" + elements[i].dsp_type + " " + elements[i].name + ";" + comment_text);
                }
                code_file.WriteLine("} Record_EEPROM;");
                code_file.WriteLine("#define EEPROM_STRUCT_SIZE " + Convert.ToString(size_in_words));
                code_file.Close();
                return true;
            }

            /// <summary>
            /// Copies the first size_in_words words of the incoming image, which must be at least
            /// that long. It then rejects an image whose own size word is larger than this layout;
            /// otherwise each element loads from the buffer or writes back into it, as
            /// constants_only selects.
            /// </summary>
            public Boolean Update_From_Buffer(Int16[] input_buffer, Boolean constants_only)
            {
                int i;

                for (i = 0; i < size_in_words; i++)
                    constants_and_cal_buffer[i] = input_buffer[i];
                if (constants_and_cal_buffer[0] > size_in_words)
                {
                    MessageBox.Show("Data size too big");
                    Program.main_form.Show_and_Save_Log("Update_From_Buffer data size too big\r\n", Program.main_form.show_debug_messages);
                    return false;
                }
                else
                {
                    for (i = 0; i < element_qty; i++)
                        elements[i].Update_From_Buffer(constants_only);
                    return true;
                }
            }

            /// <summary>
            /// Returns the first word index where the held buffer and the input differ, or -1 when
            /// all size_in_words words match. Word 0, the size, is compared too.
            /// </summary>
            public int Compare_Buffer(Int16[] input_buffer)
            {
                int i;

                for (i = 0; i < size_in_words; i++)
                    if (constants_and_cal_buffer[i] != input_buffer[i])
                        return i;
                return -1;
            }



            /// <summary>
            /// Builds one comma-terminated record: a ten-digit serial, the short date, the 24-hour
            /// time, the AM/PM designator, the word count and then each element's raw value. The
            /// date and designator follow the current culture. Each value keeps the seven-decimal
            /// text from ToString, because the format string does not change a string argument.
            /// </summary>
            public string Write_To_Line(uint serial_number)
            {
                string result = string.Format("{0:0000000000},", serial_number);
                int i;
                result = result + System.DateTime.Now.ToString("d") + "," + System.DateTime.Now.ToString("HH:mm:ss") + "," + System.DateTime.Now.ToString("tt") + ",";
                result += string.Format("{0:0},", size_in_words);
                for (i = 0; i < element_qty; i++)
                {
                 	result += string.Format("{0:0.00000000},", elements[i].ToString());
                }
                return result;
            }

            /// <summary>
            /// Returns the scaled value of the first element with that name. An unknown name
            /// returns 0, which looks the same as a stored zero.
            /// </summary>
            public double Get_Value(string var_name)
            {
                for (int i = 0; i < element_qty; i++)
                {
                    if (elements[i].name == var_name)
                        return elements[i].ToDouble();
                }
                return 0;
            }

            /// <summary>
            /// Stores a scaled value into the first element with that name. An unknown name is
            /// ignored without any message.
            /// </summary>
            public void Set_Value(string var_name, double value)
            {
                for (int i = 0; i < element_qty; i++)
                {
                    if (elements[i].name == var_name)
                    {
                        elements[i].FromDouble(value);
                        return;
                    }
                }
            }

            /// <summary>
            /// Reads a record in Write_To_Line's layout. The first four fields are skipped, the
            /// fifth is the word count, and the rest feed the elements in order as raw values. A
            /// record from a larger layout is rejected before any element changes, and a size field
            /// that is not a number throws. Missing trailing values arrive as empty text and are
            /// zeroed, while word 0 keeps this layout's size.
            /// </summary>
            public bool Update_From_Line(string line)
            {

                int i;
                int index = 0;
                int part = 0;
                String text;

                // Five header fields plus one field per element gives element_qty + 5 passes.
                for (i = 0; i < element_qty + 5; i++)
                {
                    if (part == 5)
                    {
                        text = Get_Next_Element(ref line, file_element_separators);
                        elements[index].Update_From_String(text);
                        index++;
                    }
                    else if (part == 4)
                    {
                        part++;
                        text = Get_Next_Element(ref line, file_element_separators);
                        if (Convert.ToInt32(text) > size_in_words)
                        {
                            MessageBox.Show("Data size too big");
                            Program.main_form.Show_and_Save_Log("Update_From_Line data size too big\r\n", Program.main_form.show_debug_messages);
                            return false;
                        }
                    }
                    else
                    {
                        part++;
                        text = Get_Next_Element(ref line, file_element_separators);
                    }
                }
                return true;
            }

            /// <summary>
            /// output_buffer must hold at least size_in_words words.
            /// </summary>
            public void Update_Buffer(Int16[] output_buffer)
            {
                for (int i = 0; i < size_in_words; i++)
                {
                    output_buffer[i] = constants_and_cal_buffer[i];
                }
            }

            /// <summary>
            /// Each word takes the default when it lies inside an element whose merge flag is set.
            /// Word 0, the size, and word 1, the calibrated flag, always come from the calibration
            /// buffer.
            /// </summary>
            public void Merge_Default_Buffer(Int16[] output_buffer, Int16[] calibration_buffer, Int16[] default_buffer)
            {
                for (int i = 0; i < size_in_words; i++)
                {
                    // k is the last element starting at or before word i, the one word i can lie in.
                    int k = element_qty - 1;
                    // Example: element 1 at words 2 and 3 has its merge flag set and element 2 at
                    // word 4 does not. Word 3 stops the search at k 1 and takes the default, while
                    // word 4 stops at k 2 and keeps the calibration word.
                    while (k > 0 && elements[k].buffer_index > i)
                        k--;
                    // A padding word in front of an aligned element lies past the end of the
                    // previous element, so it takes the calibration word, as does the rounding
                    // word at the end.
                    if (k > 0 && i < elements[k].buffer_index + elements[k].size_in_words && merge_default_constants[k])
                        output_buffer[i] = default_buffer[i];
                    else
                        output_buffer[i] = calibration_buffer[i];
                }
            }
            
            /// <summary>
            /// Depends on grid rows matching element indices. Anything it throws is handled by the
            /// form's end-edit handler.
            /// </summary>
            public void Update_From_Grid(int row_index)
            {
                elements[row_index].Update_From_Grid();
            }
            public void Refresh_Grid()
            {
                for (int i = 0; i < element_qty; i++)
                    elements[i].Refresh_Grid();
            }

        }


        
        /// <summary>
        /// InitializeComponent has to run first, because the structure adds its rows to
        /// datagrid_EEPROM. The title replaces the designer's text.
        /// </summary>
        public constants_eeprom(string filename, string title)
        {
            InitializeComponent();
            this.Text = title;
            constants = new EEPROM_structure(filename, "Default values", this.datagrid_EEPROM);
        }

        public EEPROM_structure constants;

        /// <summary>
        /// Only the value column is converted back into the buffer. A value that does not
        /// convert, a cleared cell or the blank new-row line is reported and the grid shows the
        /// held values again.
        /// </summary>
        private void datagrid_EEPROM_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.ColumnIndex == 1)
                    constants.Update_From_Grid(e.RowIndex);
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Number conversion error (Update_From_Grid): " + Ex.Message);
                constants.Refresh_Grid();
            }
        }

        /// <summary>
        /// Redraws every row from the values held in the structure.
        /// </summary>
        private void button_refresh_Click(object sender, EventArgs e)
        {
            constants.Refresh_Grid();
        }

        private void button_upload_Click(object sender, EventArgs e)
        {
            
        }

        private System.ComponentModel.IContainer components = null;
        private DataGridView datagrid_EEPROM;
        private DataGridViewTextBoxColumn Register;
        private DataGridViewTextBoxColumn Value;
        private Button button_refresh;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form starts minimized and centered on its parent. The grid has a name column and a
        /// value column and keeps its new-row line, which the row index arithmetic depends on.
        /// </summary>
        private void InitializeComponent()
        {
            this.datagrid_EEPROM = new System.Windows.Forms.DataGridView();
            this.Register = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.button_refresh = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.datagrid_EEPROM)).BeginInit();
            this.SuspendLayout();
            // 
            // datagrid_EEPROM
            // 
            this.datagrid_EEPROM.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.datagrid_EEPROM.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.datagrid_EEPROM.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Register,
            this.Value});
            this.datagrid_EEPROM.Location = new System.Drawing.Point(9, 9);
            this.datagrid_EEPROM.Margin = new System.Windows.Forms.Padding(2);
            this.datagrid_EEPROM.Name = "datagrid_EEPROM";
            this.datagrid_EEPROM.RowTemplate.Height = 24;
            this.datagrid_EEPROM.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.datagrid_EEPROM.Size = new System.Drawing.Size(428, 377);
            this.datagrid_EEPROM.TabIndex = 37;
            this.datagrid_EEPROM.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.datagrid_EEPROM_CellEndEdit);
            // 
            // Register
            // 
            this.Register.HeaderText = "Register";
            this.Register.Name = "Register";
            // 
            // Value
            // 
            this.Value.HeaderText = "Value";
            this.Value.Name = "Value";
            // 
            // button_refresh
            // 
            this.button_refresh.Location = new System.Drawing.Point(9, 401);
            this.button_refresh.Margin = new System.Windows.Forms.Padding(2);
            this.button_refresh.Name = "button_refresh";
            this.button_refresh.Size = new System.Drawing.Size(94, 24);
            this.button_refresh.TabIndex = 38;
            this.button_refresh.Text = "Refresh";
            this.button_refresh.UseVisualStyleBackColor = true;
            this.button_refresh.Click += new System.EventHandler(this.button_refresh_Click);
            // 
            // constants_eeprom
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(446, 434);
            this.Controls.Add(this.button_refresh);
            this.Controls.Add(this.datagrid_EEPROM);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "constants_eeprom";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Constants EEPROM";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            ((System.ComponentModel.ISupportInitialize)(this.datagrid_EEPROM)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
