/*
 * Copies the overview's dive mode button under this step's panel. The copy grows and slides toward
 * a point up and to the right of the real button. The panel's "Arrow" child is placed just right
 * of that point, and deinit destroys the copy.
 */
using UnityEngine;

public class IntroductionState_OVERVIEW_DIVE_MODE : IntroductionState
{
    private Transform m_diveButton;
    private Vector3 m_toPos;

    public IntroductionState_OVERVIEW_DIVE_MODE(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.OVERVIEW_DIVE_MODE;
        m_correspondingGO = correspondingGO;
        m_uiIntroduction = uiIntroduction;
    }

    public override void init()
    {
        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(true);
        }

        if(m_diveButton == null)
        {
            Transform diveButtonBase = OverviewReferences.refs.UI_OverviewController.transform.Find("DivemodeButton").Find("Divemode");
            m_diveButton = GameObject.Instantiate(diveButtonBase, m_correspondingGO.transform);
            m_diveButton.localScale= new Vector3(1.0f, 1.0f, 1.0f);
            // The target lies 15 units along x and y from the real button, e.g. a button at (100,
            // 200, 0) gives (115, 215, 0), and the arrow goes 8 units further right, at (123, 215,
            // 0).
            m_toPos = diveButtonBase.position + (new Vector3(1, 1, 0) * 15);
            Transform arrow = m_correspondingGO.transform.Find("Arrow");
            arrow.position = m_toPos+ new Vector3(8, 0, 0);
        }
    }

    public override void deinit()
    {
        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(false);
        }

        GameObject.Destroy(m_diveButton.gameObject);
    }

    public override void update()
    {
        // Both lerps close about 7 × deltaTime of the remaining gap per frame, so the copy eases
        // toward 1.75 times unit scale and toward m_toPos without overshooting.
        m_diveButton.localScale = Vector3.Lerp(m_diveButton.localScale, Vector3.one * 1.75f, Time.deltaTime * 7);
        m_diveButton.position = Vector3.Lerp(m_diveButton.position, m_toPos, Time.deltaTime * 7);
    }
}
