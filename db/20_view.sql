-- Viewing holdings: holdings of the DPIF banks and BOM, the prices and products the grid shows.
USE dpgateway;

-- The price feed: last traded price and token of an ISIN per market segment (1 NSE, 3 BSE, 5 MCX).
CREATE TABLE tblFeedLTP (sISINCode VARCHAR(20), nMarketSegmentId INT, nToken INT, sSymbol VARCHAR(30), nLastTradedPrice DECIMAL(18,2),
  PRIMARY KEY (sISINCode, nMarketSegmentId));
-- The trading products of a manager version; AXIS rows offer those of segments 16 and 64.
CREATE TABLE tblPGProducts (sProductId VARCHAR(20), sProductName VARCHAR(50), sManagerVersion VARCHAR(20), sManagerIP VARCHAR(50),
  sRemarks VARCHAR(100), nOMMktSegId INT, nPeriodicity INT, bActive BOOL, nOrder INT, PRIMARY KEY (sProductId, sManagerVersion));

DELIMITER //
CREATE PROCEDURE stp_DeleteHoldingView(IN pUserId VARCHAR(30), IN pGroupId VARCHAR(30), IN pBankId VARCHAR(20))
BEGIN
  DELETE FROM tblHoldingView WHERE sUserId = pUserId AND sGroupId = pGroupId AND sDPBankId = pBankId;
END //

CREATE PROCEDURE stp_InsertHoldingView(IN pUserId VARCHAR(30), IN pGroupId VARCHAR(30), IN pBankId VARCHAR(20), IN pClientKey VARCHAR(40),
  IN pISIN VARCHAR(20), IN pScripName VARCHAR(100), IN pFreeQty INT, IN pBlockedQty INT, IN pAvailQty INT)
BEGIN
  REPLACE INTO tblHoldingView (sUserId, sGroupId, sDPBankId, sClientKey, sISINNo, sScripName, nFreeDPBalanceQty, nBlockedQty, nAvailDPBalanceQty)
  VALUES (pUserId, pGroupId, pBankId, pClientKey, pISIN, pScripName, pFreeQty, pBlockedQty, pAvailQty);
END //

CREATE PROCEDURE stp_GetHoldingView(IN pUserId VARCHAR(30), IN pGroupId VARCHAR(30), IN pBankId VARCHAR(20))
BEGIN
  SELECT sISINNo, sScripName, nFreeDPBalanceQty, nBlockedQty, nAvailDPBalanceQty, nLTP, nHoldPrice, nStockValue, nBlockedSellQty
    FROM tblHoldingView WHERE sUserId = pUserId AND sGroupId = pGroupId AND sDPBankId = pBankId
   ORDER BY sScripName;
END //

-- pXml: <ScripDetails><Sequence ISINCode=".."/>...<ExchAllowed MktSegId=".."/>...</ScripDetails>; one row per ISIN
-- and allowed segment, the lower segment id first.
CREATE PROCEDURE stp_GetLTPUsingISIN(IN pXml TEXT)
BEGIN
  SELECT sISINCode, nLastTradedPrice, nMarketSegmentId, nToken
    FROM tblFeedLTP
   WHERE FIND_IN_SET(sISINCode, REPLACE(ExtractValue(pXml, '//Sequence/@ISINCode'), ' ', ',')) > 0
     AND FIND_IN_SET(nMarketSegmentId, REPLACE(ExtractValue(pXml, '//ExchAllowed/@MktSegId'), ' ', ',')) > 0
   ORDER BY sISINCode, nMarketSegmentId;
END //

CREATE PROCEDURE stp_PGGetProducts(IN pManagerVersion VARCHAR(20))
BEGIN
  SELECT sProductId, sProductName, sManagerVersion, sManagerIP, sRemarks, nOMMktSegId, nPeriodicity, bActive, nOrder
    FROM tblPGProducts WHERE sManagerVersion = pManagerVersion AND bActive = 1 ORDER BY nOrder;
END //
DELIMITER ;

INSERT INTO tblFeedLTP VALUES
  ('INE002A01018', 1, 2885, 'RELIANCE', 2845.60), ('INE002A01018', 3, 500325, 'RELIANCE', 2846.10),
  ('INE467B01029', 1, 11536, 'TCS', 3921.35), ('INE040A01034', 1, 1333, 'HDFCBANK', 1642.80),
  ('INE009A01021', 1, 1594, 'INFY', 1518.25), ('INE090A01021', 1, 4963, 'ICICIBANK', 1104.70),
  ('INE062A01020', 1, 3045, 'SBIN', 768.45), ('INE062A01020', 3, 500112, 'SBIN', 768.90),
  ('INE154A01025', 1, 1660, 'ITC', 436.15), ('INE030A01027', 1, 1394, 'HINDUNILVR', 2389.00),
  ('INE018A01030', 1, 11483, 'LT', 3512.55), ('INE397D01024', 1, 10604, 'BHARTIARTL', 1287.40),
  ('INE238A01034', 1, 5900, 'AXISBANK', 1098.65), ('INE237A01028', 1, 1922, 'KOTAKBANK', 1754.30),
  ('INE733E01010', 1, 11630, 'NTPC', 356.20),
  ('INE585B01010', 1, 10999, 'MARUTI', 12150.00), ('INE075A01022', 1, 3787, 'WIPRO', 478.30);

INSERT INTO tblPGProducts VALUES
  ('1', 'NSE Cash', '1', '10.0.0.5', '', 16, 1, TRUE, 1),
  ('2', 'BSE Cash', '1', '10.0.0.5', '', 64, 1, TRUE, 2),
  ('3', 'NSE Derivatives', '1', '10.0.0.5', '', 2, 1, TRUE, 3);
