using System;
using System.Web;

namespace FT.iNetNet
{
    public static class CommonMethods
    {
        public static string Decrypting(string cipherText)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The order-entry session of the signed-on client: the OCSessionId the page keeps in its
        /// session (the product's session key from CheckQueryString, or the user id SetOdinInfo
        /// puts there), tagged with the product code (0, 23 DIET, 26 CNT), e.g. "DEMO01_23". The
        /// session already belongs to userId/groupId, so they are not looked up again.
        /// </summary>
        public static string GetSessionId(string userId, string groupId, int product)
        {
            return Convert.ToString(HttpContext.Current.Session["OCSessionId"]) + "_" + product;
        }
    }
}
