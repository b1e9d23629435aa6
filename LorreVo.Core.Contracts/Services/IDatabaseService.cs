/*
 * Database contract in which each data operation takes an IDisposable connection, either the
 * shared one or one from NewConnection. It covers explicit begin and commit, table creation, typed
 * insert, replace and delete, raw queries and a notification query. Get is overloaded: by primary
 * key for one object, or by query string for a sequence.
 */
using System;
using System.Collections.Generic;
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Contracts.Services
{
	public interface IDatabaseService
	{
		void SetEncryptionKey(string encryptionKey);
		IDisposable SharedConnection { get; }
		IDisposable NewConnection();

		bool IsInTransaction(IDisposable connection);
		void BeginTransaction(IDisposable connection);
		void Commit(IDisposable connection);

		void CreateTable<T>(IDisposable connection);
		void DeleteAll<T>(IDisposable connection);
		void Delete<T>(object primaryKey, IDisposable connection) where T : class, new();

		void Insert<T>(T obj, IDisposable connection) where T : class, new();
		void InsertOrReplace<T>(T obj, IDisposable connection) where T : class, new();

		T Get<T>(object pk, IDisposable connection) where T : class, new();
		IEnumerable<T> Get<T>(string query, IDisposable connection) where T : class, new();

		void Execute(string query, IDisposable connection);
    List<NotificationMessageView> QueryNotifications(string query, IDisposable connection);
  }
}
