/*
 * Base wrapper that pairs a JigLibX rigid body with its collision skin. It derives the body's mass
 * and inertia from the skin and can draw the skin as a wireframe for debugging. The constructor
 * assigns neither field, so both must be set before SetMass or DebugRender is used.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Geometry;

using Shared.Graphics;

namespace Shared.Physics
{
    public class PhysicsObject
    {
        #region Protected Attributes
        protected Body body;
        protected CollisionSkin collision;
        #endregion

        #region Public Properties
        public Body Body { get { return body; } }
        public CollisionSkin Collision { get { return collision; } }
        #endregion

        #region Constructor
        public PhysicsObject() {
            
        }
        #endregion
        
        #region Public Methods
        
        /// <summary>
        /// The argument goes in as a density (MassTypeEnum.Density), so the resulting body mass
        /// depends on the skin's geometry. The inertia about the centre of mass is applied to the
        /// body, and the centre of mass is returned to the caller.
        /// </summary>
        public virtual Vector3 SetMass(float mass) {
            PrimitiveProperties primitiveProperties = new PrimitiveProperties(
                PrimitiveProperties.MassDistributionEnum.Solid,
                PrimitiveProperties.MassTypeEnum.Density,
                mass);

            float bodyMass;
            Vector3 com;
            Matrix it, itCoM;
            collision.GetMassProperties(primitiveProperties, out bodyMass, out com, out it, out itCoM);
            body.BodyInertia = itCoM;
            body.Mass = bodyMass;
            
            return com;
        }
        public virtual void DebugRender(DrawHelper drawer) {
            var lines = collision.GetLocalSkinWireframe();
            if (body.CollisionSkin != null) {
                body.TransformWireframe(lines);
            }

            // Vertices are joined as one strip, with each segment coloured by its end vertex.
            // Fewer than two vertices draws nothing.
            for (var i = 1; i < lines.Length; i++) {
                drawer.DrawLine(lines[i-1].Position, lines[i].Position, lines[i].Color);
            }
        }
        #endregion
    }
}
