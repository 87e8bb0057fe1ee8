using SqlSugar;
using System;
using System.Windows;

namespace XFMsgPushClient.Model
{
    public class ErrorMsg
    {
        /// <summary>
        /// The database assigns Id on insert because it is an identity key, so new records need not
        /// set it.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string ExMethod { get; set; }
        public string ExMsg { get; set; }
        public string ExStackTrace { get; set; }
        public DateTime ExDateTime { get; set; }
        public string CurrentUserCode { get; set; }
    }
}
