namespace Dazzle.Model
{
    /// <summary>
    /// Gives the store the user is working with.
    /// </summary>
    public interface IProvidersFactory
    {
        IProvider GetCurrentProvider();
    }
}
