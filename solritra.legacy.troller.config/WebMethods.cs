namespace solritra.legacy.troller.config
{
    /// <summary>
    /// The HTTP methods that WebService sends.
    /// </summary>
    public enum WebMethods
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}
