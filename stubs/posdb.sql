-- The SQL Server stand-in's sample database (loaded into MariaDB by test.sh and run-example.sh):
-- POS items with a store and a sync status, and the procedure that SyncSqlDataClientRepository
-- calls through the stand-in. Loading it again resets the sample rows.
DROP TABLE IF EXISTS pos_item;
CREATE TABLE pos_item (id INT AUTO_INCREMENT PRIMARY KEY, store_id INT NOT NULL, store_code VARCHAR(20) NOT NULL,
    name VARCHAR(50) NOT NULL, qty INT NOT NULL, price DECIMAL(10,2) NOT NULL, sync_status VARCHAR(20) NOT NULL);
INSERT INTO pos_item (store_id, store_code, name, qty, price, sync_status) VALUES
    (1, 'S001', 'Tea 250g', 12, 140.00, 'PENDING'),
    (1, 'S001', 'Coffee 100g', 5, 210.50, 'PENDING'),
    (1, 'S001', 'Sugar 1kg', 20, 48.00, 'SYNCED'),
    (2, 'S002', 'Rice 5kg', 8, 399.00, 'PENDING'),
    (2, 'S002', 'Salt 1kg', 30, 22.00, 'PENDING');

DELIMITER //
-- With UpdateIds: sets those rows' status to SP_STATUS. Without: first result set one INT
-- RecordCount of the rows in that status (and store), then the rows, a page of PageSize when given.
CREATE OR REPLACE PROCEDURE pos_sync_items(IN StoreId INT, IN StoreCode VARCHAR(20), IN SP_STATUS VARCHAR(20),
    IN PageNumber INT, IN PageSize INT, IN UpdateIds VARCHAR(1000))
BEGIN
    DECLARE RecordCount INT;
    DECLARE skip_rows INT DEFAULT 0;
    DECLARE take_rows INT DEFAULT 2147483647;
    IF UpdateIds IS NOT NULL AND UpdateIds <> '' THEN
        UPDATE pos_item SET sync_status = SP_STATUS WHERE FIND_IN_SET(id, REPLACE(UpdateIds, ' ', '')) > 0;
    ELSE
        SELECT COUNT(*) INTO RecordCount FROM pos_item
            WHERE (SP_STATUS IS NULL OR sync_status = SP_STATUS) AND (StoreId IS NULL OR store_id = StoreId)
              AND (StoreCode IS NULL OR store_code = StoreCode);
        SELECT RecordCount;
        IF PageSize > 0 THEN
            SET take_rows = PageSize;
            SET skip_rows = (GREATEST(IFNULL(PageNumber, 1), 1) - 1) * PageSize;
        END IF;
        SELECT id, store_id, store_code, name, qty, price, sync_status FROM pos_item
            WHERE (SP_STATUS IS NULL OR sync_status = SP_STATUS) AND (StoreId IS NULL OR store_id = StoreId)
              AND (StoreCode IS NULL OR store_code = StoreCode)
            ORDER BY id LIMIT skip_rows, take_rows;
    END IF;
END //
DELIMITER ;
