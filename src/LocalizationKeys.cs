/*
 * Holds localized strings as an asset: each collection has a key and a list of values matched by
 * position to the languages list. Init must run before Get, containsKey or addLanguageDynamically,
 * because it builds the key-to-language lookup they all read. If the requested language is
 * missing, Get returns the English text instead, and it returns "ERROR" when neither is found or
 * the key is unknown.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class LocalizationKeys : ScriptableObject 
{
	[System.Serializable]
	public class KeyValueCollection {
		public string key 					= string.Empty;
		/// <summary>
		/// Starts with two empty entries; each list needs one entry per item in languages.
		/// </summary>
		public List<string> values			= new List<string>(){ string.Empty, string.Empty };
	}

	public List<KeyValueCollection> collections;
	public List<SystemLanguage> languages;

	Dictionary<string, Dictionary<SystemLanguage, string>> m_collectionsIndex;

	public void Init() {
		MakeIndex();
	}

	void MakeIndex() {
		// Rebuilt from scratch on every call, so keys added through addLanguageDynamically are
		// dropped when Init runs again.
		m_collectionsIndex = new Dictionary<string, Dictionary<SystemLanguage, string>>();

		for( int i = 0 ; i < collections.Count ; ++i ) {
			Dictionary<SystemLanguage, string> idx = new Dictionary<SystemLanguage, string>();
			for( int j = 0 ; j < languages.Count ; ++j ) {
				// The values are matched to languages by position, so each values list needs at
				// least languages.Count entries or this line throws. A duplicate language, or a
				// duplicate key in the Add below, also throws.
				idx.Add( languages[ j ], collections[ i ].values[ j ] );
			}

			m_collectionsIndex.Add( collections[ i ].key, idx);
		}
	}

	public string Get( SystemLanguage language, string localizationKey ) {
		try {
			Dictionary<SystemLanguage, string> idx;
			if (m_collectionsIndex.TryGetValue( localizationKey, out idx )) {
				string text;
				if (idx.TryGetValue( language, out text )) {
					return text;
				} else {
					Debug.LogWarning("Couldnt find language: "+ language + " for key: " + localizationKey);
					if (idx.TryGetValue( SystemLanguage.English, out text )) {
						return text;
					} else {
						Debug.LogError("Couldnt even find english language entry for key: " + localizationKey);
						return "ERROR";
					}
				}
			} else {
				Debug.LogError("Couldnt find key: " + localizationKey);
				return "ERROR";
			}
		} catch (Exception) {
			// Any exception inside, including the null lookup when Init has not run, is rethrown
			// as IndexOutOfRangeException naming the key and language.
			throw new IndexOutOfRangeException( "Translation for key '" + localizationKey + "' in Language '" + language + "' could not be found" );
		}
	}

	#region -------------------- --------------------

	public bool containsKey( string key ) {
		if (m_collectionsIndex.ContainsKey(key)) {
			return true;
		} else {
			return false;
		}
	}

	public void addLanguageDynamically ( string key, Dictionary<SystemLanguage, string> values ) {
		if (String.IsNullOrEmpty(key)) {
			Debug.LogError("The key you are trying to add is empty!");
			return;
		}
		if (m_collectionsIndex.ContainsKey(key)) {
			Debug.LogError("The key you are trying to add is already included in the collectionsIndex: " + key);
			return;
		}

		// The dictionary is stored by reference, so later changes the caller makes to it show up
		// in Get.
		m_collectionsIndex.Add(key, values);
		
	}
	#endregion
}
