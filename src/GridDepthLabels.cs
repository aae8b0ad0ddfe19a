/*
 * After the scene-initialized event, builds mesh colliders from the medium-resolution terrain
 * renderers whose names start with "mr", casts rays straight down over a regular grid covering
 * that terrain's bounds, and places a depth label at each hit below zero height. Labels are kept
 * in a list and turned toward the main camera every frame. The colliders are created before the
 * raycasts, because those raycasts only hit the layer the colliders are given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Display distance to seafloor in a grid pattern below user.
/// </summary>
public class GridDepthLabels : MonoBehaviour
{
	float m_drawLabelEvery_x_meters = 20f;

	List<Transform> m_labels = new List<Transform>();

	void Awake()
	{
	}

	void OnEnable()
	{
		// Paired with the unregister in OnDisable, so the grid is only built while this component
		// is enabled.
		EventManager.instance.register("OnSceneInitialized", onSceneIsInitialized);
	}

	void OnDisable()
	{
		EventManager.instance.unregister("OnSceneInitialized", onSceneIsInitialized);
	}

	void Start()
	{
	}

	void Update()
	{
		foreach (Transform _t in m_labels)
		{
			_t.LookAt(MainCameraManager.instance.currentMainCameraTransform.position, MainCameraManager.instance.currentMainCameraTransform.up);
		}
	}

	private void onSceneIsInitialized()
	{
		createLabelGrid();
	}

	private void createLabelGrid()
	{
		MeshRenderer[] _renderers = OverviewSceneIndex.instance.m_mediumres.GetComponentsInChildren<MeshRenderer>();
		int _detailLayer = LayerMask.NameToLayer("DetailTerrain");
		foreach (MeshRenderer _r in _renderers)
		{
			if (_r.name.StartsWith("mr"))
			{
				GameObject _go = new GameObject(_r.name);
				_go.transform.position = _r.transform.position;
				_go.transform.rotation = _r.transform.rotation;
				// The new object has no parent, so lossyScale carries the renderer's world scale.
				_go.transform.localScale = _r.transform.lossyScale;
				_go.layer = _detailLayer;
				MeshCollider _collider = _go.AddComponent<MeshCollider>();
				_collider.sharedMesh = _r.GetComponent<MeshFilter>().sharedMesh;
			}
		}

		// Raycast down to discover the seafloor at a grid spaced by m_drawLabelEvery_x_meters
		Bounds _detailBounds = OverviewSceneIndex.instance.m_mediumresBounds;
		// Starts at the minimum x and z corner, 10 units above the bounds' top.
		Vector3 _p = _detailBounds.center + new Vector3(-_detailBounds.extents.x, _detailBounds.extents.y + 10, -_detailBounds.extents.z);
		Ray _ray = new Ray(_p, -Vector3.up);
		// Example: extents.x of 100 gives 200 / 20 = 10 columns; truncation drops any partial
		// cell.
		int _numTests_x = (int)(_detailBounds.extents.x * 2 / m_drawLabelEvery_x_meters);
		int _numTests_z = (int)(_detailBounds.extents.z * 2 / m_drawLabelEvery_x_meters);

		int _layers = 1 << _detailLayer;

		for (int _x = 0; _x < _numTests_x; _x++)
		{
			Ray _zRay = new Ray(_ray.origin, _ray.direction);
			{
				RaycastHit _hit;
				for (int _z = 0; _z < _numTests_z; _z++)
				{
					if (Physics.Raycast(_zRay, out _hit, float.MaxValue, _layers))
					{
						if (_hit.point.y < 0)
						{
							createLabel(_hit.point);
						}
					}

					_zRay.origin += (Vector3.forward * m_drawLabelEvery_x_meters);
				}
			}

			_ray.origin += (Vector3.right * m_drawLabelEvery_x_meters);
		}
	}

	private void createLabel(Vector3 hitPoint)
	{
		Transform _t = Instantiate(
			OverviewReferences.prefabs.m_depthLabel, hitPoint + (new Vector3(0f, 2f, 0f)), OverviewSceneIndex.instance.m_truenorth.rotation);
		Text _text = _t.GetComponent<Text>();
		_text.text = string.Format("▼{0:f1}", AppSettings.instance.Localization.UserDistanceUnit.FromSiUnits(hitPoint.y));
		_t.SetParent(transform);
		// Negating x mirrors the label, whose forward axis Update then turns toward the camera.
		_t.localScale = new Vector3(-_t.localScale.x, _t.localScale.y, _t.localScale.z);
		m_labels.Add(_t);
	}
}
