/*
 * Places this object in the scene from its GPS coordinate, using two reference markers whose scene
 * distance and GPS distance give a scale in scene units per meter. Start sets the position once,
 * so both markers must already be placed by then.
 */
using UnityEngine;

public class GpsLocation : MonoBehaviour
{
	public GeoUtil.LatLon_Decimal m_gpsLocation;
	public GpsMarker m_marker1;
	public GpsMarker m_marker2;
	public Vector3 m_bearing = Vector3.up;
	public Vector3 m_up = Vector3.back;

	public Vector2Double GetWebMercator() {
		return GpsMarker.GetWebMercator(m_gpsLocation);
	}

	public double GetMeterScale() {
		// Scene distance divided by approximate ground distance between the markers, e.g. 10 units
		// over 1000 m gives 0.01 units per meter.
		float dist = (m_marker2.transform.position - m_marker1.transform.position).magnitude;
		return dist / m_marker1.DistanceFrom_approx(m_marker2.m_gpsLocation);
	}

	void Start() {
		transform.position = CalculatePosition();
	}

	Vector3 CalculatePosition() {
		double scale = GetMeterScale();
		double bearing = m_marker1.BearingTo(m_gpsLocation).m_bearing;
		float distance = (float)(m_marker1.DistanceFrom_approx(m_gpsLocation) * scale);
		// The bearing from marker 1 rotates m_bearing about m_up, and the result is scaled by the
		// scaled distance, so m_bearing's length also multiplies the offset.
		Vector3 relativePos = Quaternion.AngleAxis((float)bearing, m_up) * m_bearing;
		relativePos.Scale(new Vector3(distance, distance, distance));
		return m_marker1.transform.position + relativePos;
	}
}
