-- The DP gateway database: every connection-string setting of Web.config points here.
DROP DATABASE IF EXISTS dpgateway;
CREATE DATABASE dpgateway CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'dpuser'@'127.0.0.1' IDENTIFIED BY 'dppass';
GRANT ALL PRIVILEGES ON dpgateway.* TO 'dpuser'@'127.0.0.1';
USE dpgateway;

-- Settings that switch the page's branches; read on every request.
CREATE TABLE tblSettings (sKey VARCHAR(100) PRIMARY KEY, sValue TEXT NOT NULL);
CREATE TABLE tblMessages (sMsgCode VARCHAR(20) PRIMARY KEY, sMsgValue TEXT NOT NULL);
CREATE TABLE tblDisclaimer (sModule VARCHAR(20) PRIMARY KEY, sDisclaimer TEXT NOT NULL);

-- Clients, their trading details and market segments.
CREATE TABLE tblUsers (
  sUserId VARCHAR(30), sGroupId VARCHAR(30), sUserName VARCHAR(100), sDealerCode VARCHAR(30), sGroupCode VARCHAR(30),
  bIsDPLevel TINYINT, bIsCipherLnkEnabled TINYINT, nCipherValidity INT, sManagerVersion VARCHAR(20),
  sOMIP VARCHAR(100), sRMSMsmqpath VARCHAR(200), sOMConName VARCHAR(50), sOFConName VARCHAR(50),
  PRIMARY KEY (sUserId, sGroupId));
CREATE TABLE tblUserSegments (sUserId VARCHAR(30), sGroupId VARCHAR(30), nMktSegId INT, sSegmentName VARCHAR(30), sLoginAllowed VARCHAR(5),
  PRIMARY KEY (sUserId, sGroupId, nMktSegId));

-- DP banks, their gateway addresses, and the clients' beneficiary accounts.
CREATE TABLE tblDPBanks (
  sDPBankId VARCHAR(20) PRIMARY KEY, sDPBankName VARCHAR(100), nOrder INT, bActive TINYINT,
  sDPBankURL VARCHAR(300), sDPHoldURL VARCHAR(300), sDPReleaseURL VARCHAR(300), sDPBankCNTURL VARCHAR(300), sDPReturnURL VARCHAR(300),
  sBrokerId VARCHAR(30), sRelationId VARCHAR(30), IsDPVendorLinkedBank VARCHAR(5), sDPVendorId VARCHAR(20));
CREATE TABLE tblDPMapping (sDPId VARCHAR(20) PRIMARY KEY, sDPBankId VARCHAR(20));
CREATE TABLE tblClientDPAccounts (sUserId VARCHAR(30), sGroupId VARCHAR(30), sDPId VARCHAR(20), nBeneficiaryAccountNumber VARCHAR(20),
  PRIMARY KEY (sUserId, sGroupId, sDPId, nBeneficiaryAccountNumber));
CREATE TABLE tblDPUserDetails (sUserId VARCHAR(30), sGroupId VARCHAR(30), sClientKey VARCHAR(40), dtUpdated DATETIME,
  PRIMARY KEY (sUserId, sGroupId, sClientKey));
CREATE TABLE tblDPRequestInitiatedFrom (nId INT AUTO_INCREMENT PRIMARY KEY, sUserId VARCHAR(30), sGroupId VARCHAR(30), sUserCode VARCHAR(30),
  sGroupCode VARCHAR(30), sDPBankId VARCHAR(20), sProduct VARCHAR(50), sCallingFrom VARCHAR(100), bIsMobileDevice TINYINT, dtRequest DATETIME);

-- What the banks said: the holdings of a client's account at a bank (stp_GetHoldingView reads them),
-- and every request sent to a bank under its batch id, with its scrips and their results.
CREATE TABLE tblHoldingView (
  sUserId VARCHAR(30), sGroupId VARCHAR(30), sDPBankId VARCHAR(20), sClientKey VARCHAR(40), sISINNo VARCHAR(20), sScripName VARCHAR(100),
  nFreeDPBalanceQty INT, nBlockedQty INT, nAvailDPBalanceQty INT, nLTP DECIMAL(18,2) DEFAULT 0, nHoldPrice DECIMAL(18,2) DEFAULT 0,
  nStockValue DECIMAL(18,2) DEFAULT 0, nBlockedSellQty INT DEFAULT 0,
  PRIMARY KEY (sUserId, sGroupId, sDPBankId, sISINNo));
CREATE TABLE tblDPBankRequests (
  sBatchId VARCHAR(60), sTransactionRefNo VARCHAR(60), sUserId VARCHAR(30), sGroupId VARCHAR(30), sUserCode VARCHAR(30), sDPBankId VARCHAR(20),
  sMessageType VARCHAR(20), sDescription VARCHAR(50), sClientId VARCHAR(30), sDPBeneficiaryId VARCHAR(30), sRemark VARCHAR(100),
  sStatus VARCHAR(20) DEFAULT 'SENT', sRespDesc TEXT, dtRequest DATETIME,
  PRIMARY KEY (sTransactionRefNo));
CREATE TABLE tblDPRequestScrips (
  sBatchId VARCHAR(60), sTransactionRefNo VARCHAR(60), sISIN VARCHAR(20), sScripName VARCHAR(100), nQuantity INT,
  sStatus VARCHAR(20) DEFAULT 'SENT', sRespDesc TEXT,
  PRIMARY KEY (sTransactionRefNo, sISIN));
