-- The log database of both jobs; rerunnable. Loaded by start.sh as root.
CREATE DATABASE IF NOT EXISTS PennyDrop;
USE PennyDrop;

CREATE TABLE IF NOT EXISTS ServiceLog (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    RequestUri VARCHAR(2048),
    RequestMessage LONGTEXT,
    ResMessage LONGTEXT,
    RequestTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ResponseTime DATETIME NULL
);

DELIMITER //
CREATE OR REPLACE PROCEDURE sp_TPA_InsertServiceLog(IN RequestUri VARCHAR(2048), IN RequestMessage LONGTEXT)
BEGIN
    INSERT INTO ServiceLog (RequestUri, RequestMessage) VALUES (RequestUri, RequestMessage);
    SELECT LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE SP_UpdateLogs(IN Id INT, IN ResMessage LONGTEXT)
BEGIN
    UPDATE ServiceLog SET ServiceLog.ResMessage = ResMessage, ServiceLog.ResponseTime = NOW() WHERE ServiceLog.Id = Id;
END //
DELIMITER ;

CREATE USER IF NOT EXISTS 'pennydrop'@'localhost' IDENTIFIED BY 'pennydrop';
GRANT ALL PRIVILEGES ON PennyDrop.* TO 'pennydrop'@'localhost';
