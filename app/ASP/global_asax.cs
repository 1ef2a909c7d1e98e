namespace ASP
{
    /// <summary>The application class of web/Global.asax.</summary>
    public class global_asax : System.Web.HttpApplication
    {
    }
}
