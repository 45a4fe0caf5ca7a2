/*
 * Carries one page of synchronised data with its store, sync id and paging details. PageNumber and
 * PageSize read back as 1 and 10 when unset or not positive, and TotalPages is derived from
 * RecordCount and PageSize.
 */
using Ethics.HelperModules.ExtensionMethods;
using System;

namespace Ethics.HelperModules.SyncLogic
{
    public class SyncData
    {
        public SyncData() { }
        public SyncData(SyncSqlConfiguration syncItem)
        {
            SyncId = syncItem.SyncId;
            PageSize = syncItem.PageSize;
            StoreId = syncItem.StoreId;
        }
        public int? SyncId { get; set; }
        public int? StoreId { get; set; }
        public object Data { get; set; }
        private int? _pageNumber;
        public int? PageNumber
        {
            get
            {
                // A null value compares false, so null, 0 and negatives all read as 1.
                return _pageNumber > 0 ? _pageNumber : 1;
            }
            set
            {
                _pageNumber = value;
            }
        }
        public string StoreCode { get; set; }
        private int? _pageSize;
        public int? PageSize {
            get { return _pageSize > 0 ? _pageSize : 10; } /// Default Page Size =10
            set { _pageSize = value; }
        }
        /// <summary>
        /// Summary-No of Records Synchronized
        /// </summary>
        public int? RecordCount { get; set; }
        public string ErrorMessage { get; set; }

        public int TotalPages
        {
            get
            {
                // E.g. 25 records with page size 10 give 3 pages; a null or zero RecordCount gives
                // 1.
                return (PageSize > 0 && RecordCount > 0) ? ((PageSize > RecordCount) ? 1 : (int)Math.Ceiling((double)RecordCount / (double)PageSize)) : 1;
            }
        }

        public string syncIds { get; set; }

    }
}
