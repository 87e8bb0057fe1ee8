using SqlSugar;
using System;

namespace XFMsgPushClient.Model {
    public class Users {

        /// <summary>
        /// Id is supplied by the caller, not generated.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = false)]
        public int Id { get; set; }
        public string Code { get; set; }
        public string UserId { get; set; }
        public string NickName { get; set; }
        public int? Gender { get; set; } = 1;
        public bool OnlineState { get; set; }
        /// <summary>
        /// Defaults to local time when the object is constructed, unless it is overwritten.
        /// </summary>
        public DateTime LastLoginTime { get; set; } = DateTime.Now;
    }
}
