/*
 * Wraps one open SQLite connection, either to a file under the current directory or in memory, and
 * runs SQL text on it with optional named parameters. Every query builds its command through
 * Prepare. Fetch and FetchAll turn rows into column-name dictionaries, while Execute and
 * ExecuteRange run statements, the latter inside one transaction. The Async forms run the same
 * calls on the thread pool one at a time through a shared lock; the synchronous forms do not take
 * that lock.
 */
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace NorlaRix.Common
{
    public class DatabaseHandler
    {
        protected SqliteConnection Connection { get; set; }
        private readonly object syncRoot = new object();
        public DatabaseHandler(string Filename, bool virtualDb = false)
        {
            // Path.Combine returns Filename unchanged when it is already rooted, and the path goes
            // unused for an in-memory database.
            string file = Path.Combine(Environment.CurrentDirectory, Filename);

            if (virtualDb)
            {
                Connection = new SqliteConnection("Data Source=:memory:;");
            }
            else
            {
                Connection = new SqliteConnection("Data Source=" + file + ";");
            }

            // Selects the e_sqlite3 native library for SQLitePCL before the connection is opened.
            raw.SetProvider(new SQLite3Provider_e_sqlite3());

            Connection.Open();
        }

        /// <summary>
        /// An in-memory database lasts only as long as this connection stays open.
        /// </summary>
        public DatabaseHandler() : this("", true)
        {
        }

        /// <summary>
        /// Returns null when the query yields no rows; otherwise only the first row is read. A
        /// result with two columns of the same name makes Add throw.
        /// </summary>
        public Dictionary<string, object>? Fetch(string query, Dictionary<string, string>? parameters = null)
        {
            using var stm = Prepare(query, parameters);
            using var reader = stm.ExecuteReader();
            if (!reader.HasRows)
                return null;

            var ret = new Dictionary<string, object>();

            reader.Read();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                object value = reader.GetValue(i);

                ret.Add(name, value);
            }

            return ret;
        }

        public List<Dictionary<string, object>> FetchAll(string query, Dictionary<string, string>? parameters = null)
        {
            using var stm = Prepare(query, parameters);

            using var reader = stm.ExecuteReader();

            // No rows give an empty list rather than null, unlike Fetch.
            if (!reader.HasRows)
                return new List<Dictionary<string, object>>();

            var ret = new List<Dictionary<string, object>>();

            while (reader.Read())
            {
                ret.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
            }

            return ret;
        }

        public int Execute(string query, Dictionary<string, string>? parameters = null)
        {
            var stm = Prepare(query, parameters);

            return stm.ExecuteNonQuery();
        }

        protected void ExecuteRange(IEnumerable<KeyValuePair<string, Dictionary<string, string>?>> values)
        {
            var transaction = Connection.BeginTransaction();

            try
            {
                foreach(var v in values)
                {
                    var stm = Prepare(v.Key, v.Value);
                    
                    stm.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // A failing statement undoes all earlier ones in the batch before the exception is
                // passed on, and Commit runs only when every statement succeeded.
                transaction.Rollback();
                throw ex;
            }

            transaction.Commit();
            transaction.Dispose();
        }

        public void ExecuteRange(IEnumerable<string> values)
        {
            var list = new List<KeyValuePair<string, Dictionary<string, string>?>>();
            foreach (var val in values)
                list.Add(new(val, null));

            ExecuteRange(list);
        }

        /// <summary>
        /// These async forms move the blocking call onto a thread-pool thread and take turns on
        /// the one shared connection.
        /// </summary>
        public Task<Dictionary<string, object>?> FetchAsync(string query, Dictionary<string, string>? parameters = null) => Task.Run(() => { lock (syncRoot) return Fetch(query, parameters); });
        public Task<List<Dictionary<string, object>>> FetchAllAsync(string query, Dictionary<string, string>? parameters = null) => Task.Run(() => { lock (syncRoot) return FetchAll(query, parameters); });
        public Task ExecuteRangeAsync(IEnumerable<string> values) => Task.Run(() => { lock (syncRoot) ExecuteRange(values); });
        public Task ExecuteRangeAsync(IEnumerable<KeyValuePair<string, Dictionary<string, string>?>> values) => Task.Run(() => { lock (syncRoot) ExecuteRange(values); });
        protected SqliteCommand Prepare(string query, Dictionary<string, string>? parameters)
        {
            var stm = Connection.CreateCommand();

            stm.CommandText = query;

            if (parameters != null)
                foreach (var param in parameters)
                    stm.Parameters.AddWithValue("@" + param.Key, param.Value);

            return stm;
        }
    }
}
