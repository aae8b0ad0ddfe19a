/*
 * Removes the price-reduction banner at start once the device's local date reaches the configured
 * expiry.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Banners : MonoBehaviour {

	[SerializeField]
	private GameObject m_priceReduction;
	private int m_priceReductionExpireYear = 2017;
	private int m_priceReductionExpireMonth = 1;
	private int m_priceReductionExpireDay = 6;

	void Start () {
		System.DateTime clienttime = System.DateTime.Now;
		// Both dates become rough day counts, with months taken as 30 days and years as 365, which
		// are only compared against each other.
		int clientdays = clienttime.Day + (clienttime.Month * 30) + (clienttime.Year * 365);
		int expiredays = m_priceReductionExpireDay + (m_priceReductionExpireMonth * 30) + (m_priceReductionExpireYear * 365);
		if (clientdays >= expiredays)
		{
			// Priset är nu högre igen, sluta visa uppsidan.
			Destroy(m_priceReduction);
		}
	}
}
