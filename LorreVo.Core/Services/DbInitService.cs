/*
 * Prepares the encrypted local database at startup. On the first run it clears secure storage,
 * then reads the database key from secure storage, creating and saving a new GUID key when none
 * exists. It hands that key to the database service and only then sets up the cache data source.
 * The first-run wipe must come before the key read, so a fresh install always gets a fresh key.
 */
using System;
using System.Threading.Tasks;
using LoggingServices;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;

namespace LorreVo.Core.Services
{

    public class DbInitService : IDbInitService
    {


		static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(DbInitService));

		private readonly IDatabaseService _databaseService;
		private readonly IDbCacheDataSource _dbCacheDataSource;
        private readonly IXamarinEssentials _xamarinEssentials;

        public DbInitService(IDatabaseService databaseService, IDbCacheDataSource dbCacheDataSource, IXamarinEssentials xamarinEssentials)
		{
			_databaseService = databaseService;
			_dbCacheDataSource = dbCacheDataSource;
            _xamarinEssentials = xamarinEssentials;
        }

		public async Task InitializeDb()
		{
            MarkFirstRun();
			var dbKey = await GetEncryptionKey().ConfigureAwait(false);
			_databaseService.SetEncryptionKey(dbKey);
			_dbCacheDataSource.Setup();
		}

		private async Task<string> GetEncryptionKey()
		{

			string key = null;

			try
			{
				key = await _xamarinEssentials.SecureStorageGetAsync(Helpers.Constants.SQLiteEncryptionKeyName).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				// A read failure is not a missing key: replacing the stored key would leave the
				// encrypted database unreadable, so the failure is passed on.
				LogContext.HandledException(ex);
				throw;
			}

			// Only a missing key is replaced by a new one.
			if (key == null)
			{
				// The new key is a GUID string, 36 characters with hyphens.
				key = Guid.NewGuid().ToString();

				await _xamarinEssentials.SecureStorageSetAsync(Helpers.Constants.SQLiteEncryptionKeyName, key).ConfigureAwait(false);
			}


			return key;
		}

        private void MarkFirstRun()
        {
            // The preference defaults to true when it is absent, so the first launch, or any
            // launch after preferences are cleared, triggers the wipe.
            var firstRun = _xamarinEssentials.PreferencesGet("FirstRun",true);

            if (firstRun)
            {
                _xamarinEssentials.PreferencesSet("FirstRun", false);
                // Removes every secure storage entry, including any database key left from before.
                _xamarinEssentials.SecureStorageRemoveAll();
            }
        }
    }

}
