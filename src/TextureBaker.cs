/*
 * Collects the inputs for a texture bake: caustics, custom sand and detail textures, bake and
 * target shaders and materials, and the output format. On Start it also records the screen size
 * and this object's Camera. Apart from Start it only stores values. Width, height and cam are
 * read-only, and the rest can be set by code or in the inspector.
 */
using UnityEngine;

public class TextureBaker : MonoBehaviour
{
    /// <summary>
    /// Zero until Start runs, then fixed at that moment's screen size; a later window resize is not
    /// picked up.
    /// </summary>
    private int m_width;
	public int width
	{
		get
		{
			return m_width;
		}
	}
    private int m_height;
	public int height
	{
		get
		{
			return m_height;
		}
	}
    /// <summary>
    /// Null before Start, and also after it when this GameObject has no Camera component.
    /// </summary>
    private Camera m_cam;
	public Camera cam
	{
		get
		{
			return m_cam;
		}
	}
    [SerializeField] private Texture m_causticsTexture;
	public Texture causticsTexture
	{
		get
		{
			return m_causticsTexture;
		}
		set
		{
			m_causticsTexture = value;
		}
	}
    [SerializeField] private Texture m_customSandTexture;
    public Texture customSandTexture
	{
		get
		{
			return m_customSandTexture;
		}
		set
		{
			m_customSandTexture = value;
		}
	}
	[SerializeField] private Texture m_customDetailTexture1;
    public Texture customDetailTexture1
	{
		get
		{
			return m_customDetailTexture1;
		}
		set
		{
			m_customDetailTexture1 = value;
		}
	}
	[SerializeField] private Texture m_customDetailTexture2;
    public Texture customDetailTexture2
	{
		get
		{
			return m_customDetailTexture2;
		}
		set
		{
			m_customDetailTexture2 = value;
		}
	}

	[SerializeField] private Shader m_bigTextureShader;
    public Shader bigTextureShader
	{
		get
		{
			return m_bigTextureShader;
		}
		set
		{
			m_bigTextureShader = value;
		}
	}
	[SerializeField] private Shader m_bigNormalShader;
    public Shader bigNormalShader
	{
		get
		{
			return m_bigNormalShader;
		}
		set
		{
			m_bigNormalShader = value;
		}
	}
	[SerializeField] private Shader m_targetShader;
    public Shader targetShader
	{
		get
		{
			return m_targetShader;
		}
		set
		{
			m_targetShader = value;
		}
	}


    [SerializeField] private Material m_bakeMaterial;
    public Material bakeMaterial
	{
		get
		{
			return m_bakeMaterial;
		}
		set
		{
			m_bakeMaterial = value;
		}
	}
    [SerializeField] private Material m_targetMaterial;
    public Material targetMaterial
	{
		get
		{
			return m_targetMaterial;
		}
		set
		{
			m_targetMaterial = value;
		}
	}

	/// <summary>
	/// RGB24 stores three 8-bit channels and no alpha.
	/// </summary>
	[SerializeField] private TextureFormat m_bigTexFormat = TextureFormat.RGB24;
    public TextureFormat bigTexFormat
	{
		get
		{
			return m_bigTexFormat;
		}
		set
		{
			m_bigTexFormat = value;
		}
	}

    void Start()
    {
        m_width = Screen.width;
        m_height = Screen.height;

        m_cam = GetComponent<Camera>();
    }
}
