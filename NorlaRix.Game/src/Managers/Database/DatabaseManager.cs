/*
 * Wraps one SQLite connection, opened in the constructor and kept for the object's lifetime, with
 * query and write helpers for subclasses. Every helper goes through Prepare, which binds a
 * dictionary of parameters to '@'-prefixed names, so SQL text must use @key placeholders. Fetch
 * reads the first row, FetchAll reads every row, Execute runs one statement, and ExecuteRange runs
 * a batch in a single transaction. The public async methods wrap these helpers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace NorlaRix.Game.Managers.Database
{
    public class DatabaseManager
    {
        protected SqliteConnection Connection { get; set; }

        private readonly object asyncLock = new object();

        protected DatabaseManager(string filename, bool inMemory = false)
        {
            // With inMemory true the filename is ignored and the database lives only as long as
            // this connection; otherwise the file is resolved against the process's current
            // working directory.
            Connection = new SqliteConnection($"Data Source={(inMemory ? ":memory:" : System.IO.Path.Combine(System.Environment.CurrentDirectory, filename))};");
            raw.SetProvider(new SQLite3Provider_e_sqlite3());
            Connection.Open();
        }

        private SqliteCommand Prepare(string query, Dictionary<string, object> parameters)
        {
            var command = Connection.CreateCommand();
            command.CommandText = query;

            if (parameters is null)
            {
                return command;
            };

            foreach (var parameter in parameters)
            {
                // Each key gets an '@' prefix, so a key 'id' binds to '@id' in the query text.
                command.Parameters.AddWithValue("@" + parameter.Key, parameter.Value);
            }

            return command;
        }

        protected Dictionary<string, object> Fetch(string query, Dictionary<string, object> parameters = null)
        {
            using var command = Prepare(query, parameters);

            using var result = command.ExecuteReader();
            // No rows gives null rather than an empty dictionary; with rows, only the first is
            // read and the rest are discarded, and two columns of the same name make Add throw.
            if (!result.HasRows)
            {
                return null;
            }

            var values = new Dictionary<string, object>();
            result.Read();

            for (int i = 0; i < result.FieldCount; i++)
            {
                var key = result.GetName(i);
                var value = result.GetValue(i);

                values.Add(key, value);
            }

            return values;
        }

        protected List<Dictionary<string, object>> FetchAll(string query, Dictionary<string, object> parameters = null)
        {
            using var command = Prepare(query, parameters);

            using var result = command.ExecuteReader();
            if (!result.HasRows)
            {
                return [];
            }

            var rows = new List<Dictionary<string, object>>();


            while (result.Read())
            {
                // Each row becomes a dictionary keyed by column name; an empty result returns an
                // empty list, never null.
                rows.Add(Enumerable.Range(0, result.FieldCount).ToDictionary(result.GetName, result.GetValue));
            }

            return rows;
        }

        protected int Execute(string query, Dictionary<string, object> parameters = null)
        {
            // Returns the number of rows the statement changed, as ExecuteNonQuery reports it.
            return Prepare(query, parameters).ExecuteNonQuery();
        }


        /// <summary>
        /// Runs each (SQL, parameters) pair in order inside one transaction; if any statement
        /// throws, the transaction is rolled back and the exception is rethrown, so either all
        /// statements commit or none.
        /// </summary>
        protected void ExecuteRange(IEnumerable<KeyValuePair<string, Dictionary<string, object>>> values)
        {
            var transaction = Connection.BeginTransaction();
            try
            {
                foreach (var value in values)
                {
                    Prepare(value.Key, value.Value).ExecuteNonQuery();
                }
            }
            catch (System.Exception)
            {
                transaction.Rollback();
                throw;
            }

            transaction.Commit();
            transaction.Dispose();
        }

        protected void ExecuteRange(IEnumerable<string> values)
        {
            // Pairs each SQL string with null parameters, which Prepare accepts, then delegates to
            // the other overload.
            var toParse = values.Select(k => new KeyValuePair<string, Dictionary<string, object>>(k, null)).ToList();
            ExecuteRange(toParse);
        }


        /// <summary>
        /// The async helpers only move the synchronous calls onto the thread pool and share one
        /// connection, so concurrent async calls are run one at a time on the same SqliteConnection.
        /// </summary>
        public Task<Dictionary<string, object>> FetchAsync(string query, Dictionary<string, object> parameters = null)
        {
            return Task.Run(() => { lock (asyncLock) { return Fetch(query, parameters); } });
        }
        public Task<List<Dictionary<string, object>>> FetchAllAsync(string query, Dictionary<string, object> parameters = null)
        {
            return Task.Run(() => { lock (asyncLock) { return FetchAll(query, parameters); } });
        }
        public Task ExecuteRangeAsync(IEnumerable<string> values)
        {
            return Task.Run(() => { lock (asyncLock) { ExecuteRange(values); } });
        }
        public Task ExecuteRangeAsync(IEnumerable<KeyValuePair<string, Dictionary<string, object>>> values)
        {
            return Task.Run(() => { lock (asyncLock) { ExecuteRange(values); } });
        }
    }

}
