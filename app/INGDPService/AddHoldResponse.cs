namespace INGDPService
{
    public class AddHoldResponse
    {
        public string @return;
    }
}
