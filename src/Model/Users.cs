/*
 * SqlSugar entity for a user row; with no SugarTable attribute, the table name follows the class
 * name, and two properties live only in memory.
 */
using SqlSugar;
using System;

namespace XFMsgPushClient.Model {
    public class Users {

        /// <summary>
        /// IsIdentity is false, so the caller must set Id before inserting.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = false)]
        public int Id { get; set; }
        public long OfflineId { get; set; }
        public int Type { get; set; }
        public string Code { get; set; }
        public string UserId { get; set; }
        public string NickName { get; set; }
        public int IsPublic { get; set; }
        public int Offline { get; set; }
        public int IsConnected { get; set; }
        public int IsDelete { get; set; }
        public int IsSilence { get; set; }
        public long CreateTime { get; set; }
        public long ModifyTime { get; set; }
        /// <summary>
        /// Not stored; each new instance starts at 1.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public int? Gender { get; set; } = 1;
        [SugarColumn(ColumnName = "Online")]
        public bool OnlineState { get; set; }
        /// <summary>
        /// Not stored; set to the local time when the instance is created.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public DateTime LastLoginTime { get; set; } = DateTime.Now;
    }
}
