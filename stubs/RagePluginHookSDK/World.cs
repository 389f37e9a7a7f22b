// Stand-in for GTA V's world as RAGE Plugin Hook shows it: the player, vehicles, blips and vectors.
// Vehicles stay where they are put; Speed is only what the game reports for them, in m/s.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Rage
{
    public static class World
    {
        public static readonly List<Vehicle> Vehicles = new List<Vehicle>();
        public static readonly List<Blip> Blips = new List<Blip>();

        public static Vehicle[] GetAllVehicles() => Vehicles.ToArray();
    }

    public static class Extensions
    {
        public static bool Exists(this Entity entity) => entity != null && !(entity is Vehicle vehicle && !World.Vehicles.Contains(vehicle));

        public static bool Exists(this Blip blip) => blip != null && World.Blips.Contains(blip);
    }

    public abstract class Entity
    {
        public Vector3 Position { get; set; }

        public bool IsPersistent { get; private set; }

        public void MakePersistent() => IsPersistent = true;

        /// <summary>
        /// Dismiss only clears the flag here; in the game a dismissed entity may later be removed
        /// by the game.
        /// </summary>
        public void Dismiss() => IsPersistent = false;

        public float DistanceTo(Vector3 position) => Vector3.Distance(Position, position);

        public float DistanceTo(Entity entity) => DistanceTo(entity.Position);

        public Blip AttachBlip()
        {
            Blip blip = new Blip { Entity = this };
            World.Blips.Add(blip);
            return blip;
        }
    }

    public class Ped : Entity
    {
        public float Heading { get; set; }

        public bool InVehicle { get; set; } = true;

        // Heading 0 faces +Y; it turns to the left as it grows.
        public Vector3 ForwardVector => new Vector3(-(float)Math.Sin(Radians), (float)Math.Cos(Radians), 0f);

        public Vector3 RightVector => new Vector3((float)Math.Cos(Radians), (float)Math.Sin(Radians), 0f);

        private double Radians => Heading * Math.PI / 180;

        /// <summary>
        /// The atGetIn argument is ignored here; in RAGE Plugin Hook, true also counts a ped still
        /// getting in.
        /// </summary>
        public bool IsInAnyVehicle(bool atGetIn) => InVehicle;
    }

    public class Vehicle : Entity
    {
        public Vehicle(string model, string plate)
        {
            Model = new Model { Name = model };
            LicensePlate = plate;
        }

        public Model Model { get; }

        public string LicensePlate { get; }

        public float Speed { get; set; }

        // Takes the vehicle out of the world, with the blips attached to it.
        public void Delete()
        {
            World.Vehicles.Remove(this);
            World.Blips.RemoveAll(blip => blip.Entity == this);
        }
    }

    public struct Model
    {
        public string Name { get; set; }
    }

    public class Blip
    {
        public Entity Entity { get; set; }

        public Color Color { get; set; }

        public string Name { get; set; }

        public bool IsRouteEnabled { get; set; }

        public void Delete() => World.Blips.Remove(this);
    }

    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public override string ToString() => $"({Game.Number(X)} {Game.Number(Y)})";
    }

    public struct Vector3
    {
        public static readonly Vector3 WorldUp = new Vector3(0f, 0f, 1f);
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.X * f, v.Y * f, v.Z * f);

        public override string ToString() => $"{Game.Number(X)} {Game.Number(Y)} {Game.Number(Z)}";
    }
}
