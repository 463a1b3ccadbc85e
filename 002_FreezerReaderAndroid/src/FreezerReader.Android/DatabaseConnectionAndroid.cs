/*
 * Dependency for IDatabaseConnection that opens a SQLite connection to FreezerReadersDb.db3 in the
 * app's Personal folder.
 */
using System;
using System.IO;
using Xamarin.Forms;
using SQLite;
using FreezerReader.Droid;

[assembly: Dependency(typeof(DatabaseConnectionAndroid))]
namespace FreezerReader.Droid
{
    public class DatabaseConnectionAndroid : IDatabaseConnection
    {
        private const string DB_NAME = "FreezerReadersDb.db3";
        public SQLiteConnection DbConnection()
        {
     
            var documentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DB_NAME);
            // Each call returns a new connection, and the caller is responsible for disposing it.
            return new SQLite.SQLiteConnection(documentPath);
        }
    }
}
