/*
 * Exercises the exception log through its two entry points. Each test builds a fresh log on its
 * own temporary file and writes to it, either directly or through a failing SqlSugarDB statement.
 * It then reads the entries back by a time range around now.
 */
using System;
using System.IO;
using System.Linq;
using SqlSugar;
using Xunit;

namespace XFMsgPushClient.Tests
{
    /// <summary>
    /// The exception log: WriteLog and SqlSugarDB's OnError write into ExceptionMsg, ReadLog lists it.
    /// </summary>
    public class LogUtilTests
    {
        private static LogUtil CreateLog()
        {
            // The log stamps each entry with these statics, and the first test expects them back
            // joined as code|user.
            MainWindow.Code = "code";
            MainWindow.UserId = "user";
            return LogUtil.CreateLogUtil("ExceptionMsg", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
        }

        [Fact]
        public void WriteLog_EntriesAreReadBackWithinTheirRange()
        {
            var log = CreateLog();

            log.WriteLog("method1", "message1", "trace1");
            log.WriteLog("method2", "message2", "trace2");

            // A window of one minute on each side of now holds entries written a moment ago, while
            // the window of two to one hours back must hold none.
            var entries = log.ReadLog(DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1)).OrderBy(e => e.ExMethod).ToList();
            Assert.Equal(new[] { "method1", "method2" }, entries.Select(e => e.ExMethod));
            Assert.Equal(new[] { "message1", "message2" }, entries.Select(e => e.ExMsg));
            Assert.Equal(new[] { "trace1", "trace2" }, entries.Select(e => e.ExStackTrace));
            Assert.All(entries, e => Assert.Equal("code|user", e.CurrentUserCode));
            Assert.Empty(log.ReadLog(DateTime.Now.AddHours(-2), DateTime.Now.AddHours(-1)));
        }

        [Fact]
        public void FailingStatement_IsWrittenToTheLogByOnError()
        {
            var log = CreateLog();
            // The store is a separate temporary file, yet its failed statement is expected as the
            // single entry of the log created just above.
            var db = new SqlSugarDB(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"), "pwd");

            var sql = "SELECT COUNT(*) FROM NoSuchTable WHERE name = @name";
            Assert.Throws<SqlSugarException>(() => db.Db.Ado.GetInt(sql, new { name = "abc" }));

            var entry = Assert.Single(log.ReadLog(DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1)));
            Assert.Contains(sql, entry.ExStackTrace);
            // The parameter is expected in the trace as its value and then its type name, here abc
            // and String, the name SqlBuilder.AddParameter stores in DbType.
            Assert.Contains("abc String", entry.ExStackTrace);

            // With the log table gone, the failed log insert must not be logged again, endlessly.
            LogUtil.exceptionDb.Db.Ado.ExecuteCommand("DROP TABLE ExceptionMsg");
            // The statement must still fail with its own SqlSugarException, and the call must
            // return rather than keep logging.
            Assert.Throws<SqlSugarException>(() => db.Db.Ado.GetInt(sql, new { name = "abc" }));
        }
    }
}
