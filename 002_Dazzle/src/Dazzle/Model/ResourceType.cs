/*
 * Kinds a resource can be. Unknown, the zero value, is what a failed parse yields.
 */
namespace Dazzle.Model
{
    /// <summary>
    /// Kind of resource.
    /// </summary>
    public enum ResourceType
    {
        Unknown,
        Application,
        Desktop,
        Content,
        Document,
        SaasApplication,
        PNAApplication,
        PNADesktop
    }
}
