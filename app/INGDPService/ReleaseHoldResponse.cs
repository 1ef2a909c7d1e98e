namespace INGDPService
{
    public class ReleaseHoldResponse
    {
        public string @return;
    }
}
