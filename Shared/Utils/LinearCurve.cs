using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Shared.Utils
{
    /// <summary>
    /// A curve through points kept sorted by X, evaluated by straight lines between them. MinX..MaxY
    /// are the bounds it is shown and edited in; they do not limit the points. XML-serializable, so
    /// the car, wheel, engine and AI descriptions can hold curves.
    /// </summary>
    public class LinearCurve : IPointsCurve
    {
        public float MinX { get; set; }
        public float MaxX { get; set; }
        public float MinY { get; set; }
        public float MaxY { get; set; }

        public List<Vector2> Points { get; set; }

        public int NumPoints
        {
            get { return this.Points.Count; }
        }

        public LinearCurve()
        {
            this.Points = new List<Vector2>();
        }

        public LinearCurve(float minX, float maxX, float minY, float maxY)
            : this()
        {
            this.MinX = minX;
            this.MaxX = maxX;
            this.MinY = minY;
            this.MaxY = maxY;
        }

        /// <summary>
        /// Inserts after any points with the same or a lower X.
        /// </summary>
        public void AddPoint(Vector2 point)
        {
            int i = 0;
            while (i < this.Points.Count && this.Points[i].X <= point.X)
            {
                i++;
            }
            this.Points.Insert(i, point);
        }

        public void RemovePoint(int pointIndex)
        {
            this.Points.RemoveAt(pointIndex);
        }

        public Vector2 GetPoint(int index)
        {
            return this.Points[index];
        }

        /// <summary>
        /// A moved point is put back in X order, so its index can change.
        /// </summary>
        public void ModifyPoint(int index, Vector2 newPos)
        {
            this.Points.RemoveAt(index);
            AddPoint(newPos);
        }

        /// <summary>
        /// Before the first point and after the last one the value stays at that point's Y. A curve
        /// with no points gives 0.
        /// </summary>
        public float GetValue(float x)
        {
            int count = this.Points.Count;
            if (count == 0)
            {
                return 0.0f;
            }
            if (x <= this.Points[0].X)
            {
                return this.Points[0].Y;
            }

            for (int i = 1; i < count; ++i)
            {
                Vector2 p1 = this.Points[i];
                if (x < p1.X)
                {
                    Vector2 p0 = this.Points[i - 1];
                    return p0.Y + (p1.Y - p0.Y) * (x - p0.X) / (p1.X - p0.X);
                }
            }

            return this.Points[count - 1].Y;
        }
    }
}
