-- FED (fixed-width messages) and ING (SOAP service): the bank's web-service login and the result of
-- each scrip of a hold or release as the bank answered it.
USE dpgateway;

-- The login the site presents to a bank's service; sPassword is encrypted with Web.config's DP_BANKAUTH_CRYPTO_KEY
-- (FT.iNetNet.CommonMethods.Decrypting: base64 of a 16-byte IV and the AES-256-CBC cipher text).
CREATE TABLE tblDPBankAuth (sDPBankId VARCHAR(20) PRIMARY KEY, sUserName VARCHAR(50), sPassword VARCHAR(200));

DELIMITER //
CREATE PROCEDURE stp_DPGetBankAuthDetails(IN pBankId VARCHAR(20))
BEGIN
  SELECT sUserName, sPassword FROM tblDPBankAuth WHERE sDPBankId = pBankId;
END //

-- The bank's answer for one scrip of a request (its reference and ISIN), within the batch when one is given.
CREATE PROCEDURE stp_StoreDPScripResult(IN pBatchId VARCHAR(60), IN pRefNo VARCHAR(60), IN pISIN VARCHAR(20),
  IN pStatus VARCHAR(20), IN pRespDesc TEXT)
BEGIN
  UPDATE tblDPRequestScrips SET sStatus = pStatus, sRespDesc = pRespDesc
   WHERE sTransactionRefNo = pRefNo AND sISIN = pISIN AND (pBatchId = '' OR sBatchId = pBatchId);
END //

-- DPRespSummary.aspx: each scrip of a batch with the bank's answer.
CREATE PROCEDURE stp_GetDPRespSummary(IN pBatchId VARCHAR(60))
BEGIN
  SELECT sScripName, sISIN, nQuantity, sStatus, IFNULL(sRespDesc, '') AS sRespDesc FROM tblDPRequestScrips WHERE sBatchId = pBatchId;
END //
DELIMITER ;

-- ING's login (the password is 'Ing@Vysya#2024', encrypted).
INSERT INTO tblDPBankAuth VALUES ('ING', 'INGBRK013', 'OHPyw6cJ+oBQ7JubCnFXS3Tg33YQXOramq1N78RI3JM=');
