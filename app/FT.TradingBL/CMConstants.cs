namespace FT.TradingBL
{
    public class CMConstants
    {
        /// <summary>Market segment ids, as the user's segment rows and the feed table store them.</summary>
        public enum MKTSEGMENTID
        {
            CAPITAL_NSE = 1,
            CAPITAL_BSE = 3,
            CAPITAL_MCX = 5
        }
    }
}
