using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;

namespace MelleDor.DAL
{
    /// <summary>
    /// The one SQLite connection of the app, to a file in the app's data folder. It is reopened when
    /// that folder changes (another data folder means another device state).
    /// </summary>
    public static class Database
    {
        public const string FileName = "melledor.db3";

        internal static readonly object Locker = new object();
        static SQLiteConnection connection;
        static readonly HashSet<Type> tables = new HashSet<Type>();

        /// <summary>The full path of the database file.</summary>
        public static string FilePath
        {
            get { return Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, FileName); }
        }

        /// <summary>The connection, with the table of <typeparamref name="T"/> created on first use.</summary>
        internal static SQLiteConnection For<T>() where T : new()
        {
            var path = FilePath;
            if (connection == null || connection.DatabasePath != path)
            {
                connection?.Close();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                connection = new SQLiteConnection(path);
                tables.Clear();
            }
            if (tables.Add(typeof(T)))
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

        /// <summary>Closes the connection, e.g. before the database file is deleted.</summary>
        public static void Close()
        {
            lock (Locker)
            {
                connection?.Close();
                connection = null;
                tables.Clear();
            }
        }
    }

    /// <summary>
    /// Rows that belong to one account: every call is limited to the rows of the account it is given,
    /// and a saved row gets that account's id. Server ids are kept.
    /// </summary>
    public abstract class AccountScopedRepository<T> where T : new()
    {
        static TableMapping Mapping(SQLiteConnection db) => db.GetMapping<T>();

        static string Select(SQLiteConnection db) => "select * from \"" + Mapping(db).TableName + "\" where AccountId = ?";

        public static T Get(Core.Model.Account account, int id)
        {
            lock (Database.Locker)
            {
                var db = Database.For<T>();
                return db.Query<T>(Select(db) + " and \"" + Mapping(db).PK.Name + "\" = ?", account.Id, id).FirstOrDefault();
            }
        }

        public static IEnumerable<T> GetAll(Core.Model.Account account)
        {
            lock (Database.Locker)
            {
                var db = Database.For<T>();
                return db.Query<T>(Select(db), account.Id);
            }
        }

        /// <summary>The account's rows of which <paramref name="column"/> holds <paramref name="value"/>.</summary>
        protected static IEnumerable<T> GetAll(Core.Model.Account account, string column, object value)
        {
            lock (Database.Locker)
            {
                var db = Database.For<T>();
                return db.Query<T>(Select(db) + " and \"" + column + "\" = ?", account.Id, value);
            }
        }

        public static int Save(Core.Model.Account account, T item)
        {
            lock (Database.Locker)
            {
                var db = Database.For<T>();
                Mapping(db).FindColumn("AccountId").SetValue(item, account.Id);
                return Database.Store(db, item);
            }
        }

        public static int SaveAll(Core.Model.Account account, List<T> items)
        {
            var count = 0;
            lock (Database.Locker)
            {
                Database.For<T>().RunInTransaction(() => items.ForEach(o => count += Save(account, o)));
            }
            return count;
        }

        public static int Delete(Core.Model.Account account, int id)
        {
            lock (Database.Locker)
            {
                var db = Database.For<T>();
                return db.Execute("delete from \"" + Mapping(db).TableName + "\" where AccountId = ? and \"" + Mapping(db).PK.Name + "\" = ?", account.Id, id);
            }
        }

        public static int DeleteAll(Core.Model.Account account, List<T> items)
        {
            var count = 0;
            lock (Database.Locker)
            {
                var pk = Mapping(Database.For<T>()).PK;
                items.ForEach(o => count += Delete(account, (int)pk.GetValue(o)));
            }
            return count;
        }

        /// <summary>Deletes the rows of every account.</summary>
        public static int DeleteAll()
        {
            lock (Database.Locker)
            {
                return Database.For<T>().DeleteAll<T>();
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
