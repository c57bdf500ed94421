using System.Data;
using Npgsql;

namespace Database
{
    public class DB
    {
        public DataSet dsdaten = new DataSet();
        string connectionstring;

        public DB(string connectionstring)
        {
            this.connectionstring = connectionstring;
        }

        // Runs the SQL as it is given and adds its rows to dsdaten as a new table.
        public DataTable Get_Tabledata(string sql, bool storedproc, bool fill, params NpgsqlParameter[] parameters)
        {
            using (var connection = new NpgsqlConnection(connectionstring))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                DataTable table = dsdaten.Tables.Add();
                new NpgsqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        // Column 0 is the document's content in base64, column nr its template's number.
        public DataTable Get_Vorlage_By_DokumentID(string dokumentid, bool storedproc, string tempdir, bool fill)
        {
            return Get_Tabledata("select inhalt, vorlagenr as nr from dokument where dokumentid = @id", false, true, new NpgsqlParameter("id", dokumentid));
        }

        // Column 0 is the template's file type, column 1 its application.
        public DataTable Get_ApplicationType_from_Vorlage(int vorlagenr)
        {
            return Get_Tabledata("select dateityp, applikation from vorlage where nr = @nr", false, true, new NpgsqlParameter("nr", vorlagenr));
        }

        // Stores the file's content, in base64, as the document's content.
        public void Save_To_DB(string dokumentid, string file, string bemerkung, int version)
        {
            using (var connection = new NpgsqlConnection(connectionstring))
            using (var command = new NpgsqlCommand("update dokument set inhalt = @inhalt where dokumentid = @id", connection))
            {
                command.Parameters.AddWithValue("inhalt", new Helper.clsFileHelper().Base64FromFile(file));
                command.Parameters.AddWithValue("id", dokumentid);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
