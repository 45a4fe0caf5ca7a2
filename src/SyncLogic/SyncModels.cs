/*
 * SyncModels has no members. SyncSqlConfiguration describes one sync job: the stored procedures
 * and status values for each side, the type or table names in JsonAliasName, paging, direction and
 * the API address. New instances are active, and both procedure names read back trimmed, with null
 * becoming an empty string.
 */
using Ethics.HelperModules.Logging;
using System;


namespace Ethics.HelperModules.SyncLogic
{
    public class SyncModels
    {
        public SyncModels()
        {

        }
    }
    public class SyncSqlConfiguration
    {

        private string _pos_SPName;
        private string _cpos_SPName;

        public SyncSqlConfiguration()
        {
            IsActive = true;
        }

        public int SyncId { get; set; }
        public int? StoreId { get; set; }
        public string StoreCode { get; set; }


        public string Title { get; set; }
        
        public bool? IsStoredProcedure { get; set; }
        public bool? IsPagingEnable { get; set; }
        
        public string POS_SPName {
            get {
                return (_pos_SPName ?? string.Empty).Trim();
            }
            set {
                _pos_SPName = value;
            }
        }
        public string POS_SPStatus { get; set; }
        public ExecDuration? ExecutionDurartion { get; set; }

        /// <summary>
        /// SyncLogic reads this as one type name, while SyncSqlDataClientRepository splits it on
        /// commas into table names.
        /// </summary>
        public string JsonAliasName { get; set; }
        public string TableName { get; set; }
        public string CPOS_SPName {
            get {
                return (_cpos_SPName ?? string.Empty).Trim();
            }
            set {
                _cpos_SPName = value;
            }
        }

        public string CPOS_SPStatus { get; set; }
        public ReqType? RequestType { get; set; }

        public SyncDirection? SyncDirection { get; set; }

        public bool? IsActive { get; set; }

        public int? PageSize { get; set; }
        public string ApiEndPoint { get; set; }


        public string BaseAddress { get; set; }


    }
}
