/*
 * Samples a smooth curve through a list of points as a cubic Hermite spline whose tangents come
 * from neighbouring points. The three computeCatmullRomSpline overloads differ only in how many
 * samples each segment between consecutive points gets. The counts are a fixed number, a step
 * halved until the first step is short, or a number derived from segment length and the bend
 * between its end tangents. Each overload builds control points with initControllPoints, samples
 * every segment from t=0 up to but not including t=1, then appends the last point. With
 * isRotation, the inputs are treated as Euler angles and unwrapped first.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CatmulRomSpline {

    private class CatmullRomPoint
    {
        private Vector3 m_pos;
        private Vector3 m_tangent;
        
        public CatmullRomPoint(Vector3 _pos, Vector3 _tangent)
        {
            m_pos = _pos;
            m_tangent = _tangent;
        }

        public Vector3 pos
        {
            set { m_pos = value; }
            get { return m_pos; }
        }

        public Vector3 tangent
        {
            set { m_tangent = value; }
            get { return m_tangent; }
        }
    }

    public static List<Vector3> computeCatmullRomSpline(Vector3[] points, int splits, bool isRotation = false, float tangentFactor = 1.0f)
    {
        // No points gives null and one point gives a one-element list, before any tangents are
        // needed.
        if (points.Length == 0)
        {
            return null;
        }
        else if (points.Length == 1)
        {
            List<Vector3> _points = new List<Vector3>();
            _points.Add(points[0]);
            return _points;
        }

        if (isRotation)
        {
            // fixRotations writes the unwrapped angles back into the caller's array.
            fixRotations(ref points);
        }

        var controlPoints = initControllPoints(points, tangentFactor);
        var splinePoints = new List<Vector3>();

        // Each segment yields splits+1 samples: with 3 points and splits=1 the step is 0.5, giving
        // t=0 and t=0.5 per segment and 2×2+1 = 5 points.
        float splitInc = 1.0f / (splits + 1);

        for (int i = 0; i < controlPoints.Count - 1; i++)
        {
            var p0 = controlPoints[i];
            var p1 = controlPoints[i + 1];

            for (int j = 0; j <= splits; j++)
            {
                float t = j * splitInc;
                splinePoints.Add(computeCatmullRomInterpolatedPosition(p0, p1, t));
            }
        }

        splinePoints.Add(controlPoints[controlPoints.Count - 1].pos);
        return splinePoints;
    }


    /// <summary>
    /// This one leads to pretty correct spline generation in terms of wanted distances at a given state or better nonlinear tensity due to splitting criterion
    /// </summary>
    public static List<Vector3> computeCatmullRomSpline(Vector3[] points, ref int[] usedSplits, bool isRotation = false, float tangentFactor = 1.0f)
    {
        if (points.Length == 0)
        {
            return null;
        }
        else if (points.Length == 1)
        {
            List<Vector3> _points = new List<Vector3>();
            _points.Add(points[0]);
            return _points;
        }

        if (isRotation)
        {
            fixRotations(ref points);
        }

        var controlPoints = initControllPoints(points, tangentFactor);
        var splinePoints = new List<Vector3>();

        usedSplits = new int[controlPoints.Count - 1];

        for (int i = 0; i < controlPoints.Count - 1; i++)
        {
            var p0 = controlPoints[i];
            var p1 = controlPoints[i + 1];

            float splitInc = 1.0f;
            // Halves the step from 1 until the point at t=step lies within 0.5 units of the
            // segment start; only this first step is checked.
            while(true)
            {
                Vector3 curPos = computeCatmullRomInterpolatedPosition(p0, p1, splitInc);
                if((curPos - p0.pos).magnitude > 0.5f)
                {
                    splitInc *= 0.5f;
                }
                else
                {
                    break;
                }
            }

            int j = -1;
            float t = 0.0f;
            // The small margin keeps a step that sums to about 1 from sampling t=1, which the next
            // segment's t=0 or the final append already supplies. With step 0.25 the samples are
            // 0, 0.25, 0.5 and 0.75, so j ends at 3, matching splits in the fixed overload.
            while (t < 1.0f - 0.000001f)
            {
                splinePoints.Add(computeCatmullRomInterpolatedPosition(p0, p1, t));
                t += splitInc;
                j++;
            }

            usedSplits[i] = j ;
        }

        splinePoints.Add(controlPoints[controlPoints.Count - 1].pos);
        return splinePoints;
    }

    public static List<Vector3> computeCatmullRomSpline(Vector3[] points, float splitIntensityPerMeter, float curvatureFactor, bool isRotation = false)
    {
        if (points.Length == 0)
        {
            return null;
        }
        else if (points.Length == 1)
        {
            List<Vector3> _points = new List<Vector3>();
            _points.Add(points[0]);
            return _points;
        }

        if (isRotation)
        {
            fixRotations(ref points);
        }

        // This overload always uses the default tangent factor of 1.
        var controlPoints = initControllPoints(points);
        var splinePoints = new List<Vector3>();

        for (int i = 0; i < controlPoints.Count - 1; i++)
        {
            var p0 = controlPoints[i];
            var p1 = controlPoints[i + 1];

            float dist = (p1.pos - p0.pos).magnitude;

            // Example: length 3 and intensity 2 give ceil(6)-1 = 5 splits. Perpendicular end
            // tangents (dot 0) with curvatureFactor 1 double that to 10, while parallel tangents
            // leave it at 5.
            int splits = Mathf.Max(0, Mathf.CeilToInt(dist * splitIntensityPerMeter)-1);
            splits = Mathf.CeilToInt(splits * (1.0f + (1.0f - Vector3.Dot(p0.tangent.normalized, p1.tangent.normalized))*curvatureFactor));

            float splitInc = 1.0f / (splits + 1);
            
            for (int j = 0; j <= splits; j++)
            {
                float t = j * splitInc;
                splinePoints.Add(computeCatmullRomInterpolatedPosition(p0, p1, t));
            }
        }

        splinePoints.Add(controlPoints[controlPoints.Count - 1].pos);
        return splinePoints;
    }

    private static List<CatmullRomPoint> initControllPoints(Transform[] points)
    {
        Vector3[] pos = new Vector3[points.Length];
        for(int i=0; i<points.Length; i++)
        {
            pos[i] = points[i].position;
        }

        return initControllPoints(pos);
    }

    private static List<CatmullRomPoint> initControllPoints(Vector3[] points, float tangentFactor = 1.0f)
    {
        if (points.Length == 0)
        {
            return null;
        }

        var ret = new List<CatmullRomPoint>();

        if (points.Length == 1)
        {
            ret.Add(new CatmullRomPoint(points[0], points[0]));
            return ret;
        }

        Vector3[] tangents = new Vector3[points.Length];
        // End tangents use the one-sided difference to the single neighbour, halved and without
        // tangentFactor; interior tangents use the half central difference scaled by
        // tangentFactor.
        tangents[0] = computeTangent(points[1], points[0]);

        for (int i = 1; i < points.Length - 1; i++)
        {
            tangents[i] = computeTangent(points[i+1], points[i-1], tangentFactor);
        }

        tangents[points.Length - 1] = computeTangent(points[points.Length - 1], points[points.Length - 2]);

        for (int i = 0; i < points.Length; i++)
        {
            ret.Add(new CatmullRomPoint(points[i], tangents[i]));
        }

        return ret;
    }

    public static Vector3 computeTangent(Vector3 p_next, Vector3 p_prev, float tangentFactor = 1.0f)
    {
        return (p_next - p_prev) * 0.5f * tangentFactor;
    }

    /// <summary>
    /// Cubic Hermite form: weights 2t³−3t²+1 and −2t³+3t² apply to the positions, and t³−2t²+t and
    /// t³−t² to the tangents. So t=0 gives p_0.pos and t=1 gives p_1.pos; at t=0.5 the weights are
    /// 0.5, 0.5, 0.125 and −0.125.
    /// </summary>
    private static Vector3 computeCatmullRomInterpolatedPosition(CatmullRomPoint p_0, CatmullRomPoint p_1, float t)
    {
        float t_2 = t * t;
        float t_3 = t_2 * t;

        float val_1 = 2.0f * t_3;
        float val_2 = 3.0f * t_2;
        float val_3 = 2.0f * t_2;
        
        Vector3 term1 = (val_1 - val_2 + 1) * p_0.pos;
        Vector3 term2 = (-val_1 + val_2) * p_1.pos;
        Vector3 term3 = (t_3 - val_3 + t) * p_0.tangent;
        Vector3 term4 = (t_3 - t_2) * p_1.tangent;

        return (term1 + term2 + term3 + term4);
    }

    /// <summary>
    /// Rewrites each angle relative to its predecessor so consecutive values differ by at most 180
    /// degrees per axis: 350 followed by 10 becomes 350, 370, and the spline turns 20 degrees
    /// instead of 340.
    /// </summary>
    private static void fixRotations(ref Vector3[] points)
    {
        for (int i = 1; i < points.Length; i++)
        {
            Vector3 p_prev = points[i - 1];
            Vector3 p_next = points[i];

            float x_delta = Mathf.DeltaAngle(p_prev.x, p_next.x);
            float y_delta = Mathf.DeltaAngle(p_prev.y, p_next.y);
            float z_delta = Mathf.DeltaAngle(p_prev.z, p_next.z);

            p_next.x = p_prev.x + x_delta;
            p_next.y = p_prev.y + y_delta;
            p_next.z = p_prev.z + z_delta;

            points[i] = p_next;
        }
    }
}
