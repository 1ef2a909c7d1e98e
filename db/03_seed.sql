USE dpgateway;

INSERT INTO tblDPBanks VALUES
  ('SIB', 'South Indian Bank', 1, 1, 'http://127.0.0.1:8091/SIB', 'http://127.0.0.1:8091/SIB', 'http://127.0.0.1:8091/SIB', '', '', 'BRK001', 'REL001', 'false', ''),
  ('CBI', 'Central Bank of India', 2, 1, 'http://127.0.0.1:8091/CBI', 'http://127.0.0.1:8091/CBI', 'http://127.0.0.1:8091/CBI', '', '', 'BRK002', 'REL002', 'false', ''),
  ('OBC', 'Oriental Bank of Commerce', 3, 1, 'http://127.0.0.1:8091/OBC', 'http://127.0.0.1:8091/OBC', 'http://127.0.0.1:8091/OBC', '', '', 'BRK003', 'REL003', 'false', ''),
  ('HDFC', 'HDFC Bank', 4, 1, 'http://127.0.0.1:8091/HDFC', 'http://127.0.0.1:8091/HDFC', 'http://127.0.0.1:8091/HDFC', '', '', 'BRK004', 'REL004', 'false', ''),
  ('ANDHRA', 'Andhra Bank', 5, 1, 'http://127.0.0.1:8091/ANDHRA', 'http://127.0.0.1:8091/ANDHRA', 'http://127.0.0.1:8091/ANDHRA', '', '', 'BRK005', 'REL005', 'false', ''),
  ('UBI', 'Union Bank of India', 6, 1, 'http://127.0.0.1:8091/UBI', 'http://127.0.0.1:8091/UBI', 'http://127.0.0.1:8091/UBI', '', '', 'BRK006', 'REL006', 'false', ''),
  ('BOB', 'Bank of Baroda', 7, 1, 'http://127.0.0.1:8091/BOB', 'http://127.0.0.1:8091/BOB', 'http://127.0.0.1:8091/BOB', '', '', 'BRK007', 'REL007', 'false', ''),
  ('AXISNSDL', 'Axis Bank NSDL', 8, 1, 'http://127.0.0.1:8091/AXISNSDL', 'http://127.0.0.1:8091/AXISNSDL', 'http://127.0.0.1:8091/AXISNSDL', '', '', 'BRK008', 'REL008', 'false', ''),
  ('AXISCDSL', 'Axis Bank CDSL', 9, 1, 'http://127.0.0.1:8091/AXISCDSL', 'http://127.0.0.1:8091/AXISCDSL', 'http://127.0.0.1:8091/AXISCDSL', '', '', 'BRK009', 'REL009', 'false', ''),
  ('SHCIL', 'Stock Holding Corporation', 10, 1, 'http://127.0.0.1:8091/SHCIL', 'http://127.0.0.1:8091/SHCIL', 'http://127.0.0.1:8091/SHCIL', '', '', 'BRK010', 'REL010', 'false', ''),
  ('BOM', 'Bank of Maharashtra', 11, 1, 'http://127.0.0.1:8091/BOM', 'http://127.0.0.1:8091/BOM', 'http://127.0.0.1:8091/BOM', '', '', 'BRK011', 'REL011', 'false', ''),
  ('FED', 'Federal Bank', 12, 1, 'http://127.0.0.1:8092/FED', 'http://127.0.0.1:8092/FED', 'http://127.0.0.1:8092/FED', '', '', 'BRK012', 'REL012', 'false', ''),
  ('ING', 'ING Vysya Bank', 13, 1, 'http://127.0.0.1:8093/ING', 'http://127.0.0.1:8093/ING', 'http://127.0.0.1:8093/ING', '', '', 'BRK013', 'REL013', 'false', ''),
  ('PNB', 'Punjab National Bank', 14, 1, 'http://127.0.0.1:8094/PNB/View', 'http://127.0.0.1:8094/PNB/Hold', 'http://127.0.0.1:8094/PNB/Release', 'http://127.0.0.1:8094/PNB/CNT', '', 'BRK014', 'REL014', 'false', ''),
  ('UCOHOLDSYNC', 'UCO Bank Hold Sync', 15, 1, 'http://127.0.0.1:8099/UCO/HoldSync', '', '', '', 'http://127.0.0.1:8080/DPGateway/DPHoldingView.aspx', 'BRK015', 'REL015', 'false', ''),
  ('VDP', 'Vendor Linked DP', 16, 1, '', '', '', '', '', 'BRK016', 'REL016', 'true', 'DPV01');

INSERT INTO tblDPMapping VALUES
  ('IN300101', 'SIB'),
  ('IN300102', 'CBI'),
  ('IN300103', 'OBC'),
  ('IN300104', 'HDFC'),
  ('IN300105', 'ANDHRA'),
  ('IN300106', 'UBI'),
  ('IN300107', 'BOB'),
  ('IN300108', 'AXISNSDL'),
  ('12010900', 'AXISCDSL'),
  ('IN300110', 'SHCIL'),
  ('IN300111', 'BOM'),
  ('IN300112', 'FED'),
  ('IN300113', 'ING'),
  ('IN300114', 'PNB'),
  ('IN300115', 'UCOHOLDSYNC'),
  ('IN300116', 'VDP');

-- The demo client holds an account at every bank; the second SIB account is unknown to the bank.
INSERT INTO tblClientDPAccounts VALUES
  ('DEMO01', 'HO', 'IN300101', '10000001'),
  ('DEMO01', 'HO', 'IN300102', '10000002'),
  ('DEMO01', 'HO', 'IN300103', '10000003'),
  ('DEMO01', 'HO', 'IN300104', '10000004'),
  ('DEMO01', 'HO', 'IN300105', '10000005'),
  ('DEMO01', 'HO', 'IN300106', '10000006'),
  ('DEMO01', 'HO', 'IN300107', '10000007'),
  ('DEMO01', 'HO', 'IN300108', '10000008'),
  ('DEMO01', 'HO', '12010900', '1201090000000009'),
  ('DEMO01', 'HO', 'IN300110', '10000010'),
  ('DEMO01', 'HO', 'IN300111', '10000011'),
  ('DEMO01', 'HO', 'IN300112', '10000012'),
  ('DEMO01', 'HO', 'IN300113', '10000013'),
  ('DEMO01', 'HO', 'IN300114', '10000014'),
  ('DEMO01', 'HO', 'IN300115', '10000015'),
  ('DEMO01', 'HO', 'IN300116', '10000016'),
  ('DEMO01', 'HO', 'IN300101', '19999999');

INSERT INTO tblUsers VALUES
  ('DEMO01', 'HO', 'Demo Client', 'DLR01', 'GRP01', 1, 0, 0, '1', '127.0.0.1:8096', 'http://127.0.0.1:8097/', 'OM_CONN_STRING', 'OF_CONN_STRING');
INSERT INTO tblUserSegments VALUES
  ('DEMO01', 'HO', 1, 'NSE', 'ON'), ('DEMO01', 'HO', 3, 'BSE', 'ON'), ('DEMO01', 'HO', 5, 'MCX', 'OFF'),
  ('DEMO01', 'HO', 16, 'NSE CASH', 'ON'), ('DEMO01', 'HO', 64, 'BSE CASH', 'ON');

INSERT INTO tblMessages VALUES
  ('PG32', 'Hold request processed successfully'),
  ('PG33', 'Release request processed successfully'),
  ('PG34', 'Hold request failed'),
  ('PG35', 'Release request failed'),
  ('PG36', 'Hold request failed for one or more scrips'),
  ('PG37', 'Release request failed for one or more scrips'),
  ('DP01', 'Hold request accepted by the bank. Kindly enter the OTP sent to your registered mobile number'),
  ('OTP1', 'Enter the OTP sent to your registered mobile number');

INSERT INTO tblDisclaimer VALUES
  ('DP', 'Disclaimer: shares put on hold are pledged as trading margin with your DP bank until released.');

INSERT INTO tblSettings VALUES
  ('DP_ALLOWEDBANKS', 'SIB,CBI,OBC,HDFC,ANDHRA,UBI,BOB,AXISNSDL,AXISCDSL,SHCIL,BOM,FED,ING,PNB,UCOHOLDSYNC,VDP,DPV01'),
  ('DP_DEFAULT_BANK', 'SIB'),
  ('DISPLAY_MAPPED_DP_BANK', 'ON'),
  ('DP_RELEASE_VISIBLE', 'ON'),
  ('DP_HOLDINGVIEW_PAGESIZE', '10'),
  ('DP_HOLD_COUNT', '50'),
  ('DP_MULTIDP_URL_OPTION', 'OFF'),
  ('DP_RALLETIX_SIBHOLD', 'OFF'),
  ('DP_ARIHANT_SIBHOLD', 'OFF'),
  ('XPLAZA_ACTIVE_STATUS', 'OFF'),
  ('SSO_PRODUCT_LIST', 'DIET,CNT'),
  ('CSS_NETNET_FOLDER_PATH', '../css/'),
  ('ECIPHER_PASSWORD_CAPTION', 'eCipher Password'),
  ('GENERATE_CIPHER_CAPTION', 'Generate eCipher'),
  ('AUTHENTICATE_BUTTON_CAPTION', 'Authenticate'),
  ('UCOHOLD_DP_BUTTON_CAPTION', 'Sync Holdings'),
  ('SEARCH_BUTTON_CAPTION', 'Search'),
  ('DP_BOB_HOLDALL_SCRIPS_BUTTON_TEXT', 'Hold All'),
  ('DP_BOB_RELEASEALL_SCRIPS_BUTTON_TEXT', 'Release All'),
  ('DP_HOLDINGVIEW_STOCKVALUE_TEXT', 'Stock Value'),
  ('DP_HOLDINGVIEW_TOTALVALUE_TEXT', 'Total Value'),
  ('DP_DEALLOCATION_MSGCODE', '2'),
  ('DP_BOB_REQUEST_METHOD', 'POST'),
  ('RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_PERCENTAGE', '2'),
  ('RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_ABSOLUTE', '500'),
  ('TENANTID', '1'),
  ('PGDP_NODE_SERVICE_URL', 'http://127.0.0.1:8095/'),
  ('PG_PNB_PROXY_IP', '127.0.0.1'),
  ('PG_PNB_PROXY_PORT', '8098'),
  ('PG_PNB_PROXY_USERNAME', 'pnbproxy'),
  ('PG_PNB_PROXY_PWD', 'pnbproxy'),
  ('PG_PROXY_IP', ''),
  ('PG_PROXY_PORT', '0'),
  ('PG_PROXY_USERNAME', ''),
  ('PG_PROXY_PWD', '');
