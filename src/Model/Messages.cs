/*
 * SqlSugar entity for the MSG_INFO table, where, unlike AWAIT_MSG, each row is keyed by a single
 * Id rather than by sender, receiver and send time.
 */
using SqlSugar;

namespace XFMsgPushClient.Model
{
    /// <summary>
/// 接受的消息
/// </summary>
[SugarTable("MSG_INFO")]
public class Messages
    {


        /// <summary>
        /// No IsIdentity flag, so inserts store whatever Id the caller sets.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public long Id { get; set; }
        public long OfflineId { get; set; }
        public int MsgType { get; set; }
        public int ReceiverId { get; set; }
        public int ReceiverType { get; set; }
        public string ReceiverName { get; set; }
        public string SendUser { get; set; }
        public string SendNick { get; set; }
        public string GetUser { get; set; }
        public string GetNick { get; set; }
        public int SendNos { get; set; }
        /// <summary>
        /// Stored in the Msg column, the same column name AwaitMsg uses.
        /// </summary>
        [SugarColumn(ColumnName = "Msg")]
        public string MsgData { get; set; }
        public long SendTime { get; set; }
        public int IsSend { get; set; }
        public int Revoked { get; set; }
        public int IsVisible { get; set; }

    }
}
