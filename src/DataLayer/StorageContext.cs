/*
 * EF Core context over a single SQLite file, models.db3 in the app data directory, with one table
 * of DuplicateItemModel rows. The first construction initialises the SQLitePCL native provider
 * under a double-checked lock. Every new context configures its own connection in OnConfiguring.
 */
using System.IO;

using Serilog;

using Microsoft.EntityFrameworkCore;
using Xamarin.Essentials;
using SQLitePCL;
using DCAndroid.Data.Models;

namespace DCAndroidPort.DataLayer
{
    internal class StorageContext : DbContext
    {
        public DbSet<DuplicateItemModel> DuplicateItemModels { get; set; }

        // Thread-safe singleton for database initialization
        private static bool _isInitialized = false;
        private static readonly object _initLock = new object();

        public StorageContext()
        {
            // Ensure Batteries_V2 is initialized only once per application lifetime
            if (!_isInitialized)
            {
                lock (_initLock)
                {
                    // The second check inside the lock stops two threads that both passed the
                    // outer check from calling Init twice.
                    if (!_isInitialized)
                    {
                        Batteries_V2.Init();
                        _isInitialized = true;
                    }
                }
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Modern approach for getting database path in Android
            string databasePath = Path.Combine(FileSystem.AppDataDirectory, "models.db3");

            // The path built above is under the app's private data directory, so every context
            // opens the same database file.
            optionsBuilder.UseSqlite($"Filename={databasePath}")
                .EnableSensitiveDataLogging(false)
                .EnableDetailedErrors(false);
        }
    }

}
