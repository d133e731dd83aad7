/*
 * On start, moves the player to a random spawn, refills the gun to its maximum ammo and marks the
 * player active, then runs the base state's start logic.
 */
using DRARAVAN.Drawing;

namespace DRARAVAN.Games.AvatarLazerWars.Actions
{
    public class TeleportAction : State
    {
        protected override void OnStart(Entity entity)
        {
            PlayerEntity player = (PlayerEntity)entity;
            AvatarLazerWarsGame.Instance.TeleportToRandomSpawn(player, true, false);
            player.Gun.Ammo = player.Gun.MaxAmmo;
            player.IsActive = true;
            base.OnStart(entity);
        }
    }
}
