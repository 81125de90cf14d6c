using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Collision;
using JigLibX.Physics;
using Shared.Physics;
using Xunit;

namespace MiniRace.Tests
{
    public class PhysicsTests
    {
        private PhysicsSystem physicsSystem;

        // As MiniRace.InitializePhysics, TrackLogic (its collision model) and Player.LoadContent do,
        // with the default car held at the given height above the placeholder flat ground.
        private RacingCar PlaceDefaultCar(float height)
        {
            physicsSystem = new PhysicsSystem();
            physicsSystem.CollisionSystem = new CollisionSystemSAP();
            new TriangleMeshObject(new ContentManager(null).Load<Model>("Tracks\\Collision"));

            CarObject vehicle = new CarObject(CarDesc.GetDefaultCarDesc(), PhysicsSystem.CurrentPhysicsSystem.Gravity.Length());
            vehicle.Car.Chassis.Body.MoveTo(new Vector3(0, height, 0), Matrix.Identity);
            vehicle.Car.EnableCar();
            vehicle.Car.Chassis.Body.AllowFreezing = false;
            return vehicle.Car;
        }

        private RacingCar DropDefaultCar()
        {
            RacingCar car = PlaceDefaultCar(0.5f);
            // Player.Update brakes fully while no pedal is pressed at low speed.
            car.Brake = 1.0f;
            Run(3.0f);
            return car;
        }

        private void Run(float seconds)
        {
            for (int i = 0; i < seconds * 60; i++)
                physicsSystem.Integrate(1.0f / 60.0f);
        }

        [Fact]
        public void DroppedCarComesToRestOnItsWheels()
        {
            RacingCar car = DropDefaultCar();

            Assert.Equal(4, car.NumWheelsOnFloor);
            // Each spring holds a quarter of the weight at half its 0.2 travel: the origin rests 0.1 up.
            Assert.InRange(car.Position.Y, 0.08f, 0.12f);
            Assert.InRange(car.Speed, 0.0f, 0.05f);
        }

        [Fact]
        public void DefaultGearBoxIsIdleInNeutralAndDrivesInEveryForwardGear()
        {
            GearBox box = new GearBox(GearBoxDesc.GetDefaultGearBox(), null);

            Assert.Equal(0.0f, box.CurrentGearRatio);
            box.CurrentGear = (int)GearId.First;
            Assert.Equal(2.66f, box.CurrentGearRatio);
            box.CurrentGear = (int)GearId.Sixth;
            Assert.Equal(0.5f, box.CurrentGearRatio);
            box.CurrentGear = (int)GearId.Back;
            Assert.True(box.CurrentGearRatio < 0);
        }

        [Fact]
        public void CarStartingFromRestOnTheGroundHasNoSlipAngle()
        {
            // At rest on its springs, with no speed at all.
            RacingCar car = PlaceDefaultCar(0.1f);
            car.Throttle = 1.0f;
            Run(1.0f / 60.0f);

            Assert.All(car.Wheels, wheel => Assert.Equal(0.0f, wheel.SlipAngle));
            Assert.False(float.IsNaN(car.Position.X));
        }
    }
}
