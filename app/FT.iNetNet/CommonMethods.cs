using System;

namespace FT.iNetNet
{
    public static class CommonMethods
    {
        public static string Decrypting(string cipherText)
        {
            throw new NotImplementedException();
        }

        public static string GetSessionId(string userId, string groupId, int product)
        {
            throw new NotImplementedException();
        }
    }
}
