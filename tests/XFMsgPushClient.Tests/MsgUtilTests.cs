/*
 * Drives the chat store through MsgUtil's static methods: each test first calls CreateInitDb on
 * its own temporary file, then adds contacts, messages or waiting messages and checks what the
 * read methods return. Messages name users as Code-UserId, so Contact(1, ...) is c-u1 and the
 * personal user is addressed as main-00000. The last test points the store at a folder that does
 * not exist, to check that failures give a fallback value and a log entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XFMsgPushClient.Model;
using XFMsgPushClient.Util;
using Xunit;

namespace XFMsgPushClient.Tests
{
    /// <summary>
    /// The chat store: each test starts on a new exception log and a new store.
    /// </summary>
    public class MsgUtilTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own store file and,
        /// through the constructor, its own log.
        /// </summary>
        private readonly string dbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public MsgUtilTests()
        {
            LogUtil.CreateLogUtil("ExceptionMsg", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
        }

        private static Users Contact(int id, string nickName)
        {
            return new Users { Id = id, Code = "c", UserId = "u" + id, NickName = nickName };
        }

        private static Messages Message(long id, string sendUser, string getUser, long sendTime)
        {
            return new Messages
            {
                Id = id,
                ReceiverName = "r",
                SendUser = sendUser,
                SendNick = "s",
                GetUser = getUser,
                GetNick = "g",
                MsgData = "msg" + id,
                SendTime = sendTime
            };
        }

        private static AwaitMsg Await(string sendUser, long sendTime, string msgData)
        {
            return new AwaitMsg { SendUser = sendUser, GetUser = "00000", SendTime = sendTime, MsgData = msgData };
        }

        [Fact]
        public void CreateInitDb_CreatesTheStoreAndThePersonalUser()
        {
            Assert.True(MsgUtil.CreateInitDb(dbPath, "pwd"));
            // Opening a store that already exists must also return true.
            Assert.True(MsgUtil.CreateInitDb(dbPath, "pwd"));

            var personal = MsgUtil.GetUsers("MAIN", "00000");
            Assert.Equal(0, personal.Id);
            Assert.Equal("个人", personal.NickName);
        }

        [Fact]
        public void AddOrUpdateUserInfo_AddsAndRenamesContacts()
        {
            MsgUtil.CreateInitDb(dbPath, "pwd");

            MsgUtil.AddOrUpdateUserInfo(Contact(1, "one"), Contact(2, "two"));
            MsgUtil.AddOrUpdateUserInfo(Contact(1, "renamed"));

            // Only the two contacts come back, without the personal user, and contact 1 comes back
            // once under its new name, so a second call with an existing Id updates rather than
            // adds.
            var contacts = MsgUtil.GetAllUserInfo(0).OrderBy(u => u.Id).ToList();
            Assert.Equal(new[] { "renamed", "two" }, contacts.Select(u => u.NickName));
        }

        [Fact]
        public void Messages_AreSavedAndListedPerContactOldestFirst()
        {
            MsgUtil.CreateInitDb(dbPath, "pwd");
            // An empty list is reported as false, not as a successful save.
            Assert.False(MsgUtil.AddMsgInfo(new List<Messages>()));

            Assert.True(MsgUtil.AddMsgInfo(new List<Messages>
            {
                Message(1, "main-00000", "c-u1", 30),
                Message(2, "c-u1", "main-00000", 10),
                Message(3, "c-u2", "c-u1", 20)
            }));
            // Messages 1 (to c-u1 at 30) and 2 (from c-u1 at 10) lie between contact 1 and the
            // personal user. Message 3 also touches c-u1 but comes from c-u2, so it is left out,
            // and the result runs 2 then 1 by SendTime.
            var list = MsgUtil.GetLocalMsgList(new List<Users> { Contact(1, "one") }, MsgUtil.GetUsers("main", "00000"));
            Assert.Equal(new long[] { 2, 1 }, list.Select(m => m.Id));

            var changed = Message(1, "main-00000", "c-u1", 30);
            changed.MsgData = "changed";
            // With the same Id 1 the row is updated rather than added, and the very instance
            // passed in comes back.
            Assert.Same(changed, MsgUtil.InsertOrUpdateMessage(changed));
            var stored = MsgUtil.GetLocalMsgList(new List<Users> { Contact(1, "one") }, MsgUtil.GetUsers("main", "00000"));
            Assert.Equal(new[] { "msg2", "changed" }, stored.Select(m => m.MsgData));
        }

        [Fact]
        public void AwaitMessages_AreKeptOnceListedOldestFirstAndDeleted()
        {
            MsgUtil.CreateInitDb(dbPath, "pwd");

            MsgUtil.InsertAwaitMessage(Await("a", 20, "first"), Await("b", 10, "other"));
            // Same sender, receiver and time as the first entry, so no row is added and the stored
            // text stays first rather than again.
            MsgUtil.InsertAwaitMessage(Await("a", 20, "again"));
            Assert.Equal(new[] { "other", "first" }, MsgUtil.GetAwaitMsgs().Select(m => m.MsgData));

            // The text is null here, so the waiting message is expected to be found without it.
            MsgUtil.DeleteAwaitMessage(Await("a", 20, null));
            Assert.Equal(new[] { "other" }, MsgUtil.GetAwaitMsgs().Select(m => m.MsgData));
        }

        [Fact]
        public void StoreOutOfReach_ReturnsTheCatchValueAndLogs()
        {
            // The parent folder, a fresh Guid under the temp path, does not exist, so the file
            // cannot be created. CreateInitDb returns false, and the read below gives an empty
            // list instead of throwing.
            Assert.False(MsgUtil.CreateInitDb(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "store.db"), "pwd"));
            Assert.Empty(MsgUtil.GetAllUserInfo(0));

            // Each of the two failures is expected as its own entry in LogUtil.Log, told apart by
            // ExMethod.
            var entries = LogUtil.Log.ReadLog(DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Contains(entries, e => e.ExMethod == "初始化数据库失败!");
            Assert.Contains(entries, e => e.ExMethod == "获取用户信息错误!");
        }
    }
}
