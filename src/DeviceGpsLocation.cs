/*
 * Component that only holds a GeoUtil.LatLon_Decimal location in a public field.
 */
using UnityEngine;

public class DeviceGpsLocation : MonoBehaviour
{
  public GeoUtil.LatLon_Decimal m_location = new GeoUtil.LatLon_Decimal();
}
