/*
 * A do-nothing IDisposable with one lazily created shared instance, for places that need a
 * disposable but have nothing to release.
 */
using System;

#nullable disable
namespace Dazzle
{
  public class NullDisposable : IDisposable
  {
    private static IDisposable instance;

    public static IDisposable Instance
    {
      get
      {
        if (NullDisposable.instance == null)
          NullDisposable.instance = (IDisposable) new NullDisposable();
        return NullDisposable.instance;
      }
    }

    public void Dispose()
    {
    }
  }
}
