using SqlSugar;
using System;
using System.Windows;

namespace XFMsgPushClient.Model
{
    [SugarTable("ExceptionMsg")]
    public class ErrorMsg
    {
        /// <summary>
        /// The database does not assign the text key ID, so each new record gets a new Guid of
        /// its own.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string ExMethod { get; set; }
        public string ExMsg { get; set; }
        public string ExStackTrace { get; set; }
        public DateTime ExDateTime { get; set; }
        public string CurrentUserCode { get; set; }
    }
}
