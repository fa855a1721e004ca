-- Central database: the lab's live data that the service syncs with, and the source of the backup.
CREATE DATABASE IF NOT EXISTS machost_modern;
USE machost_modern;

CREATE TABLE mac_data (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  LabNo VARCHAR(50) NOT NULL DEFAULT '',
  LabObservation_ID VARCHAR(50) NOT NULL DEFAULT '',
  Reading VARCHAR(200) NOT NULL DEFAULT '',
  machineid VARCHAR(50) NOT NULL DEFAULT '',
  RerunReason VARCHAR(200) NOT NULL DEFAULT '',
  reading1 VARCHAR(200) NOT NULL DEFAULT '',
  machineid1 VARCHAR(50) NOT NULL DEFAULT '',
  RerunReason1 VARCHAR(200) NOT NULL DEFAULT '',
  reading2 VARCHAR(200) NOT NULL DEFAULT '',
  machineid2 VARCHAR(50) NOT NULL DEFAULT '',
  RerunReason2 VARCHAR(200) NOT NULL DEFAULT '',
  reading3 VARCHAR(200) NOT NULL DEFAULT '',
  machineid3 VARCHAR(50) NOT NULL DEFAULT '',
  RerunReason3 VARCHAR(200) NOT NULL DEFAULT '',
  dtEntry DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PName VARCHAR(100) NOT NULL DEFAULT '',
  Age VARCHAR(20) NOT NULL DEFAULT '',
  DOB VARCHAR(30) NOT NULL DEFAULT '',
  Gender VARCHAR(10) NOT NULL DEFAULT '',
  MachineName VARCHAR(100) NOT NULL DEFAULT '',
  Test_id VARCHAR(50) NOT NULL DEFAULT '',
  BarcodeNo VARCHAR(50) NOT NULL DEFAULT '',
  LedgerTransactionNo VARCHAR(50) NOT NULL DEFAULT '',
  InvestigationName VARCHAR(200) NOT NULL DEFAULT '',
  LabObservationName VARCHAR(200) NOT NULL DEFAULT '',
  Temprature VARCHAR(20) NOT NULL DEFAULT '',
  VialID VARCHAR(50) NOT NULL DEFAULT '',
  STATUS VARCHAR(20) NOT NULL DEFAULT 'Receive',
  isSync INT NOT NULL DEFAULT 0,
  MacDate DATETIME NULL
);

CREATE TABLE mac_data_backup LIKE mac_data;

CREATE TABLE mac_observation_bd (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  LabNo VARCHAR(50) NOT NULL DEFAULT '',
  Machine_Id VARCHAR(50) NOT NULL DEFAULT '',
  Machine_ParamID VARCHAR(50) NOT NULL DEFAULT '',
  Reading VARCHAR(200) NOT NULL DEFAULT '',
  mic VARCHAR(50) NOT NULL DEFAULT '',
  dtEntry DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `Type` VARCHAR(20) NOT NULL DEFAULT '',
  ParamName VARCHAR(100) NOT NULL DEFAULT '',
  Interpretation VARCHAR(200) NOT NULL DEFAULT '',
  IsSync INT NOT NULL DEFAULT 0
);

CREATE TABLE f_login (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  username VARCHAR(50) NOT NULL,
  PASSWORD VARCHAR(100) NOT NULL,
  RoleId INT NOT NULL,
  active INT NOT NULL DEFAULT 1
);

CREATE TABLE global_appsetup (
  OptionType VARCHAR(50) PRIMARY KEY,
  Updatedate DATETIME NOT NULL
);
INSERT INTO global_appsetup VALUES ('BackupApplication', NOW());

CREATE TABLE table_master (
  TABLE_NAME VARCHAR(64) PRIMARY KEY,
  AllowReplication INT NOT NULL DEFAULT 0
);
INSERT INTO table_master VALUES ('mac_data_backup', 1);

DELIMITER //
-- Refills mac_data_backup with the mac_data rows entered from dtFrom to the end of dtTo.
CREATE PROCEDURE backup_livedata(dtFrom DATE, dtTo DATE)
BEGIN
  DELETE FROM mac_data_backup;
  INSERT INTO mac_data_backup SELECT * FROM mac_data WHERE dtEntry >= dtFrom AND dtEntry < DATE_ADD(dtTo, INTERVAL 1 DAY);
END //
DELIMITER ;
