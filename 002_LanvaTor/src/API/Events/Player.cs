/*
 * Names the player events, covering chat and commands, damage and death, requests, crime, kicks,
 * bans and inventory changes. Invalid and None come first, so they hold the values 0 and 1.
 */
namespace LanvaTor.API.Events
{
    public enum Player
    {
        Invalid,
        None,
        OnCommand,
        OnGlobalChatMessage,
        OnLocalChatMessage,
        OnInitialize,
        OnDestroy,
        OnDamage,
        OnDeath,
        OnFunctionKey,
        OnSellApartment,
        OnRespawn,
        OnReward,
        OnAcceptRequest,
        OnDenyRequest,
        OnCrime,
        OnKick,
        OnBan,
        OnAddItem,
        OnRemoveItem
    }
}
