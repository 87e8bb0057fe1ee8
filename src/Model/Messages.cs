using SqlSugar;

namespace XFMsgPushClient.Model
{
    /// <summary>
/// 接受的消息
/// </summary>
public class Messages
    {


        /// <summary>
        /// Id is a plain key with no identity, so it comes with the message and a repeated Id
        /// conflicts.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public long Id { get; set; }
        public int MsgType { get; set; }
        public string SendUser { get; set; }
        public string GetUser { get; set; }
        public string MsgData { get; set; }
        public long SendTime { get; set; }

    }
}
