// Stands in for the JigLibX physics library: rigid bodies and the physics system that steps them.
// Written from the game's calls. There is no contact response between bodies: bodies move only by
// the forces and impulses given to them, so cars pass through each other.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Collision;
using JigLibX.Geometry;

namespace JigLibX.Physics
{
    /// <summary>
    /// A rigid body: its origin is the point it turns about, and Orientation is a pure rotation
    /// (Right, Up and Backward are its axes in the world). Forces and torques gather until
    /// ClearForces; impulses change the velocities at once.
    /// </summary>
    public class Body
    {
        private Vector3 position;
        private Matrix orientation = Matrix.Identity;
        private Vector3 velocity;
        private Vector3 angularVelocity;
        private float mass = 1.0f;
        private float invMass = 1.0f;
        private Matrix invBodyInertia = Matrix.Identity;
        private Vector3 force;
        private Vector3 torque;

        public Body()
        {
        }

        public CollisionSkin CollisionSkin { get; set; }

        public float Mass
        {
            get { return mass; }
            set
            {
                mass = value;
                invMass = 1.0f / value;
            }
        }

        /// <summary>
        /// Inertia about the origin in body axes (the upper 3x3).
        /// </summary>
        public Matrix BodyInertia
        {
            set { invBodyInertia = Invert3x3(value); }
        }

        public Vector3 Position { get { return position; } }
        public Matrix Orientation { get { return orientation; } }
        public Vector3 Velocity { get { return velocity; } }

        /// <summary>
        /// In world axes.
        /// </summary>
        public Vector3 AngularVelocity
        {
            get { return angularVelocity; }
            set { angularVelocity = value; }
        }

        /// <summary>
        /// The stand-in never freezes a body, so this changes nothing.
        /// </summary>
        public bool AllowFreezing { get; set; }

        /// <summary>
        /// Only contact response could hold a body still, and the stand-in has none.
        /// </summary>
        public bool Immovable { get { return false; } }

        /// <summary>
        /// Places the body and stops it.
        /// </summary>
        public void MoveTo(Vector3 pos, Matrix orient)
        {
            position = pos;
            orientation = orient;
            velocity = Vector3.Zero;
            angularVelocity = Vector3.Zero;
        }

        /// <summary>
        /// Adds the body to the current physics system, which then steps it.
        /// </summary>
        public void EnableBody()
        {
            PhysicsSystem.CurrentPhysicsSystem.AddBody(this);
        }

        public void DisableBody()
        {
            PhysicsSystem.CurrentPhysicsSystem.RemoveBody(this);
        }

        public void AddWorldForce(Vector3 f)
        {
            force += f;
        }

        /// <summary>
        /// A force at a world point: it also turns the body about its origin.
        /// </summary>
        public void AddWorldForce(Vector3 f, Vector3 pos)
        {
            force += f;
            torque += Vector3.Cross(pos - position, f);
        }

        public void AddWorldTorque(Vector3 t)
        {
            torque += t;
        }

        public void ApplyWorldAngImpulse(Vector3 angImpulse)
        {
            angularVelocity += WorldInvInertia(angImpulse);
        }

        public void ApplyBodyAngImpulse(Vector3 angImpulse)
        {
            ApplyWorldAngImpulse(Vector3.TransformNormal(angImpulse, orientation));
        }

        /// <summary>
        /// Velocity of the point at relPos (a world-axes offset from the origin).
        /// </summary>
        public Vector3 GetVelocity(Vector3 relPos)
        {
            return velocity + Vector3.Cross(angularVelocity, relPos);
        }

        public void ClearForces()
        {
            force = Vector3.Zero;
            torque = Vector3.Zero;
        }

        public void AddGravityToExternalForce()
        {
            force += PhysicsSystem.CurrentPhysicsSystem.Gravity * mass;
        }

        /// <summary>
        /// Moves wireframe points from body space into the world.
        /// </summary>
        public void TransformWireframe(VertexPositionColor[] wireFrame)
        {
            for (int i = 0; i < wireFrame.Length; i++)
                wireFrame[i].Position = Primitive.ToWorld(wireFrame[i].Position, position, orientation);
        }

        /// <summary>
        /// Called once a step before the velocities are integrated: sets the forces of this step.
        /// </summary>
        public virtual void AddExternalForces(float dt)
        {
            ClearForces();
            AddGravityToExternalForce();
        }

        public virtual void PrePhysics(float dt)
        {
        }

        public virtual void PostPhysics(float dt)
        {
        }

        internal void UpdateVelocity(float dt)
        {
            velocity += force * (invMass * dt);
            angularVelocity += WorldInvInertia(torque) * dt;
        }

        internal void UpdatePosition(float dt)
        {
            position += velocity * dt;

            float speed = angularVelocity.Length();
            if (speed > 0.0f)
                orientation = orientation * Matrix.CreateFromAxisAngle(angularVelocity / speed, speed * dt);

            // Re-orthonormalise so rounding never skews the rotation.
            Vector3 right = Vector3.Normalize(orientation.Right);
            Vector3 backward = Vector3.Normalize(Vector3.Cross(right, orientation.Up));
            Vector3 up = Vector3.Cross(backward, right);
            orientation.M11 = right.X; orientation.M12 = right.Y; orientation.M13 = right.Z;
            orientation.M21 = up.X; orientation.M22 = up.Y; orientation.M23 = up.Z;
            orientation.M31 = backward.X; orientation.M32 = backward.Y; orientation.M33 = backward.Z;
        }

        // The world inverse inertia applied to a world vector: into body axes, through the body
        // inverse inertia (symmetric), back into world axes.
        private Vector3 WorldInvInertia(Vector3 v)
        {
            Vector3 local = Vector3.TransformNormal(Primitive.ToLocal(v, orientation), invBodyInertia);
            return Vector3.TransformNormal(local, orientation);
        }

        private static Matrix Invert3x3(Matrix m)
        {
            float a = m.M11, b = m.M12, c = m.M13;
            float d = m.M21, e = m.M22, f = m.M23;
            float g = m.M31, h = m.M32, i = m.M33;
            float invDet = 1.0f / (a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g));
            Matrix r = Matrix.Identity;
            r.M11 = (e * i - f * h) * invDet; r.M12 = (c * h - b * i) * invDet; r.M13 = (b * f - c * e) * invDet;
            r.M21 = (f * g - d * i) * invDet; r.M22 = (a * i - c * g) * invDet; r.M23 = (c * d - a * f) * invDet;
            r.M31 = (d * h - e * g) * invDet; r.M32 = (b * g - a * h) * invDet; r.M33 = (a * e - b * d) * invDet;
            return r;
        }
    }

    /// <summary>
    /// Steps the enabled bodies. Making one makes it the current system. Gravity is (0, -9.8, 0).
    /// </summary>
    public class PhysicsSystem
    {
        public enum Solver
        {
            Normal
        }

        private List<Body> bodies = new List<Body>();

        public static PhysicsSystem CurrentPhysicsSystem { get; set; }

        public PhysicsSystem()
        {
            Gravity = new Vector3(0.0f, -9.8f, 0.0f);
            CurrentPhysicsSystem = this;
        }

        public CollisionSystem CollisionSystem { get; set; }
        public Vector3 Gravity { get; private set; }

        // Contact solver settings: the stand-in has no contact response, so they change nothing.
        public bool EnableFreezing { get; set; }
        public Solver SolverType { get; set; }
        public int NumCollisionIterations { get; set; }
        public int NumContactIterations { get; set; }
        public int NumPenetrationRelaxtionTimesteps { get; set; }

        internal void AddBody(Body body)
        {
            if (!bodies.Contains(body))
                bodies.Add(body);
        }

        internal void RemoveBody(Body body)
        {
            bodies.Remove(body);
        }

        /// <summary>
        /// One step of dt for every enabled body: PrePhysics, AddExternalForces, the velocities from
        /// the forces (semi-implicit Euler), the positions and orientations from the velocities,
        /// then PostPhysics.
        /// </summary>
        public void Integrate(float dt)
        {
            Body[] active = bodies.ToArray();
            foreach (Body body in active)
                body.PrePhysics(dt);
            foreach (Body body in active)
                body.AddExternalForces(dt);
            foreach (Body body in active)
                body.UpdateVelocity(dt);
            foreach (Body body in active)
                body.UpdatePosition(dt);
            foreach (Body body in active)
                body.PostPhysics(dt);
        }
    }
}
