-- Local database beside the analysers. Mac_dataSixToTwo writes each value as a quoted literal, so the
-- columns that it fills are text but for dtEntry; MacDate and mac_observation_bd.dtEntry are compared
-- with dates.
CREATE DATABASE IF NOT EXISTS machost_modern;
USE machost_modern;

CREATE TABLE mac_data (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  LIS VARCHAR(10) NOT NULL DEFAULT '',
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
  isSync VARCHAR(10) NOT NULL DEFAULT '',
  MacDate DATETIME NULL,
  IsSyncNew INT NOT NULL DEFAULT 0
);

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

DELIMITER //
-- Copies the restored mac_data_backup rows that mac_data does not hold yet, tagged LIS 6 as
-- Mac_dataSixToTwo writes them.
CREATE PROCEDURE sp_restore()
BEGIN
  INSERT INTO mac_data(LIS,LabNo,LabObservation_ID,Reading,machineid,RerunReason,reading1,machineid1,RerunReason1,reading2,machineid2,RerunReason2,reading3,machineid3,RerunReason3,dtEntry,PName,Age,DOB,Gender,MachineName,Test_id,BarcodeNo,LedgerTransactionNo,InvestigationName,LabObservationName,Temprature,VialID,isSync)
  SELECT '6',b.LabNo,b.LabObservation_ID,b.Reading,b.machineid,b.RerunReason,b.reading1,b.machineid1,b.RerunReason1,b.reading2,b.machineid2,b.RerunReason2,b.reading3,b.machineid3,b.RerunReason3,b.dtEntry,b.PName,b.Age,b.DOB,b.Gender,b.MachineName,b.Test_id,b.BarcodeNo,b.LedgerTransactionNo,b.InvestigationName,b.LabObservationName,b.Temprature,b.VialID,b.isSync
  FROM mac_data_backup b
  WHERE NOT EXISTS (SELECT 1 FROM mac_data m WHERE m.LabNo=b.LabNo AND m.LabObservation_ID=b.LabObservation_ID);
END //
DELIMITER ;
