/*
 * Copies the overview's visualization toggle under this step's panel and points three arrows at
 * its water, terrain and depth entries. update swings the arrows 15 units left and back, easing
 * each frame. The direction flips whenever the first arrow comes within 0.5 of its goal. deinit
 * destroys the copy and turns the overview's water toggle on.
 */
using UnityEngine;

public class IntroductionState_OVERVIEW_SHADER : IntroductionState
{
    private Transform m_visualizationToggle;

    private bool m_moveTowardsEnd = true;
    private float m_arrowsStartX;
    private float m_arrowsEndX;

    /// <summary>
    /// Index 0 points at the water entry, 1 at terrain and 2 at depth.
    /// </summary>
    private Transform[] m_arrows = new Transform[3];

    public IntroductionState_OVERVIEW_SHADER(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.OVERVIEW_SHADER;
        m_correspondingGO = correspondingGO;
        m_uiIntroduction = uiIntroduction;
    }

    public override void init()
    {
        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(true);
        }

        Transform visualizationToggleBase = OverviewReferences.refs.visualizationToggle;
        m_visualizationToggle = GameObject.Instantiate(visualizationToggleBase, m_correspondingGO.transform);


        m_arrows[0] = m_correspondingGO.transform.Find("Arrow_0");
        m_arrows[1] = m_correspondingGO.transform.Find("Arrow_1");
        m_arrows[2] = m_correspondingGO.transform.Find("Arrow_2");

        m_arrows[0].position = m_visualizationToggle.Find("WaterToggle").position;
        m_arrows[1].position = m_visualizationToggle.Find("Terrain").position;
        m_arrows[2].position = m_visualizationToggle.Find("Depth").position;
        m_arrowsStartX = m_arrows[0].position.x;
        // All three arrows share these two x values taken from arrow 0, e.g. a start of 300 gives
        // an end of 285. Arrows that start at another x line up with arrow 0 after the first
        // swing.
        m_arrowsEndX = m_arrowsStartX - 15;
        // Reset on each entry so the swing always begins by moving left.
        m_moveTowardsEnd = true;
    }

    public override void deinit()
    {
        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(false);
        }

        GameObject.Destroy(m_visualizationToggle.gameObject);

        OverviewReferences.refs.UI_OverviewController.onToggleWater(true);
    }

    public override void update()
    {
        if(m_moveTowardsEnd)
        {
            foreach(Transform arrow in m_arrows)
            {
                float newX = Mathf.Lerp(arrow.position.x, m_arrowsEndX, Time.deltaTime * 7);
                arrow.position = new Vector3(newX, arrow.position.y, arrow.position.z);
            }

            // Only arrow 0 decides when to turn; the others follow the same easing and stay close
            // to it.
            float dist = Mathf.Abs(m_arrowsEndX - m_arrows[0].position.x);
            if (dist < 0.5f)
            {
                m_moveTowardsEnd = !m_moveTowardsEnd;
            }
        }
        else
        {
            foreach (Transform arrow in m_arrows)
            {
                float newX = Mathf.Lerp(arrow.position.x, m_arrowsStartX, Time.deltaTime * 7);
                arrow.position = new Vector3(newX, arrow.position.y, arrow.position.z);
            }

            // Same 0.5 threshold as the leftward swing, compared here as a double literal.
            float dist = Mathf.Abs(m_arrowsStartX - m_arrows[0].position.x);
            if (dist < 0.5)
            {
                m_moveTowardsEnd = !m_moveTowardsEnd;
            }
        }
    }
}
