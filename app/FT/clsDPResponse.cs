namespace FT
{
    /// <summary>A bank's answer to a request, as far as the page reads it.</summary>
    public class clsDPResponse
    {
        public string RespCode { get; set; }
    }
}
