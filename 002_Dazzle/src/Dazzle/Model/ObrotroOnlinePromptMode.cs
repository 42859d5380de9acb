namespace Dazzle.Model
{
    /// <summary>
    /// Online prompt mode a store states in its description properties.
    /// </summary>
    public enum ObrotroOnlinePromptMode
    {
        PromptModeNone,
        AccountTypeFreeTrial,
        AccountTypeCorporate
    }
}
