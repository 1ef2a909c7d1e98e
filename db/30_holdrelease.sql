-- Hold and release: the requests' scrips with segment and collateral, the order-management
-- server's answers, the manager status, scrip margins (LCP, haircut), funds per periodicity.
USE dpgateway;

-- A scrip of a request: its market segment (AXIS) and LCP, haircut % and collateral value (AXIS hold).
-- sStatus becomes 'SUCCESS' when the bank's reply accepts the scrip (GetTodaysHoldQuantity counts those).
ALTER TABLE tblDPRequestScrips ADD COLUMN nSegmentId INT DEFAULT 0, ADD COLUMN nLCP DECIMAL(18,2) DEFAULT 0,
  ADD COLUMN nHairCutPer DECIMAL(9,2) DEFAULT 0, ADD COLUMN nCollateralValue DECIMAL(18,2) DEFAULT 0;

-- Allocation/deallocation requests sent to the order-management server; sResponseCode stays NULL until it answers.
CREATE TABLE tblDPOMSRequests (
  sTransactionRefNo VARCHAR(60) PRIMARY KEY, sUserId VARCHAR(30), sGroupId VARCHAR(30), sDPBankId VARCHAR(20),
  sISIN VARCHAR(20), sDPBeneficiaryId VARCHAR(30), nQuantity INT, nRequestType INT, sResponseCode VARCHAR(20),
  dtRequest DATETIME, dtResponse DATETIME);

CREATE TABLE tblManagerStatus (sManagerId VARCHAR(20) PRIMARY KEY, sStatus VARCHAR(5));
CREATE TABLE tblPGErrorCodes (sErrorCode VARCHAR(10) PRIMARY KEY, sErrorDesc VARCHAR(200), nMessageMode INT);
CREATE TABLE tblScripMargin (sISINCode VARCHAR(20) PRIMARY KEY, nLCP DECIMAL(18,2), nHairCutPer DECIMAL(9,2));
CREATE TABLE tblRMSFunds (sUserId VARCHAR(30), sGroupId VARCHAR(30), nPeriodicity INT, nAvailableBalance DECIMAL(18,2),
  PRIMARY KEY (sUserId, sGroupId, nPeriodicity));
CREATE TABLE tblProductPeriodicity (nProductId INT, sManagerVersion VARCHAR(20), nPGPeriodicityId INT,
  PRIMARY KEY (nProductId, sManagerVersion, nPGPeriodicityId));

DELIMITER //
CREATE PROCEDURE stp_InsertDPBankRequest(IN pBatchId VARCHAR(60), IN pRefNo VARCHAR(60), IN pUserId VARCHAR(30),
  IN pGroupId VARCHAR(30), IN pUserCode VARCHAR(30), IN pBankId VARCHAR(20), IN pMessageType VARCHAR(20),
  IN pDescription VARCHAR(50), IN pClientId VARCHAR(30), IN pBeneficiaryId VARCHAR(30), IN pRemark VARCHAR(100))
BEGIN
  INSERT INTO tblDPBankRequests (sBatchId, sTransactionRefNo, sUserId, sGroupId, sUserCode, sDPBankId, sMessageType,
    sDescription, sClientId, sDPBeneficiaryId, sRemark, dtRequest)
  VALUES (pBatchId, pRefNo, pUserId, pGroupId, pUserCode, pBankId, pMessageType, pDescription, pClientId, pBeneficiaryId, pRemark, NOW());
END //

CREATE PROCEDURE stp_InsertDPRequestScrip(IN pBatchId VARCHAR(60), IN pRefNo VARCHAR(60), IN pISIN VARCHAR(20),
  IN pScripName VARCHAR(100), IN pQuantity INT, IN pSegmentId INT, IN pLCP DECIMAL(18,2), IN pHairCutPer DECIMAL(9,2),
  IN pCollateralValue DECIMAL(18,2))
BEGIN
  INSERT INTO tblDPRequestScrips (sBatchId, sTransactionRefNo, sISIN, sScripName, nQuantity, nSegmentId, nLCP, nHairCutPer, nCollateralValue)
  VALUES (pBatchId, pRefNo, pISIN, pScripName, pQuantity, pSegmentId, pLCP, pHairCutPer, pCollateralValue);
END //

-- Today's accepted hold quantity less today's accepted releases at a bank account, and the collateral
-- value of one share (LCP less haircut) from today's accepted holds.
CREATE PROCEDURE stp_GetTodaysHoldQuantity(IN pUserId VARCHAR(30), IN pBankId VARCHAR(20), IN pISIN VARCHAR(20),
  IN pBeneficiaryId VARCHAR(30), IN pClientId VARCHAR(30), IN pSegmentId INT)
BEGIN
  SELECT IFNULL(SUM(IF(r.sMessageType = 'HARQ', s.nQuantity, -s.nQuantity)), 0) AS nNetHoldQty,
         IFNULL(MAX(IF(r.sMessageType = 'HARQ', s.nLCP * (100 - s.nHairCutPer) / 100, NULL)), 0) AS nCollateralValue
    FROM tblDPBankRequests r JOIN tblDPRequestScrips s ON s.sBatchId = r.sBatchId
   WHERE r.sUserId = pUserId AND r.sDPBankId = pBankId AND r.sDPBeneficiaryId = pBeneficiaryId AND r.sClientId = pClientId
     AND r.sMessageType IN ('HARQ', 'HRRQ') AND r.dtRequest >= CURDATE()
     AND s.sISIN = pISIN AND s.nSegmentId = pSegmentId AND s.sStatus = 'SUCCESS';
END //

CREATE PROCEDURE stp_InsertDPOMSRequest(IN pRefNo VARCHAR(60), IN pUserId VARCHAR(30), IN pGroupId VARCHAR(30),
  IN pBankId VARCHAR(20), IN pISIN VARCHAR(20), IN pBeneficiaryId VARCHAR(30), IN pQuantity INT, IN pRequestType INT)
BEGIN
  INSERT INTO tblDPOMSRequests (sTransactionRefNo, sUserId, sGroupId, sDPBankId, sISIN, sDPBeneficiaryId, nQuantity, nRequestType, dtRequest)
  VALUES (pRefNo, pUserId, pGroupId, pBankId, pISIN, pBeneficiaryId, pQuantity, pRequestType, NOW());
END //

CREATE PROCEDURE stp_UpdateDPOMSResponse(IN pRefNo VARCHAR(60), IN pCode VARCHAR(20))
BEGIN
  UPDATE tblDPOMSRequests SET sResponseCode = pCode, dtResponse = NOW() WHERE sTransactionRefNo = pRefNo;
END //

CREATE PROCEDURE stp_GetDPOMSResponse(IN pRefNo VARCHAR(60))
BEGIN
  SELECT sResponseCode FROM tblDPOMSRequests WHERE sTransactionRefNo = pRefNo AND sResponseCode IS NOT NULL;
END //

CREATE PROCEDURE stp_GetManagerStatus(IN pManagerId VARCHAR(20))
BEGIN
  SELECT sStatus FROM tblManagerStatus WHERE sManagerId = pManagerId;
END //

CREATE PROCEDURE stp_PGBOBGetErrorCodeDetails(IN pErrorCode VARCHAR(10))
BEGIN
  SELECT sErrorDesc, nMessageMode FROM tblPGErrorCodes WHERE sErrorCode = pErrorCode;
END //

-- pXml: <ScripDetails><Sequence ISINCode=".." Qty=".."/>…</ScripDetails>; one row per scrip with a known margin.
CREATE PROCEDURE stp_ODINGetLCPHairCutPerUsingISIN(IN pXml TEXT)
BEGIN
  DECLARE n INT DEFAULT ExtractValue(pXml, 'count(/ScripDetails/Sequence)');
  DECLARE i INT DEFAULT 1;
  DROP TEMPORARY TABLE IF EXISTS tmpScrips;
  CREATE TEMPORARY TABLE tmpScrips (sISINCode VARCHAR(20), nQty INT);
  WHILE i <= n DO
    INSERT INTO tmpScrips VALUES (ExtractValue(pXml, CONCAT('/ScripDetails/Sequence[', i, ']/@ISINCode')),
      CAST(ExtractValue(pXml, CONCAT('/ScripDetails/Sequence[', i, ']/@Qty')) AS SIGNED));
    SET i = i + 1;
  END WHILE;
  SELECT t.sISINCode, m.nLCP, m.nHairCutPer, ROUND(t.nQty * m.nLCP * (100 - m.nHairCutPer) / 100, 2) AS nCollateralValue
    FROM tmpScrips t JOIN tblScripMargin m ON m.sISINCode = t.sISINCode;
  DROP TEMPORARY TABLE tmpScrips;
END //

-- The client's funds per periodicity; the page reads column index 1 as the available balance.
CREATE PROCEDURE stp_RMSBasedFundsViewForAll(IN pUserId VARCHAR(30), IN pGroupId VARCHAR(30))
BEGIN
  SELECT nPeriodicity, nAvailableBalance FROM tblRMSFunds WHERE sUserId = pUserId AND sGroupId = pGroupId;
END //

CREATE PROCEDURE stp_GetMappedPeriodicity(IN pProductId INT, IN pManagerVersion VARCHAR(20))
BEGIN
  SELECT nPGPeriodicityId FROM tblProductPeriodicity WHERE nProductId = pProductId AND sManagerVersion = pManagerVersion;
END //
DELIMITER ;

INSERT INTO tblManagerStatus VALUES ('1', '0');
INSERT INTO tblPGErrorCodes VALUES ('-2', 'Manager is not connected. Kindly try after some time', 1);

-- Last closing price and haircut of the demo scrips (the ISINs the bank stand-ins hold).
INSERT INTO tblScripMargin VALUES
  ('INE002A01018', 2450.50, 20), ('INE009A01021', 1500.00, 25), ('INE040A01034', 1600.00, 15),
  ('INE467B01029', 3400.00, 20), ('INE062A01020', 600.00, 25), ('INE090A01021', 950.00, 20),
  ('INE030A01027', 2500.00, 15), ('INE154A01025', 430.00, 20), ('INE238A01034', 1050.00, 25),
  ('INE397D01024', 900.00, 25), ('INE018A01030', 3200.00, 20), ('INE585B01010', 10500.00, 15),
  ('INE237A01028', 1700.00, 20), ('INE733E01010', 340.00, 25), ('INE075A01022', 460.00, 25);

INSERT INTO tblRMSFunds VALUES ('DEMO01', 'HO', 1, 250000.00), ('DEMO01', 'HO', 2, 180000.00), ('DEMO01', 'HO', 3, 40000.00);

-- Periodicities mapped to the products (segments) of manager version 1.
INSERT INTO tblProductPeriodicity VALUES
  (1, '1', 1), (1, '1', 2), (2, '1', 2), (3, '1', 1), (3, '1', 3), (4, '1', 1), (5, '1', 2), (6, '1', 3),
  (7, '1', 1), (8, '1', 2);
