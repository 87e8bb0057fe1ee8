using SqlSugar;
using System;
using System.Windows;

namespace XFMsgPushClient
{
    public class SqlSugarDB
    { 
        public SqlSugarClient Db { get; }
        public  SqlSugarDB(string path,string pwd)
        {
            ConnectionConfig sugarConfig = new ConnectionConfig()
            {
                DbType = SqlSugar.DbType.Sqlite,
                ConnectionString = "Data Source=" + path + ";Password=" + pwd,
                IsAutoCloseConnection = true,
                InitKeyType = InitKeyType.Attribute
            };
         
            try
            {
                Db = new SqlSugarClient(sugarConfig);
                // OnError runs for every failed statement on this client, not only during
                // construction, and logs it unless this client is the log's own database.
                Db.Aop.OnError = e =>
                {
                    // Rolls back any open transaction so a failed statement leaves no partial
                    // writes.
                    Db.Ado.RollbackTran();
                    // The log's own database does not log its failures, or a failed log insert
                    // would log itself again without end.
                    if (this == LogUtil.exceptionDb) return;
                    string pars = "";
                    var arr = Newtonsoft.Json.Linq.JArray.FromObject(e.Parametres);
                    foreach (var item in arr)
                    { 
                        // Each parameter is logged as "value type, ", e.g. "5 Int32, abc String,
                        // ".
                        pars = pars + item["Value"].ToObject<string>() + " " + item["DbType"].ToObject<string>() + ", ";
                    }
               
                    LogUtil.Log.WriteLog("初始化数据源连接错误", e.Message, "数据库执行出错sql:\r\n" + e.Sql + "\r\n参数:" + pars);
                };
            }
            catch (Exception ex)
            {
                // On failure Db stays null, and later use of it throws.
                LogUtil.Log.WriteLog("初始化数据源连接错误", ex.Message, ex.StackTrace);
            }


        }
    }
}
