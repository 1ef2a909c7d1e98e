namespace INGDPService
{
    public class ReleaseHold
    {
        public string releaseHoldReq;
    }
}
