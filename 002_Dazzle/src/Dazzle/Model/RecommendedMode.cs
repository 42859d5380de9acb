namespace Dazzle.Model
{
    /// <summary>
    /// How a store recommends a resource.
    /// </summary>
    public enum RecommendedMode
    {
        None,
        Recommended,
        Featured,
        Required,
        Mandatory,
        MandatoryNoop,
        Noop
    }
}
