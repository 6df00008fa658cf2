/*
 * Stores and deletes DuplicateItemModel rows in the app's SQLite database. Each call opens its own
 * short-lived StorageContext, so no tracking state is shared between methods. MigrateDatabaseAsync
 * brings the schema up to date before the other calls use the table. The write methods return a
 * bool and log any exception instead of throwing, but GetFileContentModels lets exceptions reach
 * its caller. Rows read back are detached, so RemoveFileContentsBulk attaches them again before
 * deleting them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DCAndroid.Data.Models;
using DCAndroidPort.Contracts;
using DCAndroidPort.ContractImplementations;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace DCAndroidPort.ContractImplementations
{
    internal class DBContextService : IFileStorageContextService
    {
        public async Task MigrateDatabaseAsync()
        {
            try
            {
                // The synchronous EF Core calls run on a thread-pool thread. Any exception inside
                // is caught below and logged, and the returned task still completes normally.
                await Task.Run(() =>
                {
                    using (var context = new DataLayer.StorageContext())
                    {
                        // Apply migrations
                        if (context.Database.GetPendingMigrations().Any())
                        {
                            context.Database.Migrate();
                        }
                        else
                        {
                            // With no pending migrations, EnsureCreated builds the schema only if
                            // the database does not exist yet, and leaves an existing database as
                            // it is.
                            _ = context.Database.EnsureCreated();
                        }

                        // Check if SimHash column exists, and add manually if missing and not tracked by migrations.
                        string checkSimHashQuery = "SELECT COUNT(*) as Value FROM pragma_table_info('DuplicateItemModels') WHERE name='SimHash'";
                        var simHashCount = context.Database.SqlQueryRaw<long>(checkSimHashQuery).AsEnumerable().FirstOrDefault();
                        if (simHashCount <= 0)
                        {
                            // DEFAULT 0 gives every row already in the table a SimHash of 0.
                            string alterTableQuery = "ALTER TABLE DuplicateItemModels ADD COLUMN SimHash INTEGER DEFAULT 0";
                            context.Database.ExecuteSqlRaw(alterTableQuery);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                Log.Information("Migration failed");
            }
        }

        public bool AddFiles(IEnumerable<DuplicateItemModel> fileContentModels)
        {
            try
            {
                using (var context = new DataLayer.StorageContext())
                {
                    context.DuplicateItemModels.AddRange(fileContentModels);
                    // All rows are saved in one SaveChanges call, so a failure saves none of them
                    // and the method returns false.
                    context.SaveChanges();
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return false;
            }
        }

        public bool CleanFileContents()
        {
            try
            {
                using (var context = new DataLayer.StorageContext())
                {
                    _ = context.Database.ExecuteSqlRaw("DELETE FROM DuplicateItemModels");
                    context.SaveChanges();
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return false;
            }
        }

        public async Task<List<DuplicateItemModel>> GetFileContentModels()
        {
            List<DuplicateItemModel> models;

            using (var db = new DataLayer.StorageContext())
            {
                models = await db.DuplicateItemModels.AsNoTracking().ToListAsync();
            }

            return models;
        }

        public bool RemoveFileContents(string filePath)
        {
            try
            {
                using (var context = new DataLayer.StorageContext())
                {
                    // This loads the rows whose Path equals filePath exactly and deletes them. A
                    // path with no rows saves nothing and still returns true.
                    context.DuplicateItemModels.RemoveRange(context.DuplicateItemModels.Where(x => x.Path == filePath));
                    context.SaveChanges();
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return false;
            }
        }

        public bool RemoveFileContentsBulk(IEnumerable<DuplicateItemModel> fileContentModels)
        {
            try
            {
                using (var context = new DataLayer.StorageContext())
                {
                    foreach (DuplicateItemModel model in fileContentModels)
                    {
                        // Attach marks each detached model as unchanged under its key, so
                        // RemoveRange can mark it deleted without reloading it. If two models
                        // share a key, Attach throws and the method returns false.
                        context.Attach(model);
                    }
                    context.DuplicateItemModels.RemoveRange(fileContentModels);
                    context.SaveChanges();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return false;
            }
        }
    }
}
