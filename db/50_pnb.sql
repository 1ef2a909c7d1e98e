-- PNB and UCOHOLDSYNC: the scrip master of the single-scrip hold, the clients' bank accounts
-- (UCO hold sync), and what PNB's CNT service answers to a hold request and to its OTP.
USE dpgateway;

-- The proxy stand-in listens on 8098 moved by the port offset: the address below is shifted as the seeded
-- URLs are, and its port becomes the setting.
UPDATE tblSettings SET sValue = SUBSTRING_INDEX('127.0.0.1:8098', ':', -1) WHERE sKey = 'PG_PNB_PROXY_PORT';
-- The site calls the CNT service through that proxy, but a .NET WebProxy never carries requests to a loopback
-- address (127.x, localhost): the CNT URL names the stand-in's host as 0.0.0.0, which reaches it all the same.
UPDATE tblDPBanks SET sDPBankCNTURL = REPLACE(sDPBankCNTURL, 'http://127.0.0.1:', 'http://0.0.0.0:') WHERE sDPBankId = 'PNB';

CREATE TABLE tblScripMaster (sSecurityDesc VARCHAR(100), sISINCode VARCHAR(20) PRIMARY KEY);
INSERT INTO tblScripMaster VALUES
  ('RELIANCE INDUSTRIES LTD', 'INE002A01018'), ('INFOSYS LTD', 'INE009A01021'), ('HDFC BANK LTD', 'INE040A01034'),
  ('STATE BANK OF INDIA', 'INE062A01020'), ('ITC LTD', 'INE154A01025'), ('TATA CONSULTANCY SERVICES LTD', 'INE467B01029');

CREATE TABLE tblUserBankDetails (sUserId VARCHAR(30), sGroupId VARCHAR(30), sBankId VARCHAR(20), sAccountNo VARCHAR(30),
  PRIMARY KEY (sUserId, sGroupId, sBankId));
INSERT INTO tblUserBankDetails VALUES ('DEMO01', 'HO', 'UCOHOLDSYNC', '18520100004321');

DELIMITER //
-- The scrips whose name begins with pScrip (pFlag 0) or whose ISIN is pScrip (pFlag 1).
CREATE PROCEDURE stp_GetScripDetails(IN pScrip VARCHAR(100), IN pFlag INT)
BEGIN
  SELECT sSecurityDesc, sISINCode FROM tblScripMaster
   WHERE (pFlag = 0 AND sSecurityDesc LIKE CONCAT(pScrip, '%')) OR (pFlag = 1 AND sISINCode = pScrip)
   ORDER BY sSecurityDesc;
END //

CREATE PROCEDURE stp_GetUserBankDetailsForPG(IN pUserId VARCHAR(30), IN pBankId VARCHAR(20), IN pGroupId VARCHAR(30))
BEGIN
  SELECT sAccountNo FROM tblUserBankDetails WHERE sUserId = pUserId AND sBankId = pBankId AND sGroupId = pGroupId;
END //

-- PNB's answer to a hold request: "000" means the OTP went out, anything else refused it.
CREATE PROCEDURE stp_UpdatePNBRequest(IN pRefNo VARCHAR(60), IN pCode VARCHAR(20))
BEGIN
  UPDATE tblDPBankRequests SET sStatus = IF(pCode = '000', 'OTPSENT', 'FAILED'), sRespDesc = pCode WHERE sTransactionRefNo = pRefNo;
END //

-- PNB confirmed a hold after the OTP: the request and its scrip succeed, and the account's holding of the
-- ISIN takes the free and blocked quantities PNB reports.
CREATE PROCEDURE stp_StorePNBHold(IN pRefNo VARCHAR(60), IN pISIN VARCHAR(20), IN pFreeQty INT, IN pBlockedQty INT)
BEGIN
  UPDATE tblDPBankRequests SET sStatus = 'SUCCESS', sRespDesc = '000' WHERE sTransactionRefNo = pRefNo;
  UPDATE tblDPRequestScrips SET sStatus = 'SUCCESS' WHERE sTransactionRefNo = pRefNo AND sISIN = pISIN;
  INSERT INTO tblHoldingView (sUserId, sGroupId, sDPBankId, sClientKey, sISINNo, sScripName, nFreeDPBalanceQty, nBlockedQty, nAvailDPBalanceQty)
  SELECT r.sUserId, r.sGroupId, r.sDPBankId, CONCAT(r.sDPBeneficiaryId, r.sClientId), s.sISIN, s.sScripName, pFreeQty, pBlockedQty, pFreeQty + pBlockedQty
    FROM tblDPBankRequests r JOIN tblDPRequestScrips s ON s.sTransactionRefNo = r.sTransactionRefNo AND s.sISIN = pISIN
   WHERE r.sTransactionRefNo = pRefNo
  ON DUPLICATE KEY UPDATE nFreeDPBalanceQty = pFreeQty, nBlockedQty = pBlockedQty, nAvailDPBalanceQty = pFreeQty + pBlockedQty;
END //
DELIMITER ;
