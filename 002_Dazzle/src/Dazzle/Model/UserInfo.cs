namespace Dazzle.Model
{
    /// <summary>
    /// The signed-in user as a store reports it.
    /// </summary>
    public class UserInfo
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string UserOid { get; set; }
        public string UserGuid { get; set; }
        public string UserUPN { get; set; }
        public string UserSID { get; set; }
    }
}
