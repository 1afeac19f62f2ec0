// Stand-in for the maker's math types: Tobii.Common.Mathematics.Vector2 (screen positions from the
// mouse hook) and Tobii.EyeX.Common.Mathematics.Vector2, Vector3 and Rectangle (eye positions,
// screen bounds). Plain value types with the members the tray reads.
namespace Tobii.Common.Mathematics
{
    public struct Vector2
    {
        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString() => "(" + X + ", " + Y + ")";
    }
}

namespace Tobii.EyeX.Common.Mathematics
{
    public struct Vector2
    {
        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString() => "(" + X + ", " + Y + ")";
    }

    /// <summary>Mutable: the eye-positioning code mirrors X in place.</summary>
    public struct Vector3
    {
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";
    }

    public struct Rectangle
    {
        public static readonly Rectangle Empty = new Rectangle();

        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public double Left => X;
        public double Top => Y;

        public override string ToString() => "(" + X + ", " + Y + ", " + Width + " x " + Height + ")";
    }
}
