-- Tables and procedures that the MySqlServerHelper and Dapper tests call; loaded by test.sh.
CREATE TABLE IF NOT EXISTS item (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(50) NOT NULL, qty INT NULL);
CREATE TABLE IF NOT EXISTS sync_log (id INT AUTO_INCREMENT PRIMARY KEY, status VARCHAR(20), store_id INT,
    sync_id INT, record_count INT, sync_date DATETIME, description VARCHAR(100), direction VARCHAR(20));

DELIMITER //
CREATE OR REPLACE PROCEDURE item_add(IN p_name VARCHAR(50), IN p_qty INT)
BEGIN
    INSERT INTO item (name, qty) VALUES (p_name, p_qty);
END //
CREATE OR REPLACE PROCEDURE item_find(IN p_name VARCHAR(50))
BEGIN
    SELECT id, name, qty FROM item WHERE name LIKE p_name ORDER BY id;
END //
CREATE OR REPLACE PROCEDURE item_count(IN p_name VARCHAR(50))
BEGIN
    SELECT COUNT(*) FROM item WHERE name LIKE p_name;
END //
CREATE OR REPLACE PROCEDURE item_find_and_count(IN p_name VARCHAR(50))
BEGIN
    SELECT id, name, qty FROM item WHERE name LIKE p_name ORDER BY id;
    SELECT COUNT(*) AS total FROM item WHERE name LIKE p_name;
END //
CREATE OR REPLACE PROCEDURE sync_log_add(IN Status VARCHAR(20), IN LogId BIGINT, IN SyncId INT, IN SyncRecordCount INT,
    IN SyncDate DATETIME, IN SyncDescription VARCHAR(100), IN Direction VARCHAR(20), IN StoreId INT)
BEGIN
    INSERT INTO sync_log (status, store_id, sync_id, record_count, sync_date, description, direction)
    VALUES (Status, StoreId, SyncId, SyncRecordCount, SyncDate, SyncDescription, Direction);
END //
DELIMITER ;
