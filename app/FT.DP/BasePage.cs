using System;
using System.Configuration;

namespace FT.DP
{
    /// <summary>
    /// Base of the DP pages. The client's identity arrives in the query string; it is copied into
    /// Session before the page runs, where the pages read it.
    /// </summary>
    public abstract class BasePage : System.Web.UI.Page
    {
        private static readonly string[] IdentityKeys = { "UserId", "GroupId", "Product", "ManagerId", "SessionID", "DealerCode", "GroupCode" };

        public string CSSFolder
        {
            get { return ConfigurationManager.AppSettings["CSS_FOLDER"] ?? "../css/"; }
        }

        protected override void OnPreInit(EventArgs e)
        {
            foreach (string key in IdentityKeys)
            {
                if (Request.QueryString[key] != null)
                {
                    Session[key] = Request.QueryString[key];
                }
            }
            base.OnPreInit(e);
        }
    }
}
