/*
 * Checks the branding helpers without their native helper: brand name, rebranding type and help
 * URL fall back to defaults. ApplyBranding still gives a form a 32-pixel icon, and GetImage
 * returns null.
 */
using System.Windows.Forms;
using Xunit;

namespace Tests.Shared
{
    public class BrandingTests
    {
        [Fact]
        public void BrandNameFallsBackToDefaultWithoutNativeHelper()
        {
            Assert.Equal(BrandingHelper.BrandingHelper.STR_DEFAULT_BRAND_NAME, BrandingHelper.BrandingHelper.BrandName);
            Assert.Equal(BrandingHelper.BrandingHelper.BrandingType_None, BrandingHelper.BrandingHelper.RebrandingType);
            Assert.Equal("", BrandingHelper.BrandingHelper.HelpURL);
        }

        [Fact]
        public void ApplyBrandingSetsTheBrandedIconOnAForm()
        {
            using (var form = new Form())
            {
                BrandingHelperUI.BrandingHelperUI.ApplyBranding(form, true, true);
                Assert.Equal(32, form.Icon.Width);
            }
            Assert.Null(BrandingHelperUI.BrandingHelperUI.GetBrandingHelperUI().GetImage(0, 16, 16));
        }
    }
}
