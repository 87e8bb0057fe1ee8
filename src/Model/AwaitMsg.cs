using SqlSugar;

namespace XFMsgPushClient.Model
{
    /// <summary>
    /// 发送的消息
    /// </summary>
    public class AwaitMsg
    {
        /// <summary>
        /// The database does not generate Id, so each message must get a unique Id before insert.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = false)]
        public long Id { get; set; }
        public int MsgType { get; set; }
        public string SendUser { get; set; }
        public string GetUser { get; set; }
        public string MsgData { get; set; }
        public long SendTime { get; set; }
    }
}
