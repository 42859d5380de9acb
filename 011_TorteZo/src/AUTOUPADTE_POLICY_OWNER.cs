/*
 * Lists the possible owners of an auto-update policy, from group policy to the default.
 */
namespace TorteZo
{
    public enum AUTOUPADTE_POLICY_OWNER
    {
        GPO,
        COMMAND_LINE,
        USER,
        STOREFRONT,
        DEFAULT
    };
}
