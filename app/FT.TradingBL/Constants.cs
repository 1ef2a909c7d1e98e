/*
 * Holds request-type codes; RMSQSRequestTypes.Stockview has the value 1.
 */
namespace FT.TradingBL
{
    public class Constants
    {
        public enum RMSQSRequestTypes
        {
            Stockview = 1
        }
    }
}
