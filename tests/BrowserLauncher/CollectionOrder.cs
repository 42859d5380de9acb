using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Tests.BrowserLauncher.CollectionOrder", "Tests")]

namespace Tests.BrowserLauncher
{
    /// <summary>
    /// CtxBrowserHelper reads the workspace browser settings at its first use, and other parts' tests reach it too:
    /// the workspace browser's collection runs first, so its settings are the ones read.
    /// </summary>
    public class CollectionOrder : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == "WorkspaceBrowser" ? 0 : 1);
        }
    }
}
