/*
 * Scatters prefab instances over the meshes under a target transform. For each settings entry,
 * displaceObjectsOnMeshes first clears the previous result, then samples surface frames (position,
 * normal, tangent, binormal) by one of three projection methods. It keeps the frames whose mask
 * pixel alpha is below 0.5 and whose world height lies inside the spawn bounds, picks a prefab by
 * weighted random draw and instantiates it under a freshly created parent. Each spawn keeps its
 * random draws, so updateObjsScale and updateObjsPosition can re-apply changed settings without
 * re-sampling. combine merges the spawned meshes into batches, destroys the originals and empties
 * the instance list, after which the update methods have nothing left to move.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is the main class to use if you want to displace objects with the ObjectDisplacer.
/// You can access everything through script if you want to render/clear everything.
/// </summary>
public class ObjectDisplacer : MonoBehaviour {

    /// <summary>
    /// Settings and parameters for Prefab Instantiation to Surface
    /// </summary>
    [System.Serializable]
    public class DisplaceableObject {
        /// <summary>
        /// Data structure holding a spawned instance of a WorldObject together with the random values used to place and scale it.
        /// </summary>
        [System.Serializable]
        public class WorldObjectInstance {
            /// <summary>
            /// Surface frame this instance was spawned from; updateObjsPosition rebuilds the
            /// position from it, so it must stay unchanged after spawning.
            /// </summary>
            public WorldObject worldObject;
            /// <summary>
            /// Random.value in [0,1] drawn at spawn, mapped to [-randomization, +randomization]
            /// along the tangent; e.g. randomization 1 and 0.25 give -1 + 0.25 * 2 = -0.5.
            /// </summary>
            public float tangentRndTranslation;
            public float binormalRndTranslation;
            /// <summary>
            /// Fraction of a full turn: the spin around the surface normal was this value times 360
            /// degrees.
            /// </summary>
            public float yRndRotation;
            /// <summary>
            /// Spawned object; it lives under the displacement parent, so clear destroys it, and
            /// combine destroys it explicitly.
            /// </summary>
            public Transform transform;
            /// <summary>
            /// Position of this instance inside the scale range: 0 maps to minScale, 1 to maxScale.
            /// </summary>
            public float initialScaleLength = 1f;
            /// <summary>
            /// Prefab local scale already multiplied by DisplacementPrefab.scale, captured before
            /// the random factor, so rescaling multiplies this base and does not compound.
            /// </summary>
            public Vector3 defaultLocalScale = Vector3.one;

            public WorldObjectInstance( WorldObject worldObj ) {
                worldObject = worldObj;
            }
        }
        /// <summary>
        /// Data structure to save a (serializable) WorldObject, containing position and vectors to build the transform post instantiation.
        /// </summary>
        [System.Serializable]
        public class WorldObject {
            /// <summary>
            /// World-space point obtained with TransformPoint from the mesh's local space.
            /// </summary>
            public Vector3 position;
            /// <summary>
            /// World-space direction, interpolated and not normalized, so its length scales the
            /// height offset.
            /// </summary>
            public Vector3 normal;
            /// <summary>
            /// Zero when the mesh has no tangents (polygon method), which makes the tangent
            /// randomization do nothing.
            /// </summary>
            public Vector3 tangent;
            /// <summary>
            /// Built as cross(normal, tangent) times the tangent's w sign, so it follows mirrored
            /// UVs and is zero whenever the tangent is zero.
            /// </summary>
            public Vector3 binormal;

            public WorldObject( Vector3 pos, Vector3 nor, Vector3 tan, Vector3 bin ) {
                position = pos;
                normal = nor;
                tangent = tan;
                binormal = bin;
            }
        }

        /// <summary>
        /// Data structure to store displacement prefab settings and for instantiation.
        /// </summary>
        [System.Serializable]
        public class DisplacementPrefab {
            /// <summary>
            /// Prefab to instantiate; entries left null stay in the list but never win the weighted
            /// pick.
            /// </summary>
            public GameObject gameObject;
            /// <summary>
            /// Multiplies the prefab's own local scale before the random min/max factor is applied.
            /// </summary>
            public float scale = 1f;
            /// <summary>
            /// A relative weight rather than a normalized probability: each spawn draws
            /// Random.value times this weight per entry, and the highest draw wins.
            /// </summary>
            public float probability = 1.0f;
            public DisplacementPrefab( GameObject _gameObject, float _scale, float _probability ) {
                gameObject = _gameObject;
                scale = _scale;
                probability = _probability;
            }
        }
        /// <summary>
        /// Only the alpha channel is read; pixels with alpha below 0.5 allow placement. Its name
        /// also names the spawn parent.
        /// </summary>
        [SerializeField] private Texture2D m_displacementMask;  //!< reference to a Texture2D (mask)
        /// <summary>
        /// Created anew by displaceObjectsOnMeshes; clear destroys it together with every spawned
        /// object and combined batch beneath it.
        /// </summary>
        [SerializeField] private Transform m_displacementParent;    //!< reference to a transform
        [SerializeField] public bool gui_foldout = true;

        [SerializeField] private List < DisplacementPrefab > m_displacementPrefab = new List<DisplacementPrefab>();
        [SerializeField] private DisplacementMethodProjection m_displacementMethod = DisplacementMethodProjection.WORLD_SPACE_POLYGON;

        /// <summary>
        /// Meaning depends on the method: the fraction of vertices (vertex), points per local area
        /// scaled by transform scale (polygon), or grid resolution as a fraction of the mask size
        /// (UV).
        /// </summary>
        [SerializeField] private float m_density = 0.1f;    //!< How many objects to displace on surface.
        /// <summary>
        /// The height test is exclusive on both bounds, so a point exactly on a bound is rejected.
        /// </summary>
        [SerializeField] private float m_spawnTopBoundary = 100000f;    //!< top Y threshold for object spawning
        [SerializeField] private float m_spawnBottomBoundary = -100000f;    //!< bottom Y threshold for object spawning
        /// <summary>
        /// Distance along the interpolated normal, so it is also scaled by that normal's length.
        /// </summary>
        [SerializeField] private float m_heightOffset = 0.2f;   //!< normal offset
        [SerializeField] private float m_minScale = 0.3f;   //!< min Scale value randomly applied to the objects
        [SerializeField] private float m_maxScale = 1.2f;   //!< max Scale value randomly applied to the objects
        /// <summary>
        /// Half-width of the random offset range along tangent and binormal.
        /// </summary>
        [SerializeField] private float m_randomization = 1f;    //!< tangent and bitangent offset value

        /// <summary>
        /// Serialized so the scale and position updates still find the spawned objects after the
        /// scene is reloaded.
        /// </summary>
        [SerializeField] private List<WorldObjectInstance> m_displacedWorldObjectInstances = new List<WorldObjectInstance>();

        public DisplaceableObject() { }

        /// <summary>
        /// Copies the settings and makes fresh prefab entries, but not the parent or the spawned
        /// instances, so the copy starts with nothing displaced.
        /// </summary>
        public DisplaceableObject( DisplaceableObject settings ) {
            m_displacementMask = settings.displacementMask;
            foreach( DisplacementPrefab prefab in settings.displacementPrefab ) {
                m_displacementPrefab.Add( new DisplacementPrefab( prefab.gameObject, prefab.scale, prefab.probability ) );
            }
            m_displacementMethod = settings.m_displacementMethod;
            m_density = settings.density;
            m_heightOffset = settings.heightOffset;
            m_minScale = settings.minScale;
            m_maxScale = settings.maxScale;
            m_randomization = settings.randomization;
            m_spawnTopBoundary = settings.spawnTopBoundary;
            m_spawnBottomBoundary = settings.spawnBottomBoundary;
        }

        #region getter/setter
        public Texture2D displacementMask {
            get{ return m_displacementMask; }
            set{ m_displacementMask = value; }
        }
        /// <summary>
        /// Returns the live list, so callers add or remove prefabs in place.
        /// </summary>
        public List < DisplacementPrefab > displacementPrefab {
            get{ return m_displacementPrefab; }
            set{ m_displacementPrefab = value; }
        }
        /// <summary>
        /// UV_SPACE maps a grid of mask points onto triangles by UV, WORLD_SPACE_POLYGON samples
        /// points per triangle in proportion to area, and WORLD_SPACE_VERTEX picks a random subset
        /// of vertices.
        /// </summary>
        public enum DisplacementMethodProjection { UV_SPACE, WORLD_SPACE_POLYGON, WORLD_SPACE_VERTEX }
        public DisplacementMethodProjection displacementMethod {
            get { return m_displacementMethod; }
            set { m_displacementMethod = value; }
        }
        public float density {
            get { return m_density; }
            set { m_density = value; }
        }
        public float spawnTopBoundary {
            get { return m_spawnTopBoundary; }
            set { m_spawnTopBoundary = value; }
        }
        public float spawnBottomBoundary {
            get { return m_spawnBottomBoundary; }
            set { m_spawnBottomBoundary = value; }
        }
        public float heightOffset {
            get { return m_heightOffset; }
            set { m_heightOffset = value; }
        }
        public float minScale {
            get { return m_minScale; }
            set { m_minScale = value; }
        }
        public float maxScale {
            get { return m_maxScale; }
            set { m_maxScale = value; }
        }
        public float randomization {
            get { return m_randomization; }
            set { m_randomization = value; }
        }
        /// <summary>
        /// Read-only reference, but the list itself can still be changed through it.
        /// </summary>
        public List<WorldObjectInstance> displacedWorldObjectInstances { get { return m_displacedWorldObjectInstances; } }
        #endregion

        #region Class functionality
        //! iterate through all previously spawned objects and update the scale
        public void updateObjsScale() {
            // Recomputes each instance as defaultLocalScale * (min + t * (max - min)); e.g. min
            // 0.3, max 1.2 and t 0.5 give 0.75.
            float scaleDiff = m_maxScale - m_minScale;
            foreach( WorldObjectInstance worldObj in m_displacedWorldObjectInstances ) {
                worldObj.transform.localScale = worldObj.defaultLocalScale * ( m_minScale + worldObj.initialScaleLength * scaleDiff );
            }
        }
        //! iterate through all previously spawned objects and update the position
        public void updateObjsPosition() {
            // Same formula as the placement in createWorldObjectInstance, so new height or
            // randomization values move every instance as if it had been spawned with them; e.g.
            // randomization 0.5 and draw 0.8 give -0.5 + 0.8 * 1 = 0.3. Rotation is left
            // untouched.
            float rndLength = 2f * m_randomization;
            foreach( WorldObjectInstance worldObj in m_displacedWorldObjectInstances ) {
                worldObj.transform.position = (
                    worldObj.worldObject.position +
                    worldObj.worldObject.normal * m_heightOffset +
                    worldObj.worldObject.tangent * ( -m_randomization + ( worldObj.tangentRndTranslation * rndLength ) ) +
                    worldObj.worldObject.binormal * ( -m_randomization + ( worldObj.binormalRndTranslation * rndLength ) ) );
            }
        }

        //! combine the displaced meshes together (with a max of 64000 vertices per combined mesh)
        public void combine() {
            // After combining, the list is emptied and the originals are gone, so a second call or
            // later updates find nothing.
            if( m_displacedWorldObjectInstances.Count > 0 ) {
                List<Transform> objs = new List<Transform>();
                for( int i = 0; i < m_displacedWorldObjectInstances.Count; i++ ) {
                    objs.Add( ( m_displacedWorldObjectInstances[i].transform ) );
                }
                // Batches go under the displacement parent, so clear also removes combined
                // results.
                combineMeshes( objs, "CombinedMesh", m_displacementParent );
                m_displacedWorldObjectInstances.Clear();
            }
        }
        //! called from combine @see combine()
        private void combineMeshes( List<Transform> objs, string name, Transform parent ) {
            // Packs objects greedily into batches of at most 64000 vertices; all mesh filters of
            // one object always land in the same batch.
            List<List<MeshFilter>> meshFilterLists = new List<List<MeshFilter>>();
            int listIndex = -1;
            // Starting above the limit forces the first object to open batch 0 (listIndex -1
            // becomes 0). E.g. objects of 30000, 30000 and 10000 vertices: the first opens batch
            // 0, the second fits (60000), and the third would reach 70000, so it opens batch 1.
            int vertexCount = 65000;    //standard max vertexcount
            foreach( Transform obj in objs ) {

                // Includes the object's own filter and those of its children, counted by their
                // shared meshes.
                MeshFilter[] mf = obj.GetComponentsInChildren<MeshFilter>();
                int objectVertexCount = 0;
                foreach( MeshFilter meshfilter in mf ) {
                    objectVertexCount += meshfilter.sharedMesh.vertexCount;
                }
                int newVertexCount = vertexCount + objectVertexCount;
                if( newVertexCount > 64000 ) {  //64000 is the limit per combined mesh.
                    listIndex++;
                    vertexCount = 0;
                    meshFilterLists.Add( new List<MeshFilter>() );
                }
                foreach( MeshFilter mf1 in mf ) {
                    meshFilterLists[listIndex].Add( mf1 );
                }
                vertexCount += objectVertexCount;
            }
            int combinedCount = 0;
            listIndex = 0;
            foreach( List<MeshFilter> mfl in meshFilterLists ) {
                // Baking localToWorldMatrix puts the combined vertices in world space.
                CombineInstance[] combine = new CombineInstance[mfl.Count];
                for( int i = 0; i < mfl.Count; i++ ) {
                    combine[i].mesh = mfl[i].sharedMesh;
                    combine[i].transform = mfl[i].transform.localToWorldMatrix;
                }
                // A new object sits at the world origin; assigning transform.parent keeps its
                // world transform, so the world-space vertices line up.
                GameObject combinedMesh = new GameObject();
                combinedMesh.name = name + "_" + listIndex;
                MeshFilter mc = combinedMesh.AddComponent<MeshFilter>();
                mc.sharedMesh = new Mesh();
                // CombineMeshes merges submeshes by default, so each batch is one submesh drawn
                // with one material.
                mc.sharedMesh.CombineMeshes( combine );
                mc.sharedMesh.name = "combined mesh " + listIndex;
                combinedMesh.transform.parent = parent;
                MeshRenderer newMR = combinedMesh.AddComponent<MeshRenderer>();
                // The whole batch uses the first filter's material, and that filter must carry a
                // MeshRenderer.
                newMR.sharedMaterial = mfl[0].GetComponent<MeshRenderer>().sharedMaterial;
                combinedCount += mfl.Count;
                listIndex++;
            }
            // Destroyed only after every batch is built, because the combine instances read these
            // meshes and transforms; DestroyImmediate also works outside play mode.
            foreach( Transform obj in objs ) {
                //destroy originals
                GameObject.DestroyImmediate( obj.gameObject );
            }
            // Logs the number of combined mesh filters against the number of source objects.
            Debug.Log( combinedCount + "/" + objs.Count );
        }

        //! clears the previous results, both in the scene and in the saved object.
        public void clear() {
            // Destroying the parent removes every spawned object and batch beneath it; a destroyed
            // parent compares equal to null, so a repeated clear is skipped.
            if( m_displacementParent != null ) {
                GameObject.DestroyImmediate( m_displacementParent.gameObject );
            }
            m_displacedWorldObjectInstances.Clear();
        }
        //! displaces the Displacement Prefabs on the positions extracted from the meshes of the displacement target
        public void displaceObjectsOnMeshes( Transform displacementTarget, Transform mainParent, int idx ) {
            // Clearing comes before validation, so previous results are removed even when the
            // checks below abort.
            clear();
            if( displacementTarget == null ) {
                Debug.LogError( "Please set a Displacement Target in the Inspector to displace your Prefabs on" );
                return;
            }
            if( m_displacementPrefab.Count == 0 ) {
                Debug.LogError( "Please click \"Add Displacement Prefab\" to continue" );
                return;
            }
            // One non-null prefab is enough; null entries are tolerated here and skipped during
            // the pick.
            bool hasPrefab = false;
            foreach( DisplacementPrefab dp in m_displacementPrefab ) {
                if( dp.gameObject != null ) {
                    hasPrefab = true;
                    break;
                }
            }
            if( hasPrefab == false ) {
                Debug.LogError( "Please set a Displacement Prefab to continue" );
                return;
            }
            if( m_displacementMask == null ) {
                Debug.LogError( "Please set a Displacement Mask to continue" );
                return;
            }
            
            //get meshTransforms
            List<Transform> meshes = new List<Transform>();
            // Every mesh filter under the target, the target included, is sampled separately in
            // its own local space.
            MeshFilter[] filters = displacementTarget.GetComponentsInChildren<MeshFilter>();
            foreach( MeshFilter filter in filters ) {
                meshes.Add( filter.transform );
            }

            List<WorldObject> worldObjects = new List<WorldObject>();

            if( m_displacementMethod == DisplacementMethodProjection.WORLD_SPACE_POLYGON ) { 
                foreach( Transform x in meshes ) {
                    if( m_displacementPrefab.Count > 0 ) {
                        // 0.5 is the alpha threshold: only pixels with alpha below it accept a
                        // point.
                        worldObjects.AddRange( WSP_to_WorldPositions( m_displacementMask, x, m_density, 0.5f ) );
                    }
                }
            } else if( m_displacementMethod == DisplacementMethodProjection.WORLD_SPACE_VERTEX ) { 
                foreach( Transform x in meshes ) {
                    if( m_displacementPrefab.Count > 0 ) {
                        worldObjects.AddRange( WSV_to_WorldPositions( m_displacementMask, x, m_density, 0.5f ) );
                    }
                }
            } else if( m_displacementMethod == DisplacementMethodProjection.UV_SPACE ) {
                List<Vector2> uvPositions = new List<Vector2>();
                // Grid size from the mask size; e.g. density 0.1 on a 512x256 mask gives 51x26
                // cells and, with both edges inclusive, 52x27 points. At u = 1 the pixel index
                // equals the width, which GetPixel clamps or repeats according to the texture's
                // wrap mode.
                int textureWidth = Mathf.RoundToInt( m_density * m_displacementMask.width );
                int textureHeight = Mathf.RoundToInt( m_density * m_displacementMask.height );
                for( int row = 0; row <= textureHeight; row++ ) {
                    for( int column = 0; column <= textureWidth; column++ ) {
                        Vector2 uvPosition = new Vector2( column * 1.0f / textureWidth, row * 1.0f / textureHeight );
                        if( m_displacementMask.GetPixel(
                            Mathf.RoundToInt( uvPosition.x * m_displacementMask.width ),
                            Mathf.RoundToInt( uvPosition.y * m_displacementMask.height )
                            ).a < 0.5f ) {
                            uvPositions.Add( uvPosition );
                        }
                    }
                }
                foreach( Transform x in meshes ) {
                    if( m_displacementPrefab.Count > 0 ) {
                        // Each mesh gets its own copy because UV_to_WorldPositions removes matched
                        // points from the list it is given; a UV point is placed at most once per
                        // mesh but can appear on every mesh.
                        worldObjects.AddRange( UV_to_WorldPositions( new List<Vector2>( uvPositions ), x ) );
                    }
                }
            }

            // idx only makes the parent's name distinct.
            GameObject displacementParentGO = new GameObject();
            displacementParentGO.name = m_displacementMask.name + "_" + idx.ToString();
            m_displacementParent = displacementParentGO.transform;
            m_displacementParent.parent = mainParent;

            foreach( WorldObject wPos in worldObjects ) {
                // Default bounds of plus and minus 100000 let practically every point through.
                if( wPos.position.y < m_spawnTopBoundary && wPos.position.y > m_spawnBottomBoundary ) {
                    int prefabIndex = 0;
                    // Starting at 0 means that if every weight is 0, or every prefab is null,
                    // index 0 is used. An entry without a prefab never wins.
                    float maxProbability = 0f;
                    for( int i = 0; i < m_displacementPrefab.Count; i++ ) {
                        // The winner is the highest weight times Random.value rather than
                        // proportional sampling; e.g. weights 1 and 3 give entry 0 a chance of
                        // P(U0 > 3 * U1) = 1/6, not 1/4.
                        float randProb = Random.value * m_displacementPrefab[i].probability;
                        if( randProb > maxProbability && m_displacementPrefab[i].gameObject != null ) {
                            maxProbability = randProb;
                            prefabIndex = i;
                        }
                    }
                    // False only when index 0 was kept without a prefab; nothing is placed then.
                    if( m_displacementPrefab[prefabIndex].gameObject != null ) {
                        // Uses the current settings, which are then baked into the instance's
                        // transform.
                        WorldObjectInstance worldObj = createWorldObjectInstance(wPos, m_heightOffset, m_randomization, m_minScale, m_maxScale, m_displacementPrefab[prefabIndex], m_displacementParent);
                        m_displacedWorldObjectInstances.Add( worldObj);
                    }
                    
                }
            }

        }

        //! instantiate a GameObject Prefab with specified settings/parameters
        private WorldObjectInstance createWorldObjectInstance( WorldObject worldObj, float heightOffset, float rndFac, float minScale, float maxScale, DisplacementPrefab dp, Transform parent ) {
            // The four draws are kept in the returned instance, so later updates reproduce this
            // placement with new settings.
            float rndPositionTangentSpace = Random.value;
            float rndPositionBiTangentSpace = Random.value;
            float rndScale = Random.value;
            float rndRotation = Random.value;
            // Maps [0,1] to [-rndFac, +rndFac]; e.g. rndFac 1 and draw 0.75 give 0.5.
            float posXRandomization = -rndFac + ( rndPositionTangentSpace * ( 2 * rndFac ) );
            float posYRandomization = -rndFac + ( rndPositionBiTangentSpace * ( 2 * rndFac ) );
            float scale = minScale + rndScale * ( maxScale - minScale );
            float randomRotation = rndRotation * 360f;
            //create transform and move it to instantiated location, rotated along the surface normal with a random rotation around it.
            GameObject instance = Object.Instantiate( dp.gameObject, worldObj.position, Quaternion.LookRotation( worldObj.normal ) * Quaternion.Euler( 90f, 0, 0f ) * Quaternion.Euler( 0, randomRotation, 0 ), parent );
            // Same offset as updateObjsPosition: height along the normal plus random tangent and
            // binormal shifts.
            instance.transform.position = instance.transform.position + ( ( worldObj.normal * heightOffset ) + ( worldObj.tangent * posXRandomization ) + ( worldObj.binormal * posYRandomization ) );
            instance.transform.localScale *= dp.scale;
            // Captured before the random factor so updateObjsScale can rebuild the scale from this
            // base.
            Vector3 initialScale = instance.transform.localScale;
            instance.transform.localScale *= scale;
            instance.name = "obj";
            return new WorldObjectInstance( worldObj ) { tangentRndTranslation = rndPositionTangentSpace, binormalRndTranslation = rndPositionBiTangentSpace, initialScaleLength = rndScale, yRndRotation = rndRotation, defaultLocalScale = initialScale, transform = instance.transform };
        }

        //! displaces the objects using the vertices and uv coordinates on meshes as reference
        private List<WorldObject> WSV_to_WorldPositions( Texture2D mask, Transform meshTransform, float density, float eps ) {
            // Indexes uv, normals and tangents per chosen vertex, so the shared mesh must provide
            // all three.
            Mesh mesh = meshTransform.GetComponent<MeshFilter>().sharedMesh;

            Vector2[] meshUvs = mesh.uv;
            Vector3[] meshVertices = mesh.vertices;
            Vector3[] meshNormals = mesh.normals;
            Vector4[] meshTangents = mesh.tangents;

            // E.g. 1000 vertices at density 0.1 give 100; densities above 1 are clamped to every
            // vertex.
            int numVertices = Mathf.Min( Mathf.RoundToInt( meshVertices.Length * density ), meshVertices.Length );
            List<int> indices = new List<int>( meshVertices.Length );
            for( int i = 0; i < meshVertices.Length; i++ ) {
                indices.Add( i );
            }
            List<int> vertexIndices = new List<int>( numVertices );
            // Sampling without replacement: each picked index is removed, so no vertex is chosen
            // twice.
            while( vertexIndices.Count < numVertices ) {
                int index = Random.Range( 0, indices.Count );
                vertexIndices.Add( indices[index] );
                indices.RemoveAt( index );
            }
            List<WorldObject> worldPositions = new List<WorldObject>();
            for( int i = 0; i < vertexIndices.Count; i++ ) {
                Vector2 uv = meshUvs[vertexIndices[i]];
                // The mask test runs after choosing, so fewer than numVertices points can be
                // returned.
                if( mask.GetPixel(
                    Mathf.RoundToInt( uv.x * mask.width ),
                    Mathf.RoundToInt( uv.y * mask.height )
                    ).a < eps ) {
                    Vector3 vertex = meshVertices[vertexIndices[i]];
                    Vector3 normal = meshNormals[vertexIndices[i]];
                    Vector4 tangent = meshTangents[vertexIndices[i]];
                    Vector3 tan = new Vector3( tangent.x, tangent.y, tangent.z );
                    // The tangent's w (plus or minus 1) flips the binormal for mirrored UVs.
                    Vector3 bin = Vector3.Cross( normal, tan ) * tangent.w;
                    worldPositions.Add( new WorldObject( meshTransform.TransformPoint( vertex ), meshTransform.TransformDirection( normal ), meshTransform.TransformDirection( tan ), meshTransform.TransformDirection( bin ) ) );
                }
            }
            return worldPositions;
        }
        //! displaces the objects using the world space area of the polygon that it is in.
        private List<WorldObject> WSP_to_WorldPositions( Texture2D mask, Transform meshTransform, float density, float eps ) {
            Mesh mesh = meshTransform.GetComponent<MeshFilter>().sharedMesh;
            int[] meshTriangles = mesh.triangles;

            Vector2[] meshUvs = mesh.uv;
            Vector3[] meshVertices = mesh.vertices;
            Vector3[] meshNormals = mesh.normals;
            Vector4[] meshTangents = mesh.tangents;
            // Only logged: sampling continues with zero tangents, giving zero tangent and binormal
            // vectors.
            if( meshTangents.Length == 0 ) {
                Debug.LogError("The Displacement Target has no calculated or imported tangents. Please calculate or import them for your Mesh for better quality");
            }

            List<WorldObject> worldPositions = new List<WorldObject>();

            List<int[]> trianglesQueue = new List<int[]>();
            float worldAreaQueue = 0f;
            for( int i = 0; i < meshTriangles.Length; i += 3 ) {  //loop through vertices, triangles
                Vector3 vertex0 = meshVertices[meshTriangles[i + 0]];
                Vector3 vertex1 = meshVertices[meshTriangles[i + 1]];
                Vector3 vertex2 = meshVertices[meshTriangles[i + 2]];
                // Measured in mesh local space; transform scale is accounted for on the next line.
                float worldArea = area( vertex0, vertex1, vertex2 );
                // E.g. scale (1,1,1) has magnitude squared 3, so a triangle of area 0.5 at density
                // 0.1 gives 0.5 * 0.1 * 2 * 3 = 0.3. Triangles reaching 1 or more keep only the
                // whole part (2.7 gives 2), and the fraction is dropped.
                float numPerFace = worldArea * density * 2f * meshTransform.lossyScale.magnitude * meshTransform.lossyScale.magnitude;
                int numPerFaceInt = (int)numPerFace;

                /* if there is less than one per polygon for the selected density, batch them together and place them in a
                 * random order based on their size in the polygon. Inefficient, but should work for simpler models.
                 */
                if( numPerFaceInt < 1 ) {
                    // Stores positions in the triangle array, not vertex indices; they are
                    // dereferenced through meshTriangles below.
                    trianglesQueue.Add( new int[] {i + 0, i + 1, i + 2 } );
                    // The remainder is below 1 and each queued amount is below 1, so the sum stays
                    // below 2 and at most one point is placed per step. E.g. queued 0.3, 0.3 and
                    // 0.5 sum to 1.1: one triangle is picked at random from the three and 0.1
                    // carries over.
                    worldAreaQueue += numPerFace;
                    int numQueueInt = (int)( worldAreaQueue );
                    if( numQueueInt > 0 ) {
                        worldAreaQueue -= numQueueInt;
                        int iterateRandomly= Random.Range(0, trianglesQueue.Count);
                        Vector2 uv2 = meshUvs[meshTriangles[trianglesQueue[iterateRandomly][0]]];
                        Vector2 uv1 = meshUvs[meshTriangles[trianglesQueue[iterateRandomly][1]]];
                        Vector2 uv0 = meshUvs[meshTriangles[trianglesQueue[iterateRandomly][2]]];
                        Vector2 uv = ( uv2 + uv1 + uv0 ) * 0.333333f;
                        if( mask.GetPixel(Mathf.RoundToInt( uv.x * mask.width ),Mathf.RoundToInt( uv.y * mask.height))
                            .a < eps ) {
                            //export filtered displacement positions
                            vertex0 = meshVertices[meshTriangles[trianglesQueue[iterateRandomly][0]]];
                            vertex1 = meshVertices[meshTriangles[trianglesQueue[iterateRandomly][1]]];
                            vertex2 = meshVertices[meshTriangles[trianglesQueue[iterateRandomly][2]]];
                            Vector3 normal0 = meshNormals[meshTriangles[trianglesQueue[iterateRandomly][0]]];
                            Vector3 normal1 = meshNormals[meshTriangles[trianglesQueue[iterateRandomly][1]]];
                            Vector3 normal2 = meshNormals[meshTriangles[trianglesQueue[iterateRandomly][2]]];
                            Vector4 tangent0 = Vector4.zero;
                            Vector4 tangent1 = Vector4.zero;
                            Vector4 tangent2 = Vector4.zero;
                            // Only the first vertex index is checked against the tangent count;
                            // with no tangents all three stay zero.
                            if( meshTangents.Length > meshTriangles[trianglesQueue[iterateRandomly][0]] ) {
                                tangent0 = meshTangents[meshTriangles[trianglesQueue[iterateRandomly][0]]];
                                tangent1 = meshTangents[meshTriangles[trianglesQueue[iterateRandomly][1]]];
                                tangent2 = meshTangents[meshTriangles[trianglesQueue[iterateRandomly][2]]];
                            }
                            

                            //place at the center of the chosen polygon
                            Vector3 pos = ( vertex0 + vertex1 + vertex2 ) * 0.333333f;
                            Vector3 normal = ( normal0 + normal1 + normal2 ) * 0.333333f;
                            float tanW = ( tangent0.w + tangent1.w + tangent2.w ) * 0.333333f;
                            Vector3 tangent = new Vector3( ( tangent0.x + tangent1.x + tangent2.x ) * 0.333333f,
                                                                 ( tangent0.y + tangent1.y + tangent2.y ) * 0.333333f,
                                                                   ( tangent0.z + tangent1.z + tangent2.z ) * 0.333333f );
                            Vector3 binormal = Vector3.Cross( normal, tangent ) * tanW;
                            worldPositions.Add( new WorldObject( meshTransform.TransformPoint( pos ),
                                                                   meshTransform.TransformDirection( normal ),
                                                                   meshTransform.TransformDirection( tangent ),
                                                                   meshTransform.TransformDirection( binormal ) ) );
                            
                        }
                        // The queue is emptied whether or not the mask accepted the point, so a
                        // masked point is dropped along with the queued area.
                        trianglesQueue.Clear();
                    }
                    
                }

                //intialize the displacement positions randomly
                for( int j = 0; j < numPerFaceInt; j++ ) {
                    // The square root spreads samples uniformly over the triangle's area; e.g. A =
                    // 0.25 and B = 0.5 give weights 0.5, 0.25 and 0.25.
                    float A = Random.value;
                    float B = Random.value;
                    //Barycentric brute-force
                    Vector3 P = (1f - Mathf.Sqrt(A)) * vertex0 + Mathf.Sqrt(A) * (1f - B) * vertex1 + Mathf.Sqrt(A) * B * vertex2;

                    // calculate the displacement point in relation to UV space: the barycentric
                    // weights of P, which already sum to 1
                    float DxV0 = 1f - Mathf.Sqrt(A);
                    float DxV1 = Mathf.Sqrt(A) * (1f - B);
                    float DxV2 = Mathf.Sqrt(A) * B;
                    float totalDistSqr = DxV0 + DxV1 + DxV2;
                    DxV0 = DxV0 / totalDistSqr;
                    DxV1 = DxV1 / totalDistSqr;
                    DxV2 = DxV2 / totalDistSqr;

                    // The same weights interpolate the UV, so the mask is sampled exactly where P
                    // lies.
                    Vector2 uv = DxV0 * meshUvs[meshTriangles[i + 0]] + DxV1 * meshUvs[meshTriangles[i + 1]] + DxV2 * meshUvs[meshTriangles[i + 2]];
                    if( mask.GetPixel(Mathf.RoundToInt(uv.x * mask.width),Mathf.RoundToInt(uv.y * mask.height)).a < eps ) {
                        Vector3 normal = DxV0 * meshNormals[meshTriangles[i + 0]] + DxV1 * meshNormals[meshTriangles[i + 1]] + DxV2 * meshNormals[meshTriangles[i + 2]];
                        Vector4 tangent4 = Vector4.zero;
                        // Only the first index is checked; without tangents the tangent and
                        // binormal stay zero.
                        if( meshTangents.Length > meshTriangles[i + 0] ) {
                            tangent4 = DxV0 * meshTangents[meshTriangles[i + 0]] + DxV1 * meshTangents[meshTriangles[i + 1]] + DxV2 * meshTangents[meshTriangles[i + 2]];
                        }
                        Vector3 tangent = new Vector3( tangent4.x, tangent4.y, tangent4.z );
                        Vector3 binormal = Vector3.Cross( normal, tangent ) * tangent4.w;

                        worldPositions.Add( new WorldObject( meshTransform.TransformPoint( P ),
                                                                meshTransform.TransformDirection( normal ),
                                                                meshTransform.TransformDirection( tangent ),
                                                                meshTransform.TransformDirection( binormal ) ) );
                    }
                }
            }
            return worldPositions;
        }

        //! displaces the objects using the uv-space area on the uv space region in a mesh
        private List<WorldObject> UV_to_WorldPositions( List<Vector2> uvPositions, Transform meshTransform ) {
            // Assigns UV points to triangles by barycentric test and turns each hit into a
            // world-space frame; the list passed in is consumed.
            Mesh mesh = meshTransform.GetComponent<MeshFilter>().sharedMesh;
            int[] meshTriangles = mesh.triangles;

            Vector2[] meshUvs = mesh.uv;
            Vector3[] meshVertices = mesh.vertices;
            Vector3[] meshNormals = mesh.normals;
            Vector4[] meshTangents = mesh.tangents;

            List<WorldObject> worldPositions = new List<WorldObject>();
            for( int i = 0; i < meshTriangles.Length; i += 3 ) {  //loop through vertices, triangles
                Vector2 A = meshUvs[meshTriangles[i + 0]];
                Vector2 B = meshUvs[meshTriangles[i + 1]];
                Vector2 C = meshUvs[meshTriangles[i + 2]];
                // A signed area; dividing the sub-areas by it below makes the inside test work for
                // either UV winding.
                float fullArea = area( A, B, C );
                // Skips triangles collapsed in UV space, since their ratios cannot be formed.
                if( fullArea < 0.0000001f && fullArea > -0.0000001f ) {
                    continue;   //prevent division by zero							
                }

                List<int> removeFlaggedPositions = new List<int>();
                for( int j = 0; j < uvPositions.Count; j++ ) {
                    Vector2 P = uvPositions[j];
                    // Barycentric weight of the first vertex. E.g. A(0,0), B(1,0), C(0,1),
                    // P(0.25,0.25): full area 0.5, weights 0.5, 0.25 and 0.25.
                    float areaW = area( B, C, P ) / fullArea;
                    if( areaW < 0 ) {
                        continue;
                    }
                    float areaU = area( C, A, P ) / fullArea;
                    if( areaU < 0 ) {
                        continue;
                    }
                    float areaV = area( A, B, P ) / fullArea;
                    if( areaV < 0 ) {
                        continue;
                    } //uv-point is inside current triangle polygon
                    // A point on a shared edge passes in both triangles, but removal after the
                    // first one means it is placed once per mesh.
                    removeFlaggedPositions.Add( j );
                    //export filtered displacement positions
                    Vector3 vertex = areaW * meshVertices[meshTriangles[i + 0]] +
                                     areaU * meshVertices[meshTriangles[i + 1]] +
                                     areaV * meshVertices[meshTriangles[i + 2]];
                    Vector3 normal = areaW * meshNormals[meshTriangles[i + 0]] +
                                     areaU * meshNormals[meshTriangles[i + 1]] +
                                     areaV * meshNormals[meshTriangles[i + 2]];
                    // Tangents are indexed without a length check, so this method needs a mesh
                    // that has tangents.
                    Vector4 tangent = areaW * meshTangents[meshTriangles[i + 0]] +
                                      areaU * meshTangents[meshTriangles[i + 1]] +
                                      areaV * meshTangents[meshTriangles[i + 2]];
                    Vector3 tan = new Vector3( tangent.x, tangent.y, tangent.z );
                    Vector3 bin = Vector3.Cross( normal, tan ) * tangent.w;

                    //add displacement position to a list
                    worldPositions.Add( new WorldObject( meshTransform.TransformPoint( vertex ), meshTransform.TransformDirection( normal ), meshTransform.TransformDirection( tan ), meshTransform.TransformDirection( bin ) ) );
                }
                //remove filtered displacement post-production, since it is not a foreach iteration.
                for( int k = removeFlaggedPositions.Count - 1; k >= 0; k-- ) {
                    uvPositions.RemoveAt( removeFlaggedPositions[k] );
                }
            }
            return worldPositions;
        }

        //! area of a triangle (2D)
        private float area( Vector2 p1, Vector2 p2, Vector2 p3 ) {
            Vector2 v1 = p1 - p3;
            Vector2 v2 = p2 - p3;
            return ( v1.x * v2.y - v1.y * v2.x ) * 0.5f;
        }

        //! area of a triangle (3D)
        private float area( Vector3 p1, Vector3 p2, Vector3 p3 ) {
            Vector3 v1 = p1 - p3;
            Vector3 v2 = p2 - p3;
            // Half the length of the edge cross product, which is never negative.
            return Mathf.Abs( Vector3.Cross(v1, v2).magnitude ) * 0.5f;
        }

        #endregion
    }

    #region Main Displacement System

    /// <summary>
    /// Root transform whose child mesh filters every settings entry samples.
    /// </summary>
    [SerializeField] private Transform m_displacementTarget;    //!< Mesh Renderer or Mesh Filter with a Mesh for displacement.
    /// <summary>
    /// One entry per independent scatter layer, each with its own mask, prefabs and spawn parent.
    /// </summary>
    [SerializeField] private List<DisplaceableObject> m_displaceableObjects = new List<DisplaceableObject>();

    public ObjectDisplacer() {

    }

    public Transform displacementTarget {
        get { return m_displacementTarget; }
        set { m_displacementTarget = value; }
    }
    /// <summary>
    /// No setter: callers add or remove settings in the returned list itself.
    /// </summary>
    public List<DisplaceableObject> displaceableObjects {
        get { return m_displaceableObjects; }
    }

    // Use this for initialization
    void Start () {

    }
    #endregion
}
