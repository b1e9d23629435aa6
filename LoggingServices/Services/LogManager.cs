/*
 * Collects lines from every context in a thread-safe queue and writes them from one background
 * loop into one file per UTC day. It also packs all log files into a zip and deletes files from
 * earlier days. Nothing reaches disk until Start launches the loop, which clears old files once
 * and then drains the queue about every 50 milliseconds. One single-slot semaphore is shared by
 * the flush pass, PackLogs and ClearLogs, so appending, zipping and deleting do not overlap.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using LoggingServices;

namespace LoggingServices.Services
{
    public class LogManager : ILogManager
    {
        readonly ILogDirectoryProvider _logDirectoryProvider;
        /// <summary>
        /// Every context reads this on each call; it stays at Trace, the lowest level, until Start
        /// or a caller sets it, so nothing is filtered before then.
        /// </summary>
        public LogLevel LogLevel { get; set; }
        /// <summary>
        /// Pairs each line with the UTC time it was logged, which FlushLoop uses to pick the day's
        /// file; ConcurrentQueue lets contexts enqueue from any thread without the semaphore.
        /// </summary>
        readonly ConcurrentQueue<Tuple<DateTime, string>> _entriesBuffer = new ConcurrentQueue<Tuple<DateTime, string>>();
        readonly SemaphoreSlim _syncSemaphore = new SemaphoreSlim(1);

        public static string CreateFileNameFromDate(ref DateTime dt)
        {
            // Year is not padded but month and day are, so month 3 and day 7 end in -03-07.log;
            // ClearLogs parses these three numbers back out of the name.
            return $"{dt.Year}-{dt.Month:00}-{dt.Day:00}.log";
        }

        public LogManager(ILogDirectoryProvider logDirectoryProvider)
        {
            _logDirectoryProvider = logDirectoryProvider;

            var logDirectory = _logDirectoryProvider.LogsDirectory;
            var unhandledCrashLogDirectory = _logDirectoryProvider.UnhandledCrashLogDirectory;

            // Failures of the listed kinds are swallowed, so construction succeeds even when a
            // folder cannot be made.
            try
            {
                Directory.CreateDirectory(logDirectory);
                Directory.CreateDirectory(unhandledCrashLogDirectory);
            }
            catch (PathTooLongException e)
            {

            }
            catch (DirectoryNotFoundException e)
            {

            }
            catch (IOException e)
            {

            }
            catch (UnauthorizedAccessException e)
            {

            }
        }

        public void Start(LogLevel level)
        {
            LogLevel = level;

            // The loop is not awaited and has no exit condition; lines appended before this stay
            // queued until its first pass.
            Task.Run(FlushLoop);
        }

        public ILogContext CreateContext(Type type)
        {
            return new LogContext(type.Name, this);
        }

        /// <summary>
        /// Only queues the line, so logging calls do no file I/O themselves.
        /// </summary>
        public void AppendLine(DateTime time, string line)
        {
            _entriesBuffer.Enqueue(new Tuple<DateTime, string>(time, line));
        }
        
        async Task FlushLoop()
        {
            // Old files are removed once, before the first write, so startup is when earlier days'
            // logs go.
            await ClearLogs().ConfigureAwait(false);

            while (true)
            {
                await Task.Delay(50);

                await _syncSemaphore.WaitAsync().ConfigureAwait(false);
                StreamWriter writer = null;

                try
                {
                    var logsDirectory = _logDirectoryProvider.LogsDirectory;
                    // MinValue makes the first dequeued entry always open a file, since no logged
                    // UTC time shares its year and day.
                    DateTime lastStamp = DateTime.MinValue;

                    Tuple<DateTime, string> entry;
                    while (_entriesBuffer.TryDequeue(out entry))
                    {
                        // Entries are taken in queue order, and a change of calendar day closes
                        // the current file and opens the next, so lines at 23:59:59 and 00:00:01
                        // land in two files.
                        if (entry.Item1.DayOfYear != lastStamp.DayOfYear ||
                            entry.Item1.Year != lastStamp.Year)
                        {
                            if (writer != null)
                            {
                                await writer.FlushAsync().ConfigureAwait(false);
                                writer.Close();
                                writer.Dispose();
                            }

                            lastStamp = entry.Item1;
                            // Append mode creates the file when it is missing and otherwise adds
                            // to its end, so each pass continues the same day's file.
                            var fileStream = File.Open(Path.Combine(logsDirectory, CreateFileNameFromDate(ref lastStamp)), FileMode.Append);
                            writer = new StreamWriter(fileStream);
                        }

                        await writer.WriteLineAsync(entry.Item2).ConfigureAwait(false);
                    }

                    if (writer != null)
                    {
                        await writer.FlushAsync().ConfigureAwait(false);
                    }
                }
                catch (ObjectDisposedException e)
                {

                }
                catch (PathTooLongException e)
                {

                }
                catch (DirectoryNotFoundException e)
                {

                }
                catch (UnauthorizedAccessException e)
                {

                }
                catch (FileNotFoundException e)
                {

                }
                catch (InvalidOperationException e)
                {

                }
                catch (IOException e)
                {
                }
                finally
                {
                    // The writer is closed after every pass, including successful ones, so no file
                    // handle stays open between passes while PackLogs reads the files.
                    if (writer != null)
                    {
                        writer.Close();
                        writer.Dispose();
                    }

                    _syncSemaphore.Release();
                }
            }
        }

        public Task<string> PackLogs()
        {
            return Task.Run(async () =>
            {
                var dir = _logDirectoryProvider.LogsDirectory;
                var unhandledDir = _logDirectoryProvider.UnhandledCrashLogDirectory;

                // The tick count varies the name between calls, and the .zip extension keeps the
                // archive out of both the *.log searches below and ClearLogs.
                var zipTargetName = $"log-{DateTime.UtcNow.Ticks}.zip";
                var path = Path.Combine(dir, zipTargetName);

                try
                {
                    using (var stream = File.OpenWrite(path))
                    {
                        using (var za = new ZipArchive(stream, ZipArchiveMode.Create))
                        {
                            // The semaphore is taken only around reading the log files, after the
                            // zip is opened, so the flush loop waits while files are copied in.
                            await _syncSemaphore.WaitAsync().ConfigureAwait(false);
                            try
                            {
                                var files = Directory.GetFiles(dir, "*.log");
                                var unhandledCrashLogs = Directory.GetFiles(unhandledDir, "*.log");
                                foreach (var file in files)
                                {
                                    var name = Path.GetFileName(file);
                                    za.CreateEntryFromFile(file, name);
                                }

                                foreach (var file in unhandledCrashLogs)
                                {
                                    var name = Path.GetFileName(file);
                                    za.CreateEntryFromFile(file, name);
                                }
                            }
                            catch (FileNotFoundException e)
                            {

                            }
                            catch (IOException e)
                            {

                            }
                            catch (ObjectDisposedException e)
                            {

                            }
                            finally
                            {
                                _syncSemaphore.Release();
                            }

                            await stream.FlushAsync();
                        }
                    }
                }
                catch (UnauthorizedAccessException e)
                {

                }
                catch (PathTooLongException e)
                {

                }
                catch (DirectoryNotFoundException e)
                {

                }
                catch (InvalidDataException e)
                {

                }
                catch (ObjectDisposedException e)
                {

                }
                catch (SemaphoreFullException e)
                {

                }

                // The path is returned in every case, even when an exception above stopped the
                // archive partway or kept it from being created.
                return path;
            });
        }

        public async Task ClearLogs()
        {
            await _syncSemaphore.WaitAsync();
            try
            {
                // Awaiting a real delay with ConfigureAwait(false) makes the scan below resume on
                // a thread-pool thread instead of running synchronously on the caller.
                await Task.Delay(1).ConfigureAwait(false);

                string[] logFiles = Directory.GetFiles(_logDirectoryProvider.LogsDirectory, "*.log");
                string[] crashLogFiles = Directory.GetFiles(_logDirectoryProvider.UnhandledCrashLogDirectory, "*.log");

                var allLogFiles = new string[logFiles.Length + crashLogFiles.Length];
                logFiles.CopyTo(allLogFiles, 0);
                crashLogFiles.CopyTo(allLogFiles, logFiles.Length);

                foreach (string file in allLogFiles)
                {
                    // Splitting on slash, dash and dot makes the last four pieces year, month, day
                    // and extension for names made by CreateFileNameFromDate; a file named
                    // otherwise is deleted as soon as one of those pieces is not a number.
                    var split = file.Split('/', '-', '.');
                    int year;
                    if (!int.TryParse(split[split.Length - 4], out year))
                    {
                        File.Delete(file);
                        continue;
                    }

                    int month;
                    if (!int.TryParse(split[split.Length - 3], out month))
                    {
                        File.Delete(file);
                        continue;
                    }

                    int day;
                    if (!int.TryParse(split[split.Length - 2], out day))
                    {
                        File.Delete(file);
                        continue;
                    }

                    DateTime dt;
                    try
                    {
                        dt = new DateTime(year, month, day);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // Numbers that form no date are deleted like any other name.
                        File.Delete(file);
                        continue;
                    }

                    // The parsed date is midnight of the file's day, so at 10:00 UTC today's file
                    // is about 0.42 days old and kept, while yesterday's is about 1.42 and
                    // deleted.
                    if ((DateTime.UtcNow - dt).TotalDays >= 1)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (PathTooLongException e)
            {

            }
            catch (DirectoryNotFoundException e)
            {

            }
            catch (IOException e)
            {

            }
            catch (UnauthorizedAccessException e)
            {

            }
            catch (ArrayTypeMismatchException e)
            {

            }
            catch (RankException e)
            {

            }
            catch (InvalidCastException e)
            {

            }
            finally
            {
                // Released on every path, swallowed errors included, so the flush loop and
                // PackLogs are not left waiting.
                _syncSemaphore.Release();
            }
        }
    }
}
