/*
 * Builds the signed-on client from the two result sets of stp_GetUserDetails. Load fills the
 * identity, DP-level and cipher fields from the first row of the first table, and two segment maps
 * from the second table. Both constructors call Load, and the first one then replaces the dealer
 * and group codes with the ones passed in. All properties have private setters, so only Load and
 * the constructors change them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT
{
    /// <summary>
    /// The signed-on client, loaded from the user table (stp_GetUserDetails): the first result set
    /// is the user's row, the second the market segments with their login flag.
    /// </summary>
    [Serializable]
    public class User
    {
        public string UserId { get; private set; }
        public string GroupId { get; private set; }
        public string UserCode { get; private set; }
        public string GroupCode { get; private set; }
        public string UserName { get; private set; }
        public bool IsDPLevel { get; private set; }
        public bool IsCipherLnkEnabled { get; private set; }
        public int CipherValidity { get; private set; }
        public string ManagerVersion { get; private set; }
        public Dictionary<string, string> LoginAllowed { get; private set; }
        public Dictionary<string, string> MktSegmentsAllowed { get; private set; }
        public UserDetails UserInfo { get; private set; }

        public User(string userId, string groupId, string userCode, string groupCode, string password, string sessionKey, bool isAuthenticated)
        {
            Load(userId, groupId);
            // These are set after Load, so the passed codes replace sDealerCode and sGroupCode
            // even when the user row exists.
            UserCode = userCode;
            GroupCode = groupCode;
        }

        public User(string userId, string groupId, bool isAuthenticated, bool loadCodes, string password, string sessionKey)
        {
            Load(userId, groupId);
        }

        private void Load(string userId, string groupId)
        {
            UserId = userId;
            GroupId = groupId;
            // The maps and UserInfo are created before the query, so they are empty rather than
            // null when no rows come back.
            LoginAllowed = new Dictionary<string, string>();
            MktSegmentsAllowed = new Dictionary<string, string>();
            UserInfo = new UserDetails();
            DataSet ds = DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING).ExecuteDataSet("stp_GetUserDetails", userId, groupId);
            // With no user row, UserName and the codes stay null, the flags false and
            // CipherValidity 0, and UserInfo stays the empty UserDetails.
            if (ds.Tables[0].Rows.Count > 0)
            {
                DataRow row = ds.Tables[0].Rows[0];
                UserCode = Convert.ToString(row["sDealerCode"]);
                GroupCode = Convert.ToString(row["sGroupCode"]);
                UserName = Convert.ToString(row["sUserName"]);
                IsDPLevel = Convert.ToBoolean(row["bIsDPLevel"]);
                IsCipherLnkEnabled = Convert.ToBoolean(row["bIsCipherLnkEnabled"]);
                CipherValidity = Convert.ToInt32(row["nCipherValidity"]);
                ManagerVersion = Convert.ToString(row["sManagerVersion"]);
                UserInfo = new UserDetails(row);
            }
            // Every segment goes into LoginAllowed with its flag; only an exact "ON" also puts the
            // segment name into MktSegmentsAllowed. For example, segment 1 "ON" and segment 2
            // "off" give LoginAllowed {1: ON, 2: off} and MktSegmentsAllowed {1: name}, and a
            // repeated id keeps its last flag.
            foreach (DataRow segment in ds.Tables[1].Rows)
            {
                string segmentId = Convert.ToString(segment["nMktSegId"]);
                LoginAllowed[segmentId] = Convert.ToString(segment["sLoginAllowed"]);
                if (LoginAllowed[segmentId] == "ON")
                {
                    MktSegmentsAllowed[segmentId] = Convert.ToString(segment["sSegmentName"]);
                }
            }
        }
    }
}
