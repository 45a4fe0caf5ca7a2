/*
 * Fetches sync data and updates sync flags through the procedure named by the inherited spName,
 * using SqlServerHelper's DbDataSet and DbExecuteNonQuery. The first result table must hold the
 * record count in its first cell; later tables carry the data, are renamed from the comma list in
 * JsonAliasName and are serialised into SyncData.Data. sqlParam picks parameters from the id's
 * type, the status, the paging flag and the ids to update. syncConfig must be set before any call.
 */
using Ethics.HelperModules.DataContext;
using Ethics.HelperModules.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Ethics.HelperModules.SyncLogic
{
    public class SyncSqlDataClientRepository:SqlServerHelper,IDisposable
    {
        public SyncSqlConfiguration syncConfig { get; set; }
        public DataSet ds { get; set; }
        private int pageNo { get; set; }
                
        public SyncData GetPOSSyncData(string _status)
        {            
            return prepareSyncDataToSend(0, _status);
        }

        private SyncData prepareSyncDataToSend(object id=null, string status = "")
        {
            var toret = new SyncData(syncConfig);
            // SyncData reads a pageNo of 0 or less as page 1.
            toret.PageNumber = pageNo;

            if (syncConfig != null)
            {
                ds = DbDataSet(spName, sqlParam(id, status), CommandType.StoredProcedure);
                // The cell must be a boxed Int32; DBNull or a bigint count throws
                // InvalidCastException, and an empty first table throws IndexOutOfRangeException.
                toret.RecordCount = (int)ds.Tables[0].Rows[0][0];
                if (toret.RecordCount  > 0)
                {
                    if (ds.Tables.Count > 1)
                    {
                        var finalDataSet = new DataSet("root");
                        ///From Table 1 Onwards data in DataDetail Object
                        int i = 1;
                        // E.g. alias "Orders,Lines" with three result tables names table 1 Orders
                        // and table 2 Lines; names past the last table and tables past the last
                        // name are skipped. Copy is needed because a DataTable can belong to only
                        // one DataSet.
                        foreach (var item in syncConfig.JsonAliasName.Split(','))
                        {
                            if (i < ds.Tables.Count)
                            {
                                ds.Tables[i].TableName = item;
                                finalDataSet.Tables.Add(ds.Tables[i].Copy());
                                i++;
                            }
                        }
                        toret.Data = finalDataSet.ToSerialize();
                    }
                }
            }
            return toret;
        }
        public SyncData GetCPOSSyncData(int storeId )
        {
            return prepareSyncDataToSend(storeId);
        }
        public SyncData GetCPOSSyncData(string storeCode )
        {
            return prepareSyncDataToSend(storeCode);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="status">SP_STATUS to filter records</param>
        /// <param name="updateStatusIds">Comma separeted Table Ids to Update After Successfull Synchroniztion</param>
        /// <returns></returns>
        public List<SqlParameter> sqlParam(object id = null,string status = "", string updateStatusIds = "")
        {
            List<SqlParameter> oSqlParam = new List<SqlParameter>();
            
            // GetType must equal int or string exactly, so e.g. a boxed long adds neither store
            // parameter.
            if (id != null && id.GetType()==typeof(int) && (int)id >0 )
                oSqlParam.Add(id.ToSqlParameter("@StoreId", SqlDbType.Text));///Sync information for Spacific Store
            if (id != null && id.GetType() == typeof(string) && !string.IsNullOrEmpty((string)id) )
                oSqlParam.Add(id.ToSqlParameter("@StoreCode", SqlDbType.Text));///Sync information for Spacific Store

            if (!string.IsNullOrEmpty(status))
                oSqlParam.Add(status.ToSqlParameter("@SP_STATUS", SqlDbType.Text));///Synchronization Status for Filter Record
            if (syncConfig.IsPagingEnable.GetValueOrDefault() )
            {
                oSqlParam.Add(pageNo.ToSqlParameter("@PageNumber", SqlDbType.Text));
                oSqlParam.Add(syncConfig.PageSize.ToSqlParameter("@PageSize", SqlDbType.Text));
            }
            if (!string.IsNullOrEmpty(updateStatusIds))
                oSqlParam.Add(updateStatusIds.ToSqlParameter("@UpdateIds", SqlDbType.Text));///comma separated id string of Rows modified

            return oSqlParam;

        }

        /// <summary>
        /// Set Syn Flag CPOS ACK rows in Server System
        /// </summary>
        /// <param name="_status"></param>
        /// <param name="_updateStatusIds"></param>
        /// <returns></returns>
        public bool UpdateSyncFlag(string _status, string _updateStatusIds = "")
        {
            // Returns true or throws; the 0 id adds no store parameter, and the ids are sent as
            // @UpdateIds.
            DbExecuteNonQuery(spName, sqlParam(0, _status, _updateStatusIds), false, CommandType.StoredProcedure);
            return true;
        }


        public void dispose()
        {
            // Drops the references to the data and configuration before calling Dispose.
            ds = null;
            syncConfig = null;
            Dispose();
        }

    }
}
