namespace FeatureFlagDotNetHelper
{
    /// <summary>
    /// Feature flag lookups as an interface callers can replace in tests.
    /// </summary>
    public interface IFeatureFlagDotNetHelperStub
    {
        bool IsFeatureEnabled(string strFeatureKey, ref FeatureFlagDotNetHelper.FEATURE_FLAG_STATUS FeatureFlagStatus);
    }
}
