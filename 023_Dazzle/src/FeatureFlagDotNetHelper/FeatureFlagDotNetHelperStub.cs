/*
 * Exposes feature-flag checks through an interface by delegating each query to the helper returned
 * by GetFeatureFlagHelper.
 */
namespace FeatureFlagDotNetHelper
{
    public class FeatureFlagDotNetHelperStub : IFeatureFlagDotNetHelperStub
    {

        public bool IsFeatureEnabled(string strFeatureKey, ref FeatureFlagDotNetHelper.FEATURE_FLAG_STATUS FeatureFlagStatus)
        {
            // The status passes by ref, so the helper's value reaches the caller.
            return FeatureFlagDotNetHelper.GetFeatureFlagHelper().isFeatureEnabled(strFeatureKey, ref FeatureFlagStatus);
        }

    }
}
