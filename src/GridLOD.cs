/*
 * Splits the space around a set of LOD objects into a grid of cubic cells. Each frame it enables
 * one of each object's two or three MeshRenderers, chosen by the distance from the camera to the
 * center of the cell holding that object. Start measures the lod0 renderers' combined bounds,
 * sizes the grid from them, and files each object into a flattened cell list by its lod0 bounds
 * center. Update then walks every cell of the same grid. Each target holds its LOD renderers as
 * children 0, 1 and, with more than two LODs, 2; with m_getTargetsAsChildren, it holds such
 * objects as its children.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridLOD : MonoBehaviour {

    private Transform m_cameraTransform;

    [SerializeField]
    private List<Transform> m_targets;

    [SerializeField]
    private bool m_getTargetsAsChildren;

    [SerializeField]
    private int m_lodCount = 3;

    /// <summary>
    /// Cell edge in meters; grid coordinates are world coordinates divided by it.
    /// </summary>
    [SerializeField]
    private int m_divideEveryMeters = 4;

    /// <summary>
    /// Distance thresholds from the camera to a cell center, in meters: below LOD1 shows lod0,
    /// below LOD2 shows lod1, below Disable shows lod2 when three LODs exist, and beyond that
    /// nothing shows.
    /// </summary>
    [SerializeField]
    private float m_distForLOD1 = 8;

    [SerializeField]
    private float m_distForLOD2 = 16;
    
    [SerializeField]
    private float m_distForDisable = 32;

    /// <summary>
    /// Beyond this distance, a cell behind the camera (forward dot direction below -0.1) also hides
    /// its lod1 or lod2.
    /// </summary>
    [SerializeField]
    private float m_distForDisablingWhenLookingAway = 80;

    /// <summary>
    /// Grid origin in cell units and cell counts along x, y and z; Update rebuilds the same
    /// flattened index from them.
    /// </summary>
    private int m_startX;
    private int m_startY;
    private int m_startZ;
    private int m_width;
    private int m_length;
    private int m_height;

    /// <summary>
    /// One list per grid cell, flattened as x + y * width + z * width * length; a list holds every
    /// object whose center falls in that cell.
    /// </summary>
    private List<List<Cell>> m_cells = new List<List<Cell>>();

    private class Cell {
        public bool containsData;
        public Data data;
    }

    public class Data {
        public MeshRenderer lod0;
        public MeshRenderer lod1;
        public MeshRenderer lod2;
    }

    private void Start () {
        m_cameraTransform = Camera.main.transform;

        // A default Bounds is a zero-size box at the origin, so the measured box always includes
        // the world origin too.
        Bounds bounds = new Bounds();
        foreach(Transform target in m_targets) {
            if(m_getTargetsAsChildren) {
                for(int i = 0; i < target.childCount; i++) {
                    MeshRenderer rend = target.GetChild(i).GetChild(0).GetComponent<MeshRenderer>();
                    bounds.Encapsulate(rend.bounds);
                }
            } else {
                MeshRenderer rend = target.GetChild(0).GetComponent<MeshRenderer>();
                bounds.Encapsulate(rend.bounds);
            }
        }

        float minX = bounds.min.x;
        float maxX = bounds.max.x;
        float minY = bounds.min.y;
        float maxY = bounds.max.y;
        float minZ = bounds.min.z;
        float maxZ = bounds.max.z;

        // Flooring the minimum and ceiling the maximum gives whole cells covering the box: with 4
        // m cells and x from -10 to 7, the coordinates run from -3 to 2, so there are 5 cells.
        int minXGridCoord = Mathf.FloorToInt(minX / m_divideEveryMeters);
        int maxXGridCoord = Mathf.CeilToInt(maxX / m_divideEveryMeters);
        int minYGridCoord = Mathf.FloorToInt(minY / m_divideEveryMeters);
        int maxYGridCoord = Mathf.CeilToInt(maxY / m_divideEveryMeters);
        int minZGridCoord = Mathf.FloorToInt(minZ / m_divideEveryMeters);
        int maxZGridCoord = Mathf.CeilToInt(maxZ / m_divideEveryMeters);

        int xCount = maxXGridCoord - minXGridCoord;
        int yCount = maxYGridCoord - minYGridCoord;
        int zCount = maxZGridCoord - minZGridCoord;

        m_width = xCount;
        m_length = yCount;
        m_height = zCount;

        m_startX = minXGridCoord;
        m_startY = minYGridCoord;
        m_startZ = minZGridCoord;

        int centerOfBoundsOffsetX = Mathf.CeilToInt(Mathf.Abs(bounds.center.x));
        int centerOfBoundsOffsetY = Mathf.CeilToInt(Mathf.Abs(bounds.center.y));
        int centerOfBoundsOffsetZ = Mathf.CeilToInt(Mathf.Abs(bounds.center.z));

        // Added before the int cast and subtracted after, to keep the value positive so the
        // truncating cast acts as a floor. For example, center x -6 with 4 m cells floors to -2,
        // where a plain cast would give -1.
        int arrIndexOffsetX = (xCount + centerOfBoundsOffsetX);
        int arrIndexOffsetY = (yCount + centerOfBoundsOffsetY);
        int arrIndexOffsetZ = (zCount + centerOfBoundsOffsetZ);

        // One empty list per cell, so the indices computed below can be added to directly.
        for(int z = 0; z < zCount; z++) { //z is height
            for(int y = 0; y < yCount; y++) { //y is length
                for(int x = 0; x < xCount; x++) { //x is width
                    m_cells.Add(new List<Cell>());
                }
            }
        }

        Debug.Log(m_cells.Count + " " + minXGridCoord + " " + maxXGridCoord + " " + minYGridCoord + " " + maxYGridCoord + " " + minZGridCoord + " " + maxZGridCoord);

        foreach(Transform target in m_targets) {
            if(m_getTargetsAsChildren) {
                for(int i = 0; i < target.childCount; i++) {
                    Transform targetWithData = target.GetChild(i);

                    MeshRenderer lod0Rend = targetWithData.GetChild(0).GetComponent<MeshRenderer>();
                    MeshRenderer lod1Rend = targetWithData.GetChild(1).GetComponent<MeshRenderer>();
                    

                    Vector3 bCenter = lod0Rend.bounds.center;

                    // Cell index along x relative to the grid start: in the example above, center
                    // -6 gives -2 - (-3) = 1.
                    int xCoord = (int)((bCenter.x + arrIndexOffsetX * m_divideEveryMeters) / m_divideEveryMeters) - minXGridCoord - arrIndexOffsetX;
                    int yCoord = (int)((bCenter.y + (arrIndexOffsetY) * m_divideEveryMeters) / m_divideEveryMeters) - minYGridCoord - arrIndexOffsetY;
                    int zCoord = (int)((bCenter.z + (arrIndexOffsetZ) * m_divideEveryMeters) / m_divideEveryMeters) - minZGridCoord - arrIndexOffsetZ;

                    // Must match the flattening Update uses.
                    int arrIndex = xCoord + yCoord * (xCount) + zCoord * (xCount) * (yCount);

                    Cell pushCell = new Cell();
                    pushCell.data = new Data();
                    pushCell.data.lod0 = lod0Rend;
                    pushCell.data.lod1 = lod1Rend;

                    // Child 2 is read only with more than two LODs; otherwise lod2 stays null, and
                    // every use in Update checks m_lodCount first.
                    if(m_lodCount > 2) {
                        MeshRenderer lod2Rend = targetWithData.GetChild(2).GetComponent<MeshRenderer>();
                        pushCell.data.lod2 = lod2Rend;
                    }

                    pushCell.containsData = true;

                    m_cells[arrIndex].Add(pushCell);
                }
            }
            else {
                // Same filing as above, for a target that is itself the LOD object.
                MeshRenderer lod0Rend = target.GetChild(0).GetComponent<MeshRenderer>();
                MeshRenderer lod1Rend = target.GetChild(1).GetComponent<MeshRenderer>();

                Vector3 bCenter = lod0Rend.bounds.center;

                int xCoord = (int)((bCenter.x + arrIndexOffsetX * m_divideEveryMeters) / m_divideEveryMeters) - minXGridCoord - arrIndexOffsetX;
                int yCoord = (int)((bCenter.y + (arrIndexOffsetY) * m_divideEveryMeters) / m_divideEveryMeters) - minYGridCoord - arrIndexOffsetY;
                int zCoord = (int)((bCenter.z + (arrIndexOffsetZ) * m_divideEveryMeters) / m_divideEveryMeters) - minZGridCoord - arrIndexOffsetZ;

                int arrIndex = xCoord + yCoord * (xCount) + zCoord * (xCount) * (yCount);

                Cell pushCell = new Cell();
                pushCell.data = new Data();
                pushCell.data.lod0 = lod0Rend;
                pushCell.data.lod1 = lod1Rend;

                if(m_lodCount > 2) {
                    MeshRenderer lod2Rend = target.GetChild(2).GetComponent<MeshRenderer>();
                    pushCell.data.lod2 = lod2Rend;
                }

                pushCell.containsData = true;

                m_cells[arrIndex].Add(pushCell);
            }
        }
    }

    private void Update () {
        for(int z = m_startZ; z < m_startZ + m_height; z++) { //height
            for(int y = m_startY; y < m_startY + m_length; y++) { //length
                for(int x = m_startX; x < m_startX + m_width; x++) { //width
                    int normXCount = (x - m_startX);
                    int normYCount = (y - m_startY);
                    int normZCount = (z - m_startZ);

                    int arrIndex = normXCount + normYCount * m_width + normZCount * m_width * m_length;

                    List<Cell> obtainedCells = m_cells[arrIndex];
                    foreach(var cell in obtainedCells) {
                        if(cell.containsData) {
                            // World center of the cell, not of the object: x = 2 with 4 m cells
                            // gives 10 m, so all objects in one cell switch together.
                            Vector3 middlePoint = new Vector3((x + 0.5f), (y + 0.5f), (z + 0.5f)) * m_divideEveryMeters;
                            Vector3 difVec = middlePoint - m_cameraTransform.position;

                            if(difVec.magnitude < m_distForLOD1) {
                                cell.data.lod0.enabled = true;
                                cell.data.lod1.enabled = false;
                                if(m_lodCount > 2) {
                                    cell.data.lod2.enabled = false;
                                }
                            } else if(difVec.magnitude < m_distForLOD2) {
                                cell.data.lod0.enabled = false;
                                cell.data.lod1.enabled = true;
                                if(m_lodCount > 2) {
                                    cell.data.lod2.enabled = false;
                                }

                                // Behind-camera check for cells in the lod1 band.
                                if(Vector3.Dot(m_cameraTransform.forward, difVec.normalized) < -0.1f) {
                                    if(difVec.magnitude > m_distForDisablingWhenLookingAway) {
                                        cell.data.lod1.enabled = false;
                                    }
                                }
                            } else if(difVec.magnitude < m_distForDisable && m_lodCount > 2) {
                                cell.data.lod0.enabled = false;
                                cell.data.lod1.enabled = false;
                                cell.data.lod2.enabled = true;

                                if(Vector3.Dot(m_cameraTransform.forward, difVec.normalized) < -0.1f) {
                                    if(difVec.magnitude > m_distForDisablingWhenLookingAway) {
                                        cell.data.lod2.enabled = false;
                                    }
                                }
                            } else {
                                cell.data.lod0.enabled = false;
                                cell.data.lod1.enabled = false;
                                if(m_lodCount > 2) {
                                    cell.data.lod2.enabled = false;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
