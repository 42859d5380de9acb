/*
 * Contract for refreshing and deleting providers' stored analytics tokens.
 */
namespace Dazzle
{
    using Dazzle.Model;
    using System.Collections.Generic;

    public interface ICASHelper
    {
        void RefreshTokens(IList<IProvider> providersToRefresh);
        void DeleteToken(IProvider provider);
        void DeleteToken(IList<IProvider> providers);
    }
}
