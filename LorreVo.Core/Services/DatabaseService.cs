/*
 * Wraps sqlite-net connections behind IDisposable handles so callers need not reference SQLite
 * types. Each connection opens "<dbName>.enc.sqlite" in the cache folder, using the key last
 * passed to SetEncryptionKey. Call SetEncryptionKey before the first connection, because the key
 * is read only when a connection is created. SharedConnection is created lazily and reused, while
 * NewConnection returns a fresh connection on every call. The data methods cast the handle back to
 * SQLiteConnection, so any other IDisposable makes the cast yield null and the call throw
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorreVo.Core.Contracts.Services;
using SQLite;
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Services
{
	public class DatabaseService : IDatabaseService
	{
		private SQLiteConnection _connection;
		private readonly string _dbName;
		private readonly IPathService _pathService;

		/// <summary>
		/// Changing the key later affects only connections created afterwards. An existing
		/// SharedConnection keeps the key it was opened with.
		/// </summary>
		private string _encryptionKey;
		public IDisposable NewConnection()
		{
			return CreateConnection();
		}
		public DatabaseService(string dbName, IPathService pathService)
		{
			_dbName = dbName;
			_pathService = pathService;
		}

		public void SetEncryptionKey(string encryptionKey)
		{
			_encryptionKey = encryptionKey;
		}

		public IDisposable SharedConnection
		{
			get
			{
				// Created once on first access and returned on every later access.
				if(_connection is null)
				{
					_connection = CreateConnection();
				}
				return _connection;
			}
		}

		public SQLiteConnection CreateConnection()
		{
			string dbFileName = Path.Combine(_pathService.CacheFolder, $"{_dbName}.sqlite");
			string encryptedDbFileName = Path.Combine(_pathService.CacheFolder, $"{_dbName}.enc.sqlite");

			// With dbName "cache", any cache.sqlite is deleted on each connection creation and
			// cache.enc.sqlite is opened instead.
			if(File.Exists(dbFileName))
			{
				File.Delete(dbFileName);
			}

			// FullMutex makes SQLite serialize use of the connection across threads.
			// storeDateTimeAsTicks stores DateTime values as tick counts.
			return new SQLiteConnection(new SQLiteConnectionString(
				encryptedDbFileName,
				SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex,
				storeDateTimeAsTicks: true,
				key: _encryptionKey));
		}

		public void BeginTransaction(IDisposable connection)
			=> (connection as SQLiteConnection).BeginTransaction();

		public void Commit(IDisposable connection)
			=> (connection as SQLiteConnection).Commit();

		/// <summary>
		/// ImplicitPK makes a property named Id the primary key, and ImplicitIndex indexes
		/// properties whose names end in Id.
		/// </summary>
		public void CreateTable<T>(IDisposable connection)
			=> (connection as SQLiteConnection).CreateTable(typeof(T), CreateFlags.ImplicitPK | CreateFlags.ImplicitIndex);

		public void DeleteAll<T>(IDisposable connection)
			=> (connection as SQLiteConnection).DeleteAll<T>();

		public T Get<T>(object pk, IDisposable connection) where T : class, new()
			=> (connection as SQLiteConnection).Get<T>(pk);

		/// <summary>
		/// The query text runs as given, with result columns mapped to T's properties by name.
		/// </summary>
		public IEnumerable<T> Get<T>(string query, IDisposable connection) where T : class, new()
			=> (connection as SQLiteConnection).CreateCommand(query).ExecuteQuery<T>();

		public void Insert<T>(T obj, IDisposable connection) where T : class, new()
			=> (connection as SQLiteConnection).Insert(obj);

		public void InsertOrReplace<T>(T obj, IDisposable connection) where T : class, new()
			=> (connection as SQLiteConnection).InsertOrReplace(obj);

		public void Execute(string query, IDisposable connection)
			=> (connection as SQLiteConnection).Execute(query);

		public bool IsInTransaction(IDisposable connection) => (connection as SQLiteConnection).IsInTransaction;

		public void Delete<T>(object primaryKey, IDisposable connection) where T : class, new()
			=> (connection as SQLiteConnection).Delete<T>(primaryKey);

        public List<NotificationMessageView> QueryNotifications(string query, IDisposable connection)
            => (connection as SQLiteConnection).Query<NotificationMessageView>(query);
    }
}
