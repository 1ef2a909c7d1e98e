namespace INGDPService
{
    public class InquireAccountBalance
    {
        public string acctBalReq;
    }
}
