/*
 * Keeps exception records in an SQLite table through SqlSugar. CreateLogUtil must be called first:
 * it stores the file name and path in static fields, then builds the instance that the static Log
 * property returns. The constructor opens the database and creates the ExceptionMsg table if
 * sqlite_master has none. WriteLog and ReadLog share one static lock with table creation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XFMsgPushClient.Model;
using Newtonsoft.Json;
using SqlSugar;

namespace XFMsgPushClient
{
    public class LogUtil
    {
        private static readonly object _lock = new object();

        private static LogUtil log = null;

        private static string dbpath;

        private static string exceptionFileName;

        public static LogUtil CreateLogUtil(string exceptionFileName, string exceptionMsgFilePath)
        {
            // These fields must be set before the constructor below runs, because it reads them to
            // open the database; a second call replaces the instance and its connection.
            LogUtil.exceptionFileName = exceptionFileName;
            dbpath = exceptionMsgFilePath;
            log = new LogUtil();
            return log;
        }
        public static SqlSugarDB exceptionDb;
        public static LogUtil Log
        {
            get
            {
                return log;
            }
        }
        /// <summary>
        /// 创建数据库
        /// </summary>
        private LogUtil()
        {
            exceptionDb = new SqlSugarDB(dbpath,exceptionFileName);
            createDatabase();
        }
        /// <summary>
        /// 创建数据库
        /// </summary>
        private void createDatabase()
        {
            lock (_lock)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    // A count of zero means the table does not exist yet, so CREATE runs only once
                    // for a given database file.
                    string countsql = "SELECT COUNT(*) FROM sqlite_master where type='table' and name='ExceptionMsg'";
                    if (exceptionDb.Db.Ado.GetInt(countsql) <= 0)
                    {
                        sb.Append("CREATE TABLE [ExceptionMsg] (");
                        sb.Append("  [ID] varchar(100) NOT NULL,");
                        sb.Append("  [ExMethod] varchar(200) DEFAULT NULL,");
                        sb.Append("  [ExMsg] varchar(500) DEFAULT NULL,");
                        sb.Append("  [ExStackTrace] varchar(1000) DEFAULT NULL,");
                        sb.Append("  [ExDateTime] datetime DEFAULT NULL,");
                        sb.Append("  [CurrentUserCode] varchar(100) DEFAULT NULL,");
                        sb.Append("  PRIMARY KEY ([ID])");
                        sb.Append(");");
                        exceptionDb.Db.Ado.ExecuteCommand(sb.ToString());
                        sb.Clear();
                    }
                }
                catch (Exception ex)
                {
                    // During the first CreateLogUtil call, Log is still null because it is
                    // assigned only after the constructor returns, so this failure goes
                    // unrecorded.
                    Log?.WriteLog("创建日志表失败", ex.Message, ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="method">方法名称</param>
        public void WriteLog(string method, string msg, string stackTrace)
        {
            lock (_lock)
            {
                // CurrentUserCode joins two values with a bar, for example Code "A1" and UserId 7
                // give "A1|7".
                ErrorMsg errorMsg = new ErrorMsg()
                {
                    ExMethod = method,
                    ExMsg = msg,
                    ExStackTrace = stackTrace,
                    ExDateTime = DateTime.Now,
                    CurrentUserCode = MainWindow.Code + "|" + MainWindow.UserId
                };
                // The insert task is not awaited, so the lock is released once the insert starts,
                // and any error it raises is not seen here.
                exceptionDb.Db.Insertable<ErrorMsg>(errorMsg).With(SqlWith.NoLock).ExecuteCommandAsync();
            }
        }

        /// <summary>
        /// 读日志
        /// </summary>
        public List<ErrorMsg> ReadLog(DateTime startDatetime, DateTime endDatetime)
        {
            lock (_lock)
            {
                // Round-tripping through a seconds-only format drops fractions, so 10:00:00.750
                // becomes 10:00:00; Between includes both ends.
                startDatetime = Convert.ToDateTime(startDatetime.ToString("yyyy-MM-dd HH:mm:ss"));
                endDatetime = Convert.ToDateTime(endDatetime.ToString("yyyy-MM-dd HH:mm:ss"));
                return exceptionDb.Db.Queryable<ErrorMsg>().Where(it => SqlFunc.Between(it.ExDateTime, startDatetime, endDatetime)).With(SqlWith.NoLock).ToList();
            }
        }
    }
}
