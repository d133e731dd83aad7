/*
 * Lists the kinds of item in the game: one dummy avatar target and seven power-ups.
 */
namespace DRARAVAN.Games.AvatarLazerWars
{
    public enum GameItemTypes
    {
        DummyAvatar,
        PowerUpAmmo,
        PowerUpAccuracy,
        PowerUpShield,
        PowerUpSpeed,
        PowerUpStealth,
        PowerUpTeleport,
        PowerUpBounce
    }
}
