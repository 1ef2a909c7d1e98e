namespace INGDPService
{
    public class AddHold
    {
        public string addHoldReq;
    }
}
