USE dpgateway;
DELIMITER //
CREATE PROCEDURE stp_GetSettings() BEGIN SELECT sKey, sValue FROM tblSettings; END //
CREATE PROCEDURE stp_GetMsgCodeValue(IN pCode VARCHAR(20)) BEGIN SELECT sMsgValue FROM tblMessages WHERE sMsgCode = pCode; END //
CREATE PROCEDURE stp_GetDisclaimerDetails(IN pModule VARCHAR(20)) BEGIN SELECT sModule, sDisclaimer FROM tblDisclaimer WHERE sModule = pModule; END //

CREATE PROCEDURE stp_GetUserDetails(IN pUserId VARCHAR(30), IN pGroupId VARCHAR(30))
BEGIN
  SELECT sUserName, sDealerCode, sGroupCode, bIsDPLevel, bIsCipherLnkEnabled, nCipherValidity, sManagerVersion,
         sOMIP, sRMSMsmqpath, sOMConName, sOFConName
    FROM tblUsers WHERE sUserId = pUserId AND sGroupId = pGroupId;
  SELECT nMktSegId, sSegmentName, sLoginAllowed FROM tblUserSegments WHERE sUserId = pUserId AND sGroupId = pGroupId;
END //

CREATE PROCEDURE stp_GetDealerCodeDetails(IN pUserId VARCHAR(30), IN pGroupId VARCHAR(30))
BEGIN
  SELECT sDealerCode, sGroupCode FROM tblUsers WHERE sUserId = pUserId AND sGroupId = pGroupId;
END //

-- The client's beneficiary accounts; sDPBankId is filled from the DP id's mapping.
CREATE PROCEDURE stp_GetODINDPGatewayDetails(IN pClientId VARCHAR(30), IN pUserId VARCHAR(30), IN pGroupId VARCHAR(30))
BEGIN
  SELECT a.sDPId, a.nBeneficiaryAccountNumber, IFNULL(m.sDPBankId, '') AS sDPBankId
    FROM tblClientDPAccounts a LEFT JOIN tblDPMapping m ON m.sDPId = a.sDPId
   WHERE a.sUserId = pUserId AND a.sGroupId = pGroupId
   ORDER BY a.sDPId, a.nBeneficiaryAccountNumber;
END //

CREATE PROCEDURE stp_GetActiveDPDetails()
BEGIN
  SELECT sDPBankId, sDPBankName, IsDPVendorLinkedBank, sDPVendorId FROM tblDPBanks WHERE bActive = 1 ORDER BY nOrder;
END //

CREATE PROCEDURE stp_GetDPDetails(IN pBankId VARCHAR(20))
BEGIN
  SELECT sDPBankURL, sDPHoldURL, sDPReleaseURL, sDPBankCNTURL, sDPReturnURL, sBrokerId, sDPBankId, sRelationId
    FROM tblDPBanks WHERE sDPBankId = pBankId;
END //

-- The DP-to-bank mapping of the web admin; only the DP filter and the active flag are honoured.
CREATE PROCEDURE stp_WAGetDPList(IN pDPId VARCHAR(20), IN pDPName VARCHAR(100), IN pBankId VARCHAR(20), IN pActive INT,
  IN pCity VARCHAR(50), IN pState VARCHAR(50), IN pBondActive INT, IN pType VARCHAR(20), IN pExclude VARCHAR(20))
BEGIN
  SELECT m.sDPId AS `DP Id`, m.sDPBankId AS `DP Bank Id`, b.sDPBankName AS `DP Bank Name`
    FROM tblDPMapping m JOIN tblDPBanks b ON b.sDPBankId = m.sDPBankId
   WHERE (pDPId = '' OR m.sDPId = pDPId) AND (pActive = 0 OR b.bActive = 1);
END //

CREATE PROCEDURE stp_InsertDPRequestInitiatedFrom(IN pUserId VARCHAR(30), IN pGroupId VARCHAR(30), IN pUserCode VARCHAR(30), IN pGroupCode VARCHAR(30),
  IN pBankId VARCHAR(20), IN pProduct VARCHAR(50), IN pCallingFrom VARCHAR(100), IN pIsMobile TINYINT)
BEGIN
  INSERT INTO tblDPRequestInitiatedFrom (sUserId, sGroupId, sUserCode, sGroupCode, sDPBankId, sProduct, sCallingFrom, bIsMobileDevice, dtRequest)
  VALUES (pUserId, pGroupId, pUserCode, pGroupCode, pBankId, pProduct, pCallingFrom, pIsMobile, NOW());
END //

CREATE PROCEDURE stp_InsertDPUserDetails(IN pUserId VARCHAR(30), IN pGroupId VARCHAR(30), IN pClientKey VARCHAR(40))
BEGIN
  REPLACE INTO tblDPUserDetails (sUserId, sGroupId, sClientKey, dtUpdated) VALUES (pUserId, pGroupId, pClientKey, NOW());
END //
DELIMITER ;
