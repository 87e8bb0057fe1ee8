/*
 * Groups a list of Messages records under one user's code and nickname.
 */
using System.Collections.Generic;

namespace XFMsgPushClient.Model {
    public class UserMsgInfo {
        public string UserCode { get; set; }
        public string NickName { get; set; }
        public List<Messages> Msgs { get; set; }
    }
}
