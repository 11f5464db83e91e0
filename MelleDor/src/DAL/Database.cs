using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;

namespace MelleDor.DAL
{
    /// <summary>
    /// The app's SQLite connections, to files in the app's data folder: one for the rows shared by all
    /// accounts and one per account for its own rows (a server row that reaches two accounts is kept
    /// by each). They are reopened when that folder changes (another data folder means another device state).
    /// </summary>
    public static class Database
    {
        public const string FileName = "melledor.db3";

        /// <summary>The start of the name of an account's file, which ends in its id and ".db3".</summary>
        const string AccountFilePrefix = "melledor-";

        internal static readonly object Locker = new object();
        static readonly Dictionary<string, SQLiteConnection> connections = new Dictionary<string, SQLiteConnection>();
        static readonly HashSet<string> tables = new HashSet<string>();
        static string folder;

        static string Folder
        {
            get { return Android.App.Application.Context.FilesDir.AbsolutePath; }
        }

        /// <summary>The full path of the shared database file.</summary>
        public static string FilePath
        {
            get { return Path.Combine(Folder, FileName); }
        }

        /// <summary>The connection to the shared file, with the table of <typeparamref name="T"/> created on first use.</summary>
        internal static SQLiteConnection For<T>() where T : new()
        {
            return Open<T>(FileName);
        }

        /// <summary>The connection to the account's own file, with the table of <typeparamref name="T"/> created on first use.</summary>
        internal static SQLiteConnection For<T>(Core.Model.Account account) where T : new()
        {
            return Open<T>(AccountFilePrefix + account.Id + ".db3");
        }

        /// <summary>The names of the accounts' own files in the data folder.</summary>
        internal static IEnumerable<string> AccountFiles()
        {
            return Directory.Exists(Folder) ? Directory.GetFiles(Folder, AccountFilePrefix + "*.db3").Select(Path.GetFileName) : Enumerable.Empty<string>();
        }

        internal static SQLiteConnection Open<T>(string name) where T : new()
        {
            if (folder != Folder)
            {
                Close();
                folder = Folder;
            }
            var path = Path.Combine(folder, name);
            if (!connections.TryGetValue(path, out var connection))
            {
                Directory.CreateDirectory(folder);
                connection = connections[path] = new SQLiteConnection(path);
            }
            if (tables.Add(name + ":" + typeof(T).FullName))
            {
                connection.CreateTable<T>();
            }
            return connection;
        }

        /// <summary>
        /// Stores the row under its id (a server id is kept, and replaces the row of that id); a new local
        /// row (auto-increment id 0) gets the next free id.
        /// </summary>
        internal static int Store<T>(SQLiteConnection db, T item)
        {
            var pk = db.GetMapping<T>().PK;
            return pk.IsAutoInc && Convert.ToInt64(pk.GetValue(item)) == 0 ? db.Insert(item) : db.InsertOrReplace(item);
        }

        /// <summary>Closes the connections, e.g. before the database files are deleted.</summary>
        public static void Close()
        {
            lock (Locker)
            {
                foreach (var connection in connections.Values)
                {
                    connection.Close();
                }
                connections.Clear();
                tables.Clear();
                folder = null;
            }
        }
    }

    /// <summary>
    /// Rows that belong to one account, kept in that account's own file: every call is limited to the rows
    /// of the account it is given, and a saved row gets that account's id. Server ids are kept.
    /// </summary>
    public abstract class AccountScopedRepository<T> where T : new()
    {
        static TableMapping Mapping(SQLiteConnection db) => db.GetMapping<T>();

        static string Select(SQLiteConnection db) => "select * from \"" + Mapping(db).TableName + "\" where AccountId = ?";

        public static T Get(Core.Model.Account account, int id)
        {
            lock (Database.Locker)
            {
                var db = Database.For<T>(account);
                return db.Query<T>(Select(db) + " and \"" + Mapping(db).PK.Name + "\" = ?", account.Id, id).FirstOrDefault();
            }
        }

        public static IEnumerable<T> GetAll(Core.Model.Account account)
        {
            lock (Database.Locker)
            {
                var db = Database.For<T>(account);
                return db.Query<T>(Select(db), account.Id);
            }
        }

        /// <summary>The account's rows of which <paramref name="column"/> holds <paramref name="value"/>.</summary>
        protected static IEnumerable<T> GetAll(Core.Model.Account account, string column, object value)
        {
            lock (Database.Locker)
            {
                var db = Database.For<T>(account);
                return db.Query<T>(Select(db) + " and \"" + column + "\" = ?", account.Id, value);
            }
        }

        public static int Save(Core.Model.Account account, T item)
        {
            lock (Database.Locker)
            {
                var db = Database.For<T>(account);
                Mapping(db).FindColumn("AccountId").SetValue(item, account.Id);
                return Database.Store(db, item);
            }
        }

        public static int SaveAll(Core.Model.Account account, List<T> items)
        {
            var count = 0;
            lock (Database.Locker)
            {
                Database.For<T>(account).RunInTransaction(() => items.ForEach(o => count += Save(account, o)));
            }
            return count;
        }

        public static int Delete(Core.Model.Account account, int id)
        {
            lock (Database.Locker)
            {
                var db = Database.For<T>(account);
                return db.Execute("delete from \"" + Mapping(db).TableName + "\" where AccountId = ? and \"" + Mapping(db).PK.Name + "\" = ?", account.Id, id);
            }
        }

        public static int DeleteAll(Core.Model.Account account, List<T> items)
        {
            var count = 0;
            lock (Database.Locker)
            {
                var pk = Mapping(Database.For<T>(account)).PK;
                items.ForEach(o => count += Delete(account, (int)pk.GetValue(o)));
            }
            return count;
        }

        /// <summary>Deletes the rows of every account.</summary>
        public static int DeleteAll()
        {
            lock (Database.Locker)
            {
                return Database.AccountFiles().Sum(name => Database.Open<T>(name).DeleteAll<T>());
            }
        }
    }

    /// <summary>
    /// Rows shared by all accounts on the device, stored under their (server) ids.
    /// </summary>
    public abstract class GlobalRepository<T> where T : new()
    {
        public static T Get(int id)
        {
            lock (Database.Locker)
            {
                return Database.For<T>().Find<T>(id);
            }
        }

        public static IEnumerable<T> GetAll()
        {
            lock (Database.Locker)
            {
                return Database.For<T>().Table<T>().ToList();
            }
        }

        public static int Save(T item)
        {
            lock (Database.Locker)
            {
                return Database.Store(Database.For<T>(), item);
            }
        }

        public static int SaveAll(List<T> items)
        {
            var count = 0;
            lock (Database.Locker)
            {
                Database.For<T>().RunInTransaction(() => items.ForEach(o => count += Save(o)));
            }
            return count;
        }

        public static int Delete(int id)
        {
            lock (Database.Locker)
            {
                return Database.For<T>().Delete<T>(id);
            }
        }

        public static int DeleteAll()
        {
            lock (Database.Locker)
            {
                return Database.For<T>().DeleteAll<T>();
            }
        }
    }
}
