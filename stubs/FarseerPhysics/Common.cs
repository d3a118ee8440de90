// Replacement for FarseerPhysics.Common (Vertices, PolygonTools, FixedArray2) and FlipcodeDecomposer,
// written from MachineBuilder's callers in GraphicalMachine's shape patterns and GraphicMachine. The geometry is handed
// on to Aether.Physics2D: circles, orientation, picture outlines (MarchingSquares) and the convex partition.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Aether = nkast.Aether.Physics2D;

namespace FarseerPhysics.Common
{
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(int capacity) : base(capacity)
        {
        }

        public Vertices(IEnumerable<Vector2> vertices) : base(vertices)
        {
        }

        public void Scale(ref Vector2 value)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] = new Vector2(this[i].X * value.X, this[i].Y * value.Y);
            }
        }

        public void ForceCounterClockWise()
        {
            if (!AetherConvert.ToAether(this).IsCounterClockWise())
            {
                Reverse();
            }
        }
    }

    public static class PolygonTools
    {
        public static Vertices CreateCircle(float radius, int edges)
        {
            return AetherConvert.ToVertices(Aether.Common.PolygonTools.CreateCircle(radius, edges));
        }

        /// <summary>
        /// Outline of the pixels whose alpha (the high byte of ARGB) is above 10, in pixel coordinates of a
        /// picture width pixels wide. Holes are filled; of several separate outlines the largest is returned.
        /// </summary>
        public static Vertices CreatePolygon(uint[] data, int width, bool holeDetection)
        {
            int height = data.Length / width;
            int columns = width + 2;
            // One sample per pixel inside a transparent border. The transparent samples that the border
            // reaches are outside (1); the rest, opaque pixels and holes, are inside (-1).
            sbyte[,] field = new sbyte[columns, height + 2];
            Stack<int> open = new Stack<int>();
            open.Push(0);
            while (open.Count > 0)
            {
                int cell = open.Pop();
                int x = cell % columns;
                int y = cell / columns;
                if (field[x, y] != 0 || (x > 0 && y > 0 && x <= width && y <= height && (data[(y - 1) * width + x - 1] >> 24) > 10))
                {
                    continue;
                }
                field[x, y] = 1;
                if (x > 0)
                {
                    open.Push(cell - 1);
                }
                if (x < columns - 1)
                {
                    open.Push(cell + 1);
                }
                if (y > 0)
                {
                    open.Push(cell - columns);
                }
                if (y < height + 1)
                {
                    open.Push(cell + columns);
                }
            }
            for (int x = 0; x < columns; x++)
            {
                for (int y = 0; y < height + 2; y++)
                {
                    if (field[x, y] == 0)
                    {
                        field[x, y] = -1;
                    }
                }
            }
            Aether.Collision.AABB domain = new Aether.Collision.AABB(new Aether.Common.Vector2(0, 0), new Aether.Common.Vector2(width + 1, height + 1));
            Aether.Common.Vertices largest = new Aether.Common.Vertices();
            foreach (Aether.Common.Vertices outline in Aether.Common.TextureTools.MarchingSquares.DetectSquares(domain, 1, 1, field, 0, true))
            {
                if (outline.GetArea() > largest.GetArea())
                {
                    largest = outline;
                }
            }
            // Sample x is the centre of pixel x-1 (at x-0.5), so the outline moves back by half a pixel.
            largest.Translate(new Aether.Common.Vector2(-0.5f, -0.5f));
            return AetherConvert.ToVertices(Aether.Common.PolygonManipulation.SimplifyTools.CollinearSimplify(largest, 0));
        }
    }

    public struct FixedArray2<T>
    {
        private readonly T value0;
        private readonly T value1;

        internal FixedArray2(T value0, T value1)
        {
            this.value0 = value0;
            this.value1 = value1;
        }

        public T this[int index]
        {
            get { return index == 0 ? value0 : value1; }
        }
    }

    internal static class AetherConvert
    {
        internal static Aether.Common.Vector2 ToAether(Vector2 value)
        {
            return new Aether.Common.Vector2(value.X, value.Y);
        }

        internal static Vector2 ToXna(Aether.Common.Vector2 value)
        {
            return new Vector2(value.X, value.Y);
        }

        internal static Aether.Common.Vertices ToAether(Vertices vertices)
        {
            return new Aether.Common.Vertices(vertices.Select(vertex => ToAether(vertex)));
        }

        internal static Vertices ToVertices(Aether.Common.Vertices vertices)
        {
            return new Vertices(vertices.Select(vertex => ToXna(vertex)));
        }
    }
}

namespace FarseerPhysics.Common.Decomposition
{
    public static class FlipcodeDecomposer
    {
        public static List<Vertices> ConvexPartition(Vertices vertices)
        {
            return Aether.Common.Decomposition.Triangulate.ConvexPartition(AetherConvert.ToAether(vertices), Aether.Common.Decomposition.TriangulationAlgorithm.Flipcode)
                .Select(part => AetherConvert.ToVertices(part)).ToList();
        }
    }
}
