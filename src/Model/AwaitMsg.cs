using SqlSugar;

namespace XFMsgPushClient.Model
{
    /// <summary>
    /// 发送的消息
    /// </summary>
    [SugarTable("AWAIT_MSG")]
    public class AwaitMsg
    {
        /// <summary>
        /// Not stored: AWAIT_MSG has no Id column; a message is keyed by SendUser, GetUser and
        /// SendTime.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public long Id { get; set; }
        public int MsgType { get; set; }
        [SugarColumn(IsPrimaryKey = true)]
        public string SendUser { get; set; }
        [SugarColumn(IsPrimaryKey = true)]
        public string GetUser { get; set; }
        [SugarColumn(ColumnName = "Msg")]
        public string MsgData { get; set; }
        [SugarColumn(IsPrimaryKey = true)]
        public long SendTime { get; set; }
        public int IsSend { get; set; }
        public int Revoked { get; set; }
        public long RecTime { get; set; }
    }
}
