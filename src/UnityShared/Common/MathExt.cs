using UnityEngine;
using System.Collections.Generic;

namespace UnityShared.Common {
  public static class MathExt {

    /// <summary>
    /// Truncates toward zero, so positive values snap down and negative values snap up, e.g. 37
    /// with grid 16 gives 32 and -37 gives -32. Z is left unchanged.
    /// </summary>
    public static Vector3 SnapToGrid(this Vector3 pos, int grid) {
      if (grid == 0) { return pos; }

      pos.x = ((int)pos.x / grid) * grid;
      pos.y = ((int)pos.y / grid) * grid;

      return pos;
    }

    /// <summary>
    /// Returns the index of the nearest point, or -1 if none is close enough or the list is empty.
    /// </summary>
    public static int ChooseClosest(this List<Vector2> points, Vector2 position, float minDistance) {
      float closest = float.PositiveInfinity;
      int selected = -1;
      for (int i = 0; i < points.Count; i++) {
        var point = points[i];
        Vector2Test(position, minDistance, ref closest, ref selected, i, point);
      }
      return selected;
    }

    public static int ChooseClosest(List<Vector3> points, Vector3 position, float minDistance) {
      float closest = float.PositiveInfinity;
      int selected = -1;
      for (int i = 0; i < points.Count; i++) {
        var point = points[i];
        Vector3Test(position, minDistance, ref closest, ref selected, i, point);
      }
      return selected;
    }

    public static int ChooseClosest(Vector2[] points, Vector2 position, float minDistance) {
      float closest = float.PositiveInfinity;
      int selected = -1;
      for (int i = 0; i < points.Length; i++) {
        var point = points[i];
        Vector2Test(position, minDistance, ref closest, ref selected, i, point);
      }
      return selected;
    }

    public static int ChooseClosest(Vector3[] points, Vector3 position, float minDistance) {
      float closest = float.PositiveInfinity;
      int selected = -1;
      for (int i = 0; i < points.Length; i++) {
        var point = points[i];
        Vector3Test(position, minDistance, ref closest, ref selected, i, point);
      }
      return selected;
    }

    /// <summary>
    /// minDistance is compared with the squared distance, so for a 4-unit radius pass 16.
    /// </summary>
    private static void Vector2Test(Vector2 position, float minDistance, ref float closest, ref int selected, int i, Vector2 point) {
      var diff = (point - position).sqrMagnitude;
      if (closest > diff && diff < minDistance) {
        closest = diff;
        selected = i;
      }
    }

    private static void Vector3Test(Vector3 position, float minDistance, ref float closest, ref int selected, int i, Vector3 point) {
      var diff = (point - position).sqrMagnitude;
      if (closest > diff && diff < minDistance) {
        closest = diff;
        selected = i;
      }
    }

		/// <summary>
		/// Determines the velocity any projectile must have to hit the target after a specified amount of time.
		/// </summary>
		/// <param name="projectileSpeed">The speed of the projectile (m/s).</param>
		/// <param name="projectilePosition">The start position of the projectile.</param>
		/// <param name="targetPosition">THe start position of the target.</param>
		/// <param name="targetVelocity">The target velocity per second.</param>
		/// <param name="projectileVelocity">The projectile velocity.</param>
		/// <param name="time">The time when the target will be hit.</param>
		public static bool AimProjectileAtMovingTarget(float projectileSpeed, Vector2 projectilePosition, Vector2 targetPosition, Vector2 targetVelocity, out Vector2 projectileVelocity, out float time) {
			
			float x = targetPosition.x - projectilePosition.x;
			float y = targetPosition.y - projectilePosition.y;
			
			// Solves |d + v*t| = s*t for t, giving the quadratic A t^2 + B t + C = 0.
			float A = targetVelocity.x * targetVelocity.x + targetVelocity.y * targetVelocity.y - projectileSpeed * projectileSpeed;
			float B = 2 * (x * targetVelocity.x + y * targetVelocity.y);
			float C = x * x + y * y;
			
			float D = B * B - 4 * A * C;

			projectileVelocity = Vector2.zero;
			time = float.PositiveInfinity;

			if (D < 0f) {
				// No solutions
				return false;
			} else {
				// Calculate times 
				D = Mathf.Sqrt(D);

				// With target speed equal to projectile speed, A is 0 and this divides by zero.
				float divr = 2 * A;
				float t1 = (-B - D) / divr;
				float t2 = (-B + D) / divr;
				
				if (t1 < 0 && t2 < 0) {
					// No valid solution
					return false;
				} else {
					// Select best solution
          if (t2 < 0 || (t1 < t2 && t1 >= 0)) {
						time = t1;
					} else {
						time = t2;
					}
					
					// Calculate velocity direction
					Vector2 vel = (targetPosition + (targetVelocity * time) - projectilePosition).normalized;
					projectileVelocity = vel * projectileSpeed;
					
					return true;
				}
			}
		}

    /// <summary>
    /// Calculates angle to which projectile must be throwed to reach specified target. Projectile must start at (0,0) after call.
    /// </summary>
    public static bool GetThrowAngle(Vector2 offset, float speed, float gravity, out float angle) {
      var x = gravity * offset.x;
      angle = 0f;
      if (x == 0f) {
        return false;
      }

      var sqrSpeed = speed * speed;

      // Discriminant of the ballistic angle equation; if it is negative the target is out of reach
      // at this speed.
      var ver = sqrSpeed * sqrSpeed - gravity * (x * offset.x + 2f * offset.y * sqrSpeed);
      if (ver < 0f) {
        return false;
      }

      angle = Mathf.Atan(
        (sqrSpeed - Mathf.Sqrt(ver)) / x);
      // Atan covers only half the angle range, so targets with positive x get a half-turn added.
      if (offset.x > 0f) {
        angle += Mathf.PI;
      }

      return true;
    }

    public static bool IsVectorBetweenVectors(Vector2 vec, Vector2 a, Vector2 b) {
      var AB = Cross2D(a, b);
      var Ap = Cross2D(a, vec);
      var Pb = Cross2D(b, vec);

      // When AB is not positive the arc between a and b is reflex, so being on either side of it
      // is enough.
      if (AB > 0) {
        return Ap > 0 && Pb < 0;
      } else {
        return Ap > 0 || Pb < 0;
      }
    }

    /// <summary>
    /// Checks if vector lies between two vector, which forms corner that has angle less than 180 deg.
    /// </summary>
    public static bool IsVectorBetweenVectorsNonReflex(Vector2 vec, Vector2 a, Vector2 b) {
      var AB = Cross2D(a, b);
      var Ap = Cross2D(a, vec);
      var Pb = Cross2D(b, vec);

      if (AB > 0) {
        return Ap > 0 && Pb < 0;
      } else {
        return Ap < 0 && Pb > 0;
      }
    }

    /// <summary>
    /// Z component of the 3D cross product: positive when b lies counter-clockwise from a.
    /// </summary>
    public static float Cross2D(Vector2 a, Vector2 b) {
      return a.x * b.y - b.x * a.y;
    }

    /// <summary>
    /// Rises from start and falls toward end at the given slope, clamped so it is never 0. With
    /// slope 2, start 0 and end 1, x of 0.25 gives sqrt(0.5), about 0.71.
    /// </summary>
    public static float EaseMovement(float x, float start, float end, float slope) {
      return Mathf.Sqrt(Mathf.Clamp(Mathf.Min((x - start) * slope, (end - x) * slope), 0.005f, 1.0f));
    }

	

    #region Proposed

    /// <summary>
    /// Unified Verlet method
    /// </summary>
    /// <param name="a">First verlet point</param>
    /// <param name="b">Second verlet point</param>
    /// <param name="velA">First velocity point</param>
    /// <param name="velB">Second velocity point</param>
    /// <param name="time">Normal verlet time</param>
    /// <param name="hardness">Constraint hardness</param>
    public static void Verlet(ref Vector2 a, ref Vector2 b, ref Vector2 velA, ref Vector2 velB, float time = 1.0f, float hardness = 1.0f) {
      Vector2 deltaP = b - a;

      // Each point moves half the gap, scaled by hardness; at hardness 1 the two points meet in
      // the middle.
      deltaP.x *= 0.5f * hardness;
      deltaP.y *= 0.5f * hardness;

      a.x += deltaP.x;
      a.y += deltaP.y;
      b.x -= deltaP.x;
      b.y -= deltaP.y;

      deltaP.x /= time;
      deltaP.y /= time;

      velA.x += deltaP.x;
      velA.y += deltaP.y;
      velB.x -= deltaP.x;
      velB.y -= deltaP.y;
    }

    /// <summary>
    /// Unified Verlet method
    /// </summary>
    /// <param name="a">First verlet point</param>
    /// <param name="b">Second verlet point</param>
    /// <param name="velA">First velocity point</param>
    /// <param name="velB">Second velocity point</param>
    /// <param name="distance">Distance between a and b</param>
    /// <param name="time">Normal verlet time</param>
    /// <param name="hardness">Constraint hardness</param>
    public static void VerletDistance(ref Vector2 a, ref Vector2 b, ref Vector2 velA, ref Vector2 velB, float distance, float time = 1.0f, float hardness = 1.0f) {
      // Corrects only the gap beyond or short of distance, moving both points along their shared
      // line.
      Vector2 deltaP = b - a;

      float distanceC = deltaP.magnitude;

      // Points in the same place have no direction, so they are left alone.
      if (distanceC == 0) {
        return;
      }

      float difference = distanceC - distance;

      deltaP.x = (deltaP.x / distanceC) * difference;
      deltaP.y = (deltaP.y / distanceC) * difference;

      deltaP.x *= 0.5f * hardness;
      deltaP.y *= 0.5f * hardness;

      a.x += deltaP.x;
      a.y += deltaP.y;
      b.x -= deltaP.x;
      b.y -= deltaP.y;

      deltaP.x /= time;
      deltaP.y /= time;

      velA.x += deltaP.x;
      velA.y += deltaP.y;
      velB.x -= deltaP.x;
      velB.y -= deltaP.y;
    }


    /// <summary>
    /// Unified fixed Verlet method
    /// </summary>
    /// <param name="a">First fixed verlet point</param>
    /// <param name="b">Second verlet point</param>
    /// <param name="velB">Second velocity point</param>
    /// <param name="time">Normal verlet time</param>
    /// <param name="hardness">Constraint hardness</param>
    public static void FixedVerlet(Vector2 a, ref Vector2 b, ref Vector2 velB, float time = 1.0f, float hardness = 1.0f) {
      Vector2 deltaP = b - a;

      // a does not move, so b takes the whole correction.
      deltaP.x *= hardness;
      deltaP.y *= hardness;

      b.x -= deltaP.x;
      b.y -= deltaP.y;

      deltaP.x /= time;
      deltaP.y /= time;

      velB.x -= deltaP.x;
      velB.y -= deltaP.y;
    }

    /// <summary>
    /// Unified fixed Verlet method
    /// </summary>
    /// <param name="a">First fixed verlet point</param>
    /// <param name="b">Second verlet point</param>
    /// <param name="velB">Second velocity point</param>
    /// <param name="distance">Distance between a and b</param>
    /// <param name="time">Normal verlet time</param>
    /// <param name="hardness">Constraint hardness</param>
    public static void FixedVerletDistance(Vector2 a, ref Vector2 b, ref Vector2 velB, float distance, float time = 1.0f, float hardness = 1.0f) {
      Vector2 deltaP = b - a;

      float distanceC = deltaP.magnitude;

      if (distanceC == 0) {
        return;
      }

      float difference = distanceC - distance;

      deltaP.x = (deltaP.x / distanceC) * difference;
      deltaP.y = (deltaP.y / distanceC) * difference;

      deltaP.x *= hardness;
      deltaP.y *= hardness;

      b.x -= deltaP.x;
      b.y -= deltaP.y;

      deltaP.x /= time;
      deltaP.y /= time;

      velB.x -= deltaP.x;
      velB.y -= deltaP.y;
    }


    /// <summary>
    /// Returns Bezier curve point.
    /// </summary>
    /// <param name="p0">start point</param>
    /// <param name="p1">first control point</param>
    /// <param name="p2">second control point</param>
    /// <param name="p3">end point</param>
    /// <param name="t">normalized value of t param</param>
    public static Vector2 Bezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t) {
      // Cubic Bernstein weights; at t=0 this returns p0 and at t=1 it returns p3.
      float u = 1.0f - t;
      float tt = t * t;
      float uu = u * u;
      float uuu = uu * u;
      float ttt = tt * t;

      float p0C = uuu;
      float p1C = 3.0f * uu * t;
      float p2C = 3.0f * u * tt;
      float p3C = ttt;

      return new Vector2(
        p0C * p0.x + p1C * p1.x + p2C * p2.x + p3C * p3.x,
        p0C * p0.y + p1C * p1.y + p2C * p2.y + p3C * p3.y
      );
    }

    #endregion
  }
}
