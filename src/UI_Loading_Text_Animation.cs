/*
 * Animates the trailing dots of a Text, showing one, two, then three dots for 0.6 seconds each by
 * accumulating frame time. Awake strips any dots already in the text and builds the three variants
 * from what remains.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Loading_Text_Animation : MonoBehaviour
{
    private Text m_text;
    private float m_elapsedTime = 0.0f;
    private string[] m_textValues = new string[3];
    private float m_stepTime = 0.6f;

    void Awake()
    {
        m_text = GetComponent<Text>();
        // Removes every trailing dot, e.g. "Loading..." becomes "Loading", so the variants never
        // double up dots.
        while (m_text.text.EndsWith("."))
        {
            m_text.text = m_text.text.Substring(0, m_text.text.Length - 1);
        }
        m_textValues[0] = m_text.text + ".";
        m_textValues[1] = m_text.text + "..";
        m_textValues[2] = m_text.text + "...";
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Elapsed time picks the variant: 0 to 0.6 s gives one dot, to 1.2 s two, to 1.8 s three.
        m_elapsedTime += Time.deltaTime;

        if (m_elapsedTime < m_stepTime)
        {
            m_text.text = m_textValues[0];
        }
        else if (m_elapsedTime < m_stepTime * 2)
        {
            m_text.text = m_textValues[1];
        }
        else if (m_elapsedTime < m_stepTime * 3)
        {
            m_text.text = m_textValues[2];
        }
        else
        {
            // Set to minus this frame's time, so the next frame's addition brings it to about 0;
            // the resetting frame leaves the three-dot text showing, e.g. 1.81 becomes -0.016,
            // then 0 on the next frame.
            m_elapsedTime = 0.0f - Time.deltaTime;
        }
    }
}
