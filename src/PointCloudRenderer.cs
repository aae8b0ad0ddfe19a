using UnityEngine;

public class PointCloudRenderer : MonoBehaviour {

    [SerializeField] private TextAsset m_pointCloud;
    [SerializeField] private ParticleSystem m_particleSystem;
    [SerializeField, HideInInspector] private ParticleSystem.Particle[] m_points;
    [SerializeField, HideInInspector] private Vector3 m_startOffset;
    [SerializeField, HideInInspector] private int m_pointsCount = 10;

	// Use this for initialization
	void Start () {

    }
    private void _loadData() {
        if( m_pointCloud == null ) {
            Debug.LogError( "No Point Cloud Data is set" );
            return;
        }
        // Splitting on a comma and a newline expects 5 fields per row, so one row spans 5 entries.
        // A CR before the newline stays on the last field.
        string[] positions = m_pointCloud.text.Split( new char[] { ',', '\n' } );
        int skip = 100;
        // Keeps one row in every 100. For example 50000 entries give 50000 / 500 = 100 points.
        m_pointsCount = positions.Length / ( 5 * skip );
        Debug.Log( positions.Length + " " + m_pointsCount );
        MeshFilter mf = GetComponent<MeshFilter>();
        Vector3[] vertices = new Vector3[m_pointsCount];
        int[] indices;
        Mesh mesh = new Mesh();
        float xPos = 0f;
        float yPos = 0f;
        float zPos = 0f;
        string data = positions[0];
        float.TryParse( data, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out xPos );
        data = positions[1];
        float.TryParse( data, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out yPos );
        data = positions[2];
        float.TryParse( data, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out zPos );
        // The first row is the origin, so the cloud is centred near zero and float precision is
        // kept for large coordinates.
        m_startOffset = new Vector3( xPos, yPos, zPos );
        m_points = new ParticleSystem.Particle[m_pointsCount];
        // A sampled row needs its x, y and z, so a short last row (e.g. the empty entry after a
        // final newline) ends the loop.
        for( int j = 0; j + 2 < positions.Length; j += ( 5 * skip ) ) {
            xPos = 0f;
            yPos = 0f;
            zPos = 0f;
            data = positions[j];
            float.TryParse( data, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out xPos );
            data = positions[j + 1];
            float.TryParse( data, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out yPos );
            data = positions[j + 2];
            float.TryParse( data, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out zPos );
            int currentPointsCount = j / ( 5 * skip );
            // The loop can reach one more sampled row than the rounded-down count, and that extra
            // row is dropped.
            if( currentPointsCount < m_pointsCount ) {
                vertices[j / ( 5 * skip )] = new Vector3( xPos, yPos, zPos ) - m_startOffset;
                m_points[currentPointsCount].position = vertices[currentPointsCount];
            }
        }
        indices = new int[vertices.Length];
        for( int i = 0; i < vertices.Length; ++i ) {
            indices[i] = i;
        }
        // Clears the filter's own copy of the old mesh (made if it had none or shares an asset),
        // so a shared mesh asset is left as it is.
        mf.mesh.Clear();
        mesh.vertices = vertices;
        // Point topology draws each vertex once, and the index array is simply 0 to n-1.
        mesh.SetIndices( indices, MeshTopology.Points, 0 );
        mf.sharedMesh = mesh;
    }
    public void load() {
        _loadData();
        update();
    }
    public void clear() {
        m_points = new ParticleSystem.Particle[0];
        m_pointsCount = 0;
        update();
    }

    public void update() {
        // _loadData fills m_points with one particle per sampled row, so both sizes match.
        for( int i = 0; i < m_pointsCount; i++ ){
            Vector3 position = m_points[i].position;
            // The green channel is set from the height.
            m_points[i].position = position;
            Color color = m_points[i].color;
            color.g = position.y;
            m_points[i].color = color;
        }
        m_particleSystem.SetParticles( m_points, m_points.Length );
    }
}
