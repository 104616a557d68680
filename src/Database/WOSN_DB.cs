/*
 * Looks up a serial number in the WOSN table of the Traveler database and returns the work order,
 * part number and revision of the first matching row through ref parameters. It also screens and
 * rewrites serial numbers on their own. The two methods share no state, and neither calls the
 * other.
 */
using System;
using System.Data;


namespace Database
{
    public class WOSN_DB
    {

        /// <summary>
        /// When no row matches, the three ref arguments keep the values the caller passed in, so a
        /// caller must preset them to notice a miss. Columns are read by position in SELECT order:
        /// WONo goes to work_order, PartNo to part_number and Rev to rev.
        /// </summary>
        public void Get_Info_From_WOSN_DB(string serial_number, ref string part_number, ref string rev, ref string work_order)
        {
            System.Data.SqlClient.SqlConnection myConnection = new System.Data.SqlClient.SqlConnection();
            DataSet WOSN_DataSet = new DataSet();
            
            myConnection.ConnectionString = "Data Source=SQLOLEDB;User ID=<db_user>;Password=<db_password>;Data Source=sql-server.example;Initial Catalog=Traveler";
            // Open sits outside the try, so a failed open throws before any query runs. A failed
            // Fill still closes the connection in the finally before its exception propagates.
            myConnection.Open();

            System.Data.SqlClient.SqlDataAdapter WOSN_DataAdapter;

            string WOSN_SelectSQL = "SELECT WONo,PartNo,Rev FROM WOSN WHERE SerialNo=@SerialNo";
            WOSN_DataAdapter = new System.Data.SqlClient.SqlDataAdapter(WOSN_SelectSQL, myConnection);
            // A null serial is sent as an empty string rather than as a null parameter value.
            WOSN_DataAdapter.SelectCommand.Parameters.AddWithValue("@SerialNo", serial_number ?? "");
            try
            {
                WOSN_DataAdapter.Fill(WOSN_DataSet, "WOSN");
            }
            finally
            {
                myConnection.Close();
            }
            if (WOSN_DataSet.Tables["WOSN"].Rows.Count > 0)
            {
                DataRow working_data_row;
                working_data_row = WOSN_DataSet.Tables["WOSN"].Rows[0];
                
                // A NULL column comes back as DBNull, whose ToString is empty, so the field
                // becomes an empty string instead of throwing.
                work_order = working_data_row.ItemArray.GetValue(0).ToString().Trim();
                part_number = working_data_row.ItemArray.GetValue(1).ToString().Trim();				        
                rev = working_data_row.ItemArray.GetValue(2).ToString().Trim();
            }
        }

        //  Processes the serial_number - returns true if the the serial_number is an ASD board
        public bool Process_Serial_Number(ref string serial_number)
        {
            // The ref argument is rewritten even when the method later returns false. Example:
            // S12340ABCDE becomes 12340ABCDE, its fifth character 0 then makes it 1234AABCDE, and
            // the method returns true.
            if (serial_number.Length == 11)
            {
                if (serial_number.Substring(0, 1) != "S")
                    return false;
                serial_number = serial_number.Substring(1, 10);
            }
            // Normalizes a zero in the fifth character to 'A', so only serials with 'A' or 'a'
            // there are accepted. A serial shorter than five characters is not an ASD board.
            if (serial_number.Length < 5)
                return false;
            if (serial_number.Substring(4, 1) == "0")
                serial_number = serial_number.Substring(0, 4) + "A" + serial_number.Substring(5, serial_number.Length-5);
            if (serial_number.Substring(4, 1) != "a" && serial_number.Substring(4, 1) != "A")
                return false;
            return true;
        }
    }
}
