/*
 * Abstract game mode that adds no members to GameMode.
 */
namespace DRARAVAN.Games.AvatarLazerWars.GameModes
{
    public abstract class TeamDeathMatchGameMode : GameMode
    {
    }
}
