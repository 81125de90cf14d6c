/*
 * Places cars on a start grid in rows of NumCarsPerRow, rotated about the Y axis by
 * GridOrientation degrees from FirstCarPosition. GetInitialPosition gives each car's starting
 * matrix. GetBoundaries gives a world-space axis-aligned box around eight slots, which
 * IsPointInGrid and DebugRender use. NumCarsPerRow must be positive, because both methods divide
 * by it.
 */
using Microsoft.Xna.Framework;

using Shared.Graphics;

namespace TrackLogic
{
	public class StartGrid
	{
		public Vector3 FirstCarPosition
		{
			get;
			set;
		}

		public float GridOrientation
		{
			get;
			set;
		}

		public int NumCarsPerRow
		{
			get;
			set;
		}

		public float UDistBetweenCars
		{
			get;
			set;
		}

		public float VDistBetweenCars
		{
			get;
			set;
		}

		public StartGrid()
		{
			NumCarsPerRow = 2;
			UDistBetweenCars = 5.0f;
			VDistBetweenCars = 10.0f;
			FirstCarPosition = Vector3.Zero;
			GridOrientation = 0.0f;
		}

		/// <summary>
		/// Returns the grid rotation with the slot position as its translation. Each later slot in
		/// a row is offset sideways by UDistBetweenCars and staggered back by a fraction of
		/// VDistBetweenCars. Example with the defaults: index 3 is slot 1 of row 1, so stride =
		/// 10·1/3 ≈ 3.33 and the local offset is (-13.33, 0, 5). Index 0 is FirstCarPosition
		/// itself.
		/// </summary>
		public Matrix GetInitialPosition( int index )
		{
			int slotInRow = index % NumCarsPerRow;
			int rowIndex = index / NumCarsPerRow;

			float orientation = MathUtils.Deg2Rad( GridOrientation );
			Matrix rot = Matrix.CreateRotationY( orientation );

			float stride = VDistBetweenCars * slotInRow / ( NumCarsPerRow + 1 );
			Vector3 localStart = new Vector3( -rowIndex * VDistBetweenCars - stride, 0, slotInRow * UDistBetweenCars );
			Vector3 originStart = Vector3.Transform( localStart, rot );
			rot.Translation = FirstCarPosition + originStart;
			return rot;
		}

		public void DebugRender( DrawHelper drawer )
		{
			// draw trinagles where the cars are going to be
			for( int i = 0; i < 8; ++i )
			{
				var pos = GetInitialPosition( i );
				Vector3 frontPos = pos.Translation + 3 * pos.Right + 1.5f * pos.Forward + new Vector3( 0, 0.05f, 0 );
				Vector3 backPos = pos.Translation + 3 * pos.Right + 1.5f * pos.Backward + new Vector3( 0, 0.05f, 0 );

				drawer.DrawLine( frontPos, backPos, Color.White );
				drawer.DrawLine( frontPos, frontPos - 0.25f * pos.Right, Color.White );
				drawer.DrawLine( backPos, backPos - 0.25f * pos.Right, Color.White );
			}

			// draw square that delimitates the grid
			Vector3[] corners = new Vector3[4];
			// GetBoundaries returns opposite corners of an axis-aligned box, so the other two
			// corners are made by swapping Z values.
			GetBoundaries( out corners[0], out corners[2] );
			corners[1] = new Vector3( corners[0].X, corners[0].Y, corners[2].Z );
			corners[3] = new Vector3( corners[2].X, corners[2].Y, corners[0].Z );


			drawer.DrawLine( corners[0], corners[1], Color.White );
			drawer.DrawLine( corners[1], corners[2], Color.White );
			drawer.DrawLine( corners[2], corners[3], Color.White );
			drawer.DrawLine( corners[3], corners[0], Color.White );
		}

		/// <summary>
		/// Calculates the boundaries of the grid, in global space
		/// </summary>
		/// <param name="min">Output parameter for the minimum coordinate</param>
		/// <param name="max">Output parameter for the maximum coordinate</param>
		public void GetBoundaries( out Vector3 min, out Vector3 max )
		{
			float orientation = MathUtils.Deg2Rad( GridOrientation );
			Matrix rot = Matrix.CreateRotationY( orientation );

			float rightMargin = 3.0f;
			float forwardMargin = 1.5f;

			min = FirstCarPosition;
			max = min;

			min = min + ( rightMargin * rot.Right + forwardMargin * rot.Forward );
			// The far corner in grid space covers ceil(8 / NumCarsPerRow) rows. Example with the
			// defaults: 4 rows give X = -40 + 3 = -37 and Z = 5 + 1.5 = 6.5. At zero rotation, the
			// box after the swaps below spans X from -37 to 3 and Z from -1.5 to 6.5 around
			// FirstCarPosition.
			Vector3 localEnd = new Vector3( -(float)System.Math.Ceiling( 8.0f / NumCarsPerRow ) * VDistBetweenCars + rightMargin,
											0,
											( NumCarsPerRow - 1 ) * UDistBetweenCars + forwardMargin );
			max = Vector3.Transform( localEnd, rot );
			max = max + FirstCarPosition;

			if( min.X > max.X )
			{
				float tmp = min.X;
				min.X = max.X;
				max.X = tmp;
			}

			if( min.Y > max.Y )
			{
				float tmp = min.Y;
				min.Y = max.Y;
				max.Y = tmp;
			}

			if( min.Z > max.Z )
			{
				float tmp = min.Z;
				min.Z = max.Z;
				max.Z = tmp;
			}

			// At angles other than multiples of 90 degrees the other two corners of the rotated
			// grid stick out of that box, so it is grown to hold them too.
			Vector3 corner1 = FirstCarPosition + Vector3.Transform( new Vector3( localEnd.X, 0, -forwardMargin ), rot );
			Vector3 corner3 = FirstCarPosition + Vector3.Transform( new Vector3( rightMargin, 0, localEnd.Z ), rot );
			min = Vector3.Min( min, Vector3.Min( corner1, corner3 ) );
			max = Vector3.Max( max, Vector3.Max( corner1, corner3 ) );

		}

		public bool IsPointInGrid( Vector3 pos )
		{
			Vector3 min, max;
			GetBoundaries( out min, out max );
			// Only X and Z are tested, so a point at any height above or below the grid counts as
			// inside.
			if( min.X <= pos.X && pos.X <= max.X && min.Z <= pos.Z && pos.Z <= max.Z )
			{
				return true;
			}
			return false;
		}
	}
}
