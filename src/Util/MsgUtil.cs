/*
 * Keeps a local SQLite chat store of users, messages and pending messages, built and queried
 * through SqlSugar. CreateInitDb must run first: it records the path and password in static
 * fields, and every other method builds a fresh SqlSugarDB from them. Calls made before it open
 * the database with unset settings. All methods take the same static lock, so only one database
 * operation runs at a time across threads. Each method catches its own exceptions, logs them and
 * returns a fallback (false, null or an empty list) instead of throwing.
 */
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using XFMsgPushClient.Model;

namespace XFMsgPushClient.Util
{
    /// <summary>
    /// 聊天易消息数据操作
    /// </summary>
    public static class MsgUtil
    {
        /// <summary>
        /// 全局锁
        /// </summary>
        private static readonly object GlobalLock = new object();

        /// <summary>
        /// 数据库密码
        /// </summary>
        private static string PassWord;

        /// <summary>
        /// 加载数据库路径
        /// </summary>
        private static string DbPath;

        /// <summary>
        /// 初始化数据库实现
        /// </summary>
        /// <param name="dbPath">数据库路径</param>
        /// <param name="pwd">密码</param>
        public static bool CreateInitDb(string dbPath, string pwd)
        {
            // The settings are assigned inside the lock, so no other method can build a connection
            // from a half-updated path and password pair.
            lock (GlobalLock)
            {
                PassWord = pwd;
                DbPath = dbPath;
                try
                {
                    // Each call opens its own SqlSugarDB with the stored settings; none is kept in
                    // a field between calls.
                    var _dbHelper = new SqlSugarDB(DbPath, PassWord);
                    var sql = new System.Text.StringBuilder();
                    // This one parameterised query checks each table name in sqlite_master. A
                    // count above zero means the table already exists and its creation is skipped,
                    // so calling this again on an existing database changes no schema.
                    var existSql = "SELECT COUNT(1) FROM sqlite_master WHERE type = 'table' AND name = @name";
                    var result = _dbHelper.Db.Ado.GetInt(existSql, new { name = "MSG_INFO" }) > 0;
                    // MSG_INFO is created before USERS even though it references it. SQLite
                    // accepts a foreign key to a table that does not exist yet when the statement
                    // runs.
                    if (!result)
                    {
                        sql.Append("CREATE TABLE \"MSG_INFO\" (\"Id\" INTEGER NOT NULL,");
                        sql.Append("\"OfflineId\" INTEGER NOT NULL,");
                        sql.Append("\"MsgType\" INTEGER NOT NULL,");
                        sql.Append("\"ReceiverId\" INTEGER NOT NULL,");
                        sql.Append("\"ReceiverType\" INTEGER NOT NULL,");
                        sql.Append("\"ReceiverName\" TEXT NOT NULL COLLATE NOCASE,");
                        sql.Append("\"SendUser\" TEXT NOT NULL COLLATE NOCASE,");
                        sql.Append("\"SendNick\" TEXT NOT NULL COLLATE NOCASE,");
                        sql.Append("\"GetUser\" TEXT NOT NULL COLLATE NOCASE,");
                        sql.Append("\"GetNick\" TEXT NOT NULL COLLATE NOCASE,");
                        sql.Append("\"SendNos\" INTEGER NOT NULL,");
                        sql.Append("\"SendTime\" INTEGER NOT NULL,");
                        sql.Append("\"IsSend\" INTEGER NOT NULL,");
                        sql.Append("\"Revoked\" INTEGER NOT NULL,");
                        sql.Append("\"Msg\" TEXT,");
                        sql.Append("\"ByteData\" BLOB,");
                        sql.Append("\"Hashcode\" TEXT,");
                        sql.Append("\"Path\" TEXT,");
                        sql.Append("\"Width\" INTEGER,");
                        sql.Append("\"Height\" INTEGER,");
                        sql.Append("\"RecordTime\" INTEGER,");
                        sql.Append("\"RequestId\" TEXT,");
                        sql.Append("\"PacketId\" TEXT,");
                        sql.Append("\"Url\" TEXT,");
                        sql.Append("\"Reserve\" TEXT,");
                        sql.Append("\"IsVisible\" INTEGER NOT NULL,");
                        sql.Append("\"Code\" TEXT,");
                        sql.Append("\"UserMsgCode\" TEXT,");
                        sql.Append("\"DownloadStatus\" INTEGER,");
                        sql.Append("\"DownloadIsSuccess\" INTEGER,");
                        sql.Append("PRIMARY KEY (\"Id\"),");
                        sql.Append("FOREIGN KEY (\"ReceiverId\") REFERENCES \"USERS\" (\"Id\") ON DELETE RESTRICT ON UPDATE RESTRICT");
                        sql.Append(");");
                        _dbHelper.Db.Ado.ExecuteCommand(sql.ToString());
                    }
                    result = _dbHelper.Db.Ado.GetInt(existSql, new { name = "USERS" }) > 0;
                    if (!result)
                    {
                        // The builder still holds the MSG_INFO statement if that table was just
                        // created, so it is cleared before reuse.
                        sql.Clear();
                        sql.Append("CREATE TABLE \"USERS\" (");
                        sql.Append("\"Id\" INTEGER NOT NULL,");
                        sql.Append("\"OfflineId\" INTEGER NOT NULL,");
                        sql.Append("\"Type\" INTEGER NOT NULL,");
                        sql.Append("\"Code\" TEXT NOT NULL COLLATE NOCASE,");
                        sql.Append("\"UserId\" TEXT NOT NULL COLLATE NOCASE,");
                        sql.Append("\"NickName\" TEXT NOT NULL COLLATE NOCASE,");
                        sql.Append("\"Appkey\" TEXT,");
                        sql.Append("\"IsPublic\" INTEGER NOT NULL,");
                        sql.Append("\"Offline\" INTEGER NOT NULL,");
                        sql.Append("\"Online\" INTEGER NOT NULL,");
                        sql.Append("\"IsConnected\" INTEGER NOT NULL,");
                        sql.Append("\"IsDelete\" INTEGER NOT NULL,");
                        sql.Append("\"IsSilence\" INTEGER NOT NULL,");
                        sql.Append("\"NoticeMsg\" TEXT,");
                        sql.Append("\"ExtendInfo\" TEXT,");
                        sql.Append("\"Labels\" TEXT,");
                        sql.Append("\"CreateTime\" INTEGER NOT NULL,");
                        sql.Append("\"ModifyTime\" INTEGER NOT NULL,");
                        sql.Append("PRIMARY KEY (\"Id\")");
                        sql.Append(");");
                        _dbHelper.Db.Ado.ExecuteCommand(sql.ToString());
                    }
                    result = _dbHelper.Db.Ado.GetInt(existSql, new { name = "AWAIT_MSG" }) > 0;
                    if (!result)
                    {
                        // Cleared for the same reason, since the USERS statement may still be in
                        // the builder.
                        sql.Clear();
                        sql.Append("CREATE TABLE \"AWAIT_MSG\" (");
                        sql.Append("\"SendUser\" TEXT NOT NULL COLLATE NOCASE,");
                        sql.Append("\"GetUser\" TEXT NOT NULL COLLATE NOCASE,");
                        sql.Append("\"SendTime\" INTEGER,");
                        sql.Append("\"Msg\" TEXT,");
                        sql.Append("\"IsSend\" INTEGER NOT NULL,");
                        sql.Append("\"Revoked\" INTEGER NOT NULL,");
                        sql.Append("\"RecTime\" INTEGER NOT NULL,");
                        sql.Append("\"AppKey\" TEXT,");
                        sql.Append("\"MsgType\" INTEGER NOT NULL,");
                        // Rows are keyed by sender, receiver and send time together.
                        // InsertAwaitMessage checks exactly these three values before saving.
                        sql.Append("PRIMARY KEY (\"SendUser\", \"GetUser\", \"SendTime\"), ");
                        sql.Append("CONSTRAINT \"users_awaitmst\" FOREIGN KEY(\"GetUser\") REFERENCES \"USERS\"(\"UserId\") ON DELETE CASCADE ON UPDATE CASCADE");
                        sql.Append(");");
                        _dbHelper.Db.Ado.ExecuteCommand(sql.ToString());
                    }
                    //新增个人用户
                    _dbHelper.Db.Saveable(new Users
                    {
                        Id = 0,
                        Code = "main",
                        UserId = "00000",
                        NickName = "个人",
                    }).ExecuteCommand();
                    // Returns true once the tables and the personal user are in place, whether the
                    // tables were created now or existed before.
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure while creating tables or saving the personal user lands here and
                    // false is returned. The path and password stay set, so later calls still use
                    // them.
                    LogUtil.Log?.WriteLog("初始化数据库失败!", ex.Message, ex.StackTrace);
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取所有用户信息
        /// </summary>
        public static List<Users> GetAllUserInfo(int id)
        {
            lock (GlobalLock)
            {
                try
                {
                    var _dbHelper = new SqlSugarDB(DbPath, PassWord);
                    // Returns every user whose Id differs from the argument. Passing 0, for
                    // example, leaves out the personal user that CreateInitDb saves with Id 0.
                    return _dbHelper.Db.Queryable<Users>().Where(o => o.Id != id).ToList();
                }
                catch (Exception ex)
                {
                    LogUtil.Log?.WriteLog("获取用户信息错误!", ex.Message, ex.StackTrace);
                    // Callers get an empty list on failure, so an error looks the same as a store
                    // with no other users.
                    return new List<Users>();
                }
            }
        }

        /// <summary>
        /// 添加或更新用户信息列表
        /// </summary>
        public static void AddOrUpdateUserInfo(params Users[] users)
        {
            lock (GlobalLock)
            {
                try
                {
                    var _dbHelper = new SqlSugarDB(DbPath, PassWord);
                    // A null or empty argument returns without writing, after the helper has
                    // already been built.
                    if (users == null || users.Length <= 0)
                        return;
                    // Saveable inserts each user not yet stored and updates those that are, all in
                    // one call.
                    _dbHelper.Db.Saveable(users.ToList()).ExecuteCommand();
                }
                catch (Exception ex)
                {
                    LogUtil.Log?.WriteLog("获取用户信息错误!", ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// 添加聊天记录
        /// </summary>
        /// <param name="msgs">信息列表</param>
        public static bool AddMsgInfo(List<Messages> msgs)
        {
            lock (GlobalLock)
            {
                try
                {
                    var _dbHelper = new SqlSugarDB(DbPath, PassWord);
                    // Null or empty input returns false, the same value as a failed write. False
                    // alone therefore does not tell the caller whether a write was attempted.
                    if (msgs == null || msgs.Count <= 0)
                        return false;
                    // The result is true when the affected row count is above zero; for example, a
                    // count of 2 after saving two messages gives true.
                    return _dbHelper.Db.Saveable(msgs).ExecuteCommand() > 0;
                }
                catch (Exception ex)
                {
                    LogUtil.Log?.WriteLog("添加聊天记录错误!", ex.Message, ex.StackTrace);
                    return false;
                }
            }
        }

        /// <summary>
        /// 添加或更新聊天记录
        /// </summary>
        public static Messages InsertOrUpdateMessage(Messages msgs)
        {
            lock (GlobalLock)
            {
                try
                {
                    var _dbHelper = new SqlSugarDB(DbPath, PassWord);
                    // ExecuteReturnEntity hands back the entity as saved by the insert or update.
                    // Null comes back on any exception, so callers must check the result.
                    return _dbHelper.Db.Saveable(msgs).ExecuteReturnEntity();
                }
                catch (Exception ex)
                {
                    LogUtil.Log?.WriteLog("添加聊天记录错误!", ex.Message, ex.StackTrace);
                    return null;
                }
            }
        }

        /// <summary>
        /// 新增等待接收消息
        /// </summary>
        /// <param name="awaitMsgs">等待助手创建会话中的消息</param>
        public static void InsertAwaitMessage(params AwaitMsg[] awaitMsgs)
        {
            lock (GlobalLock)
            {
                try
                {
                    var _dbHelper = new SqlSugarDB(DbPath, PassWord);
                    // Null or empty input returns before any query runs.
                    if (awaitMsgs == null || awaitMsgs.Length <= 0)
                        return;
                    // Each incoming message costs one query that checks whether a row with the
                    // same sender, receiver and send time is already stored; only unmatched
                    // messages are kept. Two entries sharing that key in the same call both pass,
                    // since the check reads only stored rows.
                    var list = awaitMsgs.Where(msg =>
                    {
                        return !_dbHelper.Db.Queryable<AwaitMsg>().Any(o => o.SendUser.Equals(msg.SendUser) &&
                        o.GetUser.Equals(msg.GetUser) && o.SendTime == msg.SendTime);
                    }).ToList();
                    // If every message is already stored, the list is empty and Saveable is given
                    // no rows.
                    _dbHelper.Db.Saveable(list).ExecuteCommand();
                }
                catch (Exception ex)
                {
                    LogUtil.Log?.WriteLog("保存等待消息错误!", ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// 删除等待消息
        /// </summary>
        /// <param name="awaitMsgs">删除等待助手创建会话中的消息</param>
        public static void DeleteAwaitMessage(params AwaitMsg[] awaitMsgs)
        {
            lock (GlobalLock)
            {
                try
                {
                    var _dbHelper = new SqlSugarDB(DbPath, PassWord);
                    // The whole array goes to a single Deleteable call; a null or empty array
                    // returns before it.
                    if (awaitMsgs == null || awaitMsgs.Length <= 0)
                        return;
                    _dbHelper.Db.Deleteable(awaitMsgs.ToList()).With("").ExecuteCommand();
                }
                catch (Exception ex)
                {
                    LogUtil.Log?.WriteLog("删除消息错误!", ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// 根据Code和UserId获取用户
        /// </summary>
        public static Users GetUsers(string code, string userId)
        {
            lock (GlobalLock)
            {
                try
                {
                    var _dbHelper = new SqlSugarDB(DbPath, PassWord);
                    // Both code and user id must match, and the first matching user is returned.
                    // Null comes back when the query throws.
                    return _dbHelper.Db.Queryable<Users>().Where(o => o.Code.Equals(code) && o.UserId.Equals(userId)).First();
                }
                catch (Exception ex)
                {
                    LogUtil.Log?.WriteLog("获取用户", ex.Message, ex.StackTrace);
                    return null;
                }
            }
        }


        /// <summary>
        /// 获取所有本地聊天记录根据指定条件
        /// </summary>
        public static List<Messages> GetLocalMsgList(List<Users> userList, Users currentUser)
        {
            lock (GlobalLock)
            {
                var msgInfoList = new List<Messages>();
                try
                {
                    var _dbHelper = new SqlSugarDB(DbPath, PassWord);
                    // Message rows identify users as "Code-UserId", so the same string is built
                    // here. A current user with Code "main" and UserId "00000" gives "main-00000".
                    // A null current user throws inside the try, and the empty list is returned.
                    var currentUserMsgCode = currentUser.Code + "-" + currentUser.UserId;
                    userList.ForEach(userInfo =>
                    {
                        var userMsgCode = userInfo.Code + "-" + userInfo.UserId;
                        // Because && binds tighter than ||, the filter matches messages in either
                        // direction between this user and the current user. Each user contributes
                        // at most 100 rows, the newest by SendTime, taken as page 1 of size 100.
                        msgInfoList.AddRange(_dbHelper.Db.Queryable<Messages>().Where(o => o.GetUser == userMsgCode
                        && o.SendUser == currentUserMsgCode || o.SendUser == userMsgCode && o.GetUser == currentUserMsgCode)
                        .OrderBy(o => o.SendTime, OrderByType.Desc).ToPageList(1, 100));
                    });
                }
                catch (Exception ex)
                {
                    LogUtil.Log?.WriteLog("查询聊天记录失败!", ex.Message, ex.StackTrace);
                }
                // The per-user newest-first batches are merged and re-sorted oldest first across
                // all users. With three users the result holds up to 300 messages. If an exception
                // occurs midway, the batches already gathered are still returned.
                return msgInfoList.OrderBy(o => o.SendTime).ToList();
            }
        }

        /// <summary>
        /// 获取所有等待接收消息
        /// </summary>
        public static List<AwaitMsg> GetAwaitMsgs()
        {
            lock (GlobalLock)
            {
                try
                {
                    var _dbHelper = new SqlSugarDB(DbPath, PassWord);
                    // Pending messages come back oldest first. Unlike GetAllUserInfo, a failure
                    // here returns null rather than an empty list, so callers must check for null.
                    return _dbHelper.Db.Queryable<AwaitMsg>().OrderBy(msg => msg.SendTime, OrderByType.Asc).ToList();
                }
                catch (Exception ex)
                {
                    LogUtil.Log?.WriteLog("查询等待消息失败!", ex.Message, ex.StackTrace);
                    return null;
                }
            }
        }
    }
}
