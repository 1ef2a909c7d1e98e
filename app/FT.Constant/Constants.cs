/*
 * Holds the bank-id text "UCOHOLDSYNC", the value the holding page compares hidBankId against.
 */
namespace FT.Constant
{
    public static class Constants
    {
        public const string C_S_BANK_ID_UCOHOLDSYNC = "UCOHOLDSYNC";
    }
}
