/*
 * Points log4net's LogFileName property at a fresh temp file and loads the log4net.config found in
 * the test's base directory. It then writes one message and one exception through LogHelper and
 * reads the file back.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;
using SymeVik.Helper;
using Xunit;

namespace SymeVik.Tests
{
    public class LogTests
    {
        [Fact]
        public void WriteLogWritesMessagesAndExceptionsThroughTheShippedConfig()
        {
            var file = Path.Combine(Path.GetTempPath(), "symevik-test-" + Guid.NewGuid().ToString("N"), "log.txt");
            // As App.CreateShell configures log4net.
            GlobalContext.Properties["LogFileName"] = file;
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "log4net.config")));

            LogHelper.WriteLog(typeof(LogTests), "Printer not found");
            LogHelper.WriteLog(typeof(DatabaseHelper), new InvalidOperationException("Table is locked"));
            // Shutting down flushes and closes the appenders, so the file can be read and its
            // directory deleted.
            LogManager.ShutdownRepository();

            var log = File.ReadAllText(file);
            Assert.Matches(@"DEBUG SymeVik\.Tests\.LogTests - .*:Printer not found", log);
            // The exception overload logs the word DEBUG as its message, then the exception's type
            // and text on the next line.
            Assert.Matches(@"DEBUG SymeVik\.Helper\.DatabaseHelper - .*:DEBUG\r?\nSystem\.InvalidOperationException: Table is locked", log);
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
