namespace INGDPService
{
    public class InquireAccountBalanceResponse
    {
        public string @return;
    }
}
