namespace FT
{
    /// <summary>Grid captions for the current culture. The site ships English captions only, so a caption is its own text.</summary>
    public static class ResourceManager
    {
        public static string GetCultureSpecificNames(string headerText)
        {
            return headerText;
        }
    }
}
