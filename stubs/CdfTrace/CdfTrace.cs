// Stands in for the CDF (ETW) trace provider wrapper: no trace session listens here, so it is never enabled.
using System;

public class CdfTrace
{
    public enum Category
    {
        Error,
        Information
    }

    public enum SeverityLevel
    {
        Error,
        Warning,
        Information
    }

    public CdfTrace(Guid provider, string name)
    {
    }

    public bool Enabled
    {
        get { return false; }
    }

    public void Trace(Category category, SeverityLevel level, string message)
    {
    }
}
