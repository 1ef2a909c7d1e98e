-- Hold and release: what the banks' hold (HARP) and release (HRRP) replies change.
USE dpgateway;

DELIMITER //
-- Marks the request of the reference answered (SUCCESS or FAILURE, with the bank's text) and returns it.
CREATE PROCEDURE stp_UpdateDPBankRequestStatus(IN pRefNo VARCHAR(60), IN pStatus VARCHAR(20), IN pRespDesc TEXT)
BEGIN
  UPDATE tblDPBankRequests SET sStatus = pStatus, sRespDesc = pRespDesc WHERE sTransactionRefNo = pRefNo;
  SELECT sBatchId, sUserId, sGroupId, sUserCode, sDPBankId, sClientId, sDPBeneficiaryId
    FROM tblDPBankRequests WHERE sTransactionRefNo = pRefNo;
END //

-- One scrip's result in its batch; a success moves pHeldQty shares of the client's stored holding from free
-- to blocked (a negative quantity, a release, the other way).
CREATE PROCEDURE stp_UpdateDPRequestScripResult(IN pBatchId VARCHAR(60), IN pISIN VARCHAR(20), IN pStatus VARCHAR(20),
  IN pRespDesc TEXT, IN pUserId VARCHAR(30), IN pGroupId VARCHAR(30), IN pBankId VARCHAR(20), IN pHeldQty INT)
BEGIN
  UPDATE tblDPRequestScrips SET sStatus = pStatus, sRespDesc = pRespDesc WHERE sBatchId = pBatchId AND sISIN = pISIN;
  IF pStatus = 'SUCCESS' THEN
    UPDATE tblHoldingView SET nFreeDPBalanceQty = nFreeDPBalanceQty - pHeldQty, nBlockedQty = nBlockedQty + pHeldQty
     WHERE sUserId = pUserId AND sGroupId = pGroupId AND sDPBankId = pBankId AND sISINNo = pISIN;
  END IF;
END //
DELIMITER ;
