/*
 * A state that sets an avatar's facial expression once, when it starts.
 */
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.GamerServices;

namespace DRARAVAN.Avatars.Actions
{
    public class SetExpressionAction : State
    {
        private AvatarExpression _expression;

        public SetExpressionAction(AvatarExpression expression)
            : base()
        {
            _expression = expression;
            
        }

        protected override void OnStart(DRARAVAN.Drawing.Entity entity)
        {
            // The entity is cast to Avatar, and the expression is applied before the base class
            // start handling runs.
            Avatar avatar = (Avatar)entity;
            avatar.Expression = this._expression;
            base.OnStart(entity);
        }
    }
}
