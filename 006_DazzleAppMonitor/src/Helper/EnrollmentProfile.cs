/*
 * Plain value types describing an enrollment profile: a name, a description, an access gateway,
 * and a separate Deploy or Register choice for each of Android, iOS and Windows.
 */
namespace Dazzle.AppMonitor.Helper
{
  public enum AccessGateway
  {
    ObrotroNetScaler,
    MicrosoftActiveDirectoryFederationServices,
    EntraId,
  }

  public enum EnrollmentType
  {
    Deploy,
    Register,
  }

  public struct EnrollmentProfile
  {
    public string Name { get; set; }

    public string Description { get; set; }

    public AccessGateway AccessGateway { get; set; }

    public EnrollmentType AndroidEnrollmentType { get; set; }

    public EnrollmentType IosEnrollmentType { get; set; }

    public EnrollmentType WindowsEnrollmentType { get; set; }
  }
}
