/*
 * Describes one synchronisation run and turns it into Dapper parameters. The constructor stores
 * the direction as its enum name and stamps the local time; dParam and dParamZota share the
 * parameters from getParam and add StoreId or StoreCode respectively to identify the store.
 */
using Dapper;
using System;

namespace Ethics.HelperModules.SyncLogic
{
    public class SyncLog
    {
        public SyncLog(SyncDirection direction)
        {
            // SyncDirection below compares this text with "CPOS_TO_POS", so renaming that enum
            // member changes the mapping.
            Direction = direction.ToString();
            SyncDate = DateTime.Now;
        }
        public long? LogId { get; set; }
        public int? StoreId { get; set; }
        public int? SyncId { get; set; }
        public string StoreCode { get; set; }
        public int? SyncRecordCount { get; set; }
        /// <summary>
        /// Synchronization Initiated Time
        /// </summary>
        public DateTime? SyncDate { get; set; }

        public string SyncDescription { get; set; }
        public string Direction { get; set; }
        public SyncDirection? SyncDirection {
            get {
                // Any other text, null included, maps to POS_TO_CPOS.
                return Direction == "CPOS_TO_POS" ? global::Ethics.HelperModules.SyncLogic.SyncDirection.CPOS_TO_POS : global::Ethics.HelperModules.SyncLogic.SyncDirection.POS_TO_CPOS;
            }
        }
        public DynamicParameters dParam(string status)
        {
            var p= getParam(status);
            ///add paramenter StoreId for identify CPOS
            p.Add("@StoreId", StoreId);
            return p;
        }
        public DynamicParameters dParamZota(string status)
        {
            var p = getParam(status);
            ///add paramenter StoreCode for identify CPOS
            p.Add("@StoreCode", StoreCode);
            return p;
        }
        private  DynamicParameters getParam(string status)
        {
            
            var p = new DynamicParameters();
            // Names must match the stored procedure's parameters; null properties are still added,
            // with a null value.
            p.Add("@Status", status);
            
            p.Add("@LogId", LogId);
            p.Add("@SyncId", SyncId);

            p.Add("@SyncRecordCount", SyncRecordCount);
            p.Add("@SyncDate", SyncDate);
            p.Add("@SyncDescription", SyncDescription);
            p.Add("@Direction", Direction);
            return p;
        }
    }
}
