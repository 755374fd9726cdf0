using MySqlConnector;
using System;
using System.Collections;
using System.Configuration;
using System.Data;

namespace Penny_Drop
{
    /// <summary>
    /// Runs the log database's stored procedures; each Hashtable key is a parameter name.
    /// </summary>
    public class DAL
    {
        /// <summary>Runs the procedure and returns the id that it selects.</summary>
        public int execute_sprc_with_return(string sprcName, Hashtable htIn)
        {
            return Convert.ToInt32(run(sprcName, htIn));
        }

        public void execute_sprc(string sprcName, Hashtable htIn)
        {
            run(sprcName, htIn);
        }

        private object run(string sprcName, Hashtable htIn)
        {
            using (MySqlConnection con = new MySqlConnection(ConfigurationManager.ConnectionStrings["PennyDrop"].ConnectionString))
            using (MySqlCommand cmd = new MySqlCommand(sprcName, con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (DictionaryEntry entry in htIn)
                {
                    cmd.Parameters.AddWithValue((string)entry.Key, entry.Value);
                }
                con.Open();
                return cmd.ExecuteScalar();
            }
        }
    }
}
