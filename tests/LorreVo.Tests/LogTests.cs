/*
 * Points a LogManager at a fresh temporary folder, with the test class itself supplying both log
 * directories. It seeds an old log, a crash log for today and a misnamed file, then writes through
 * a context and polls until the text appears. Last, it checks packing and clearing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using LoggingServices;
using LoggingServices.Services;
using Xunit;

namespace LorreVo.Tests
{
	public class LogTests : ILogDirectoryProvider
	{
		/// <summary>
		/// A new Guid per instance keeps runs from sharing files.
		/// </summary>
		readonly string _root = Path.Combine(Path.GetTempPath(), "lorrevo-logs-" + Guid.NewGuid().ToString("N"));
		public string LogsDirectory => Path.Combine(_root, "logs");
		public string UnhandledCrashLogDirectory => Path.Combine(_root, "fatalLogs");

		// J33: a context writes at or above the started level, packs the day's and crash logs, clears old ones and ones
		// whose numbers form no date.
		[Fact]
		public async Task LogToFiles()
		{
			var manager = new LogManager(this);
			var today = DateTime.UtcNow;
			var old = today.AddDays(-3);
			var oldLog = Path.Combine(LogsDirectory, LogManager.CreateFileNameFromDate(ref old));
			File.WriteAllText(oldLog, "old");
			File.WriteAllText(Path.Combine(UnhandledCrashLogDirectory, LogManager.CreateFileNameFromDate(ref today)), "crash");
			var noDate = Path.Combine(LogsDirectory, "2024-13-45.log");
			File.WriteAllText(noDate, "no date");
			manager.Start(LogLevel.Info);
			var context = manager.CreateContext(typeof(LogTests));
			context.Trace(new Log("hidden trace"));
			context.Warn(new Log("visible {0}", 42));

			var todayLog = Path.Combine(LogsDirectory, LogManager.CreateFileNameFromDate(ref today));
			var text = "";
			// Polls up to 400 times at 50 ms, about 20 seconds; the assignment keeps the last read
			// for the asserts.
			for (var i = 0; i < 400 && !(text = AppSession.TextOf(todayLog)).Contains("visible"); i++)
				await Task.Delay(50);
			Assert.Contains("Warn\t", text);
			Assert.Contains("LogTests(", text);
			Assert.Contains("visible 42", text);
			Assert.DoesNotContain("hidden trace", text);
			Assert.False(File.Exists(oldLog));
			Assert.False(File.Exists(noDate));

			var zip = await manager.PackLogs();
			using (var archive = ZipFile.OpenRead(zip))
				Assert.Equal(2, archive.Entries.Count(e => e.Name == Path.GetFileName(todayLog)));

			// The old log is recreated so ClearLogs, not the start-up sweep, must remove it.
			File.WriteAllText(oldLog, "old again");
			await manager.ClearLogs();
			Assert.False(File.Exists(oldLog));
			Assert.True(File.Exists(todayLog));
		}
	}
}
